/*
 * Lets a COM client call a sessionful WCF service and turns the results and exceptions into COM
 * terms. Set_Appserver opens the channel and records the server and port. ProgramLogin logs in and
 * keeps its input, which InicializaServer replays to build a new session. On
 * CommunicationException the AS_ table calls other than AS_Execute, plus EjecutarSQL, reconnect,
 * log in again and retry once; the other calls only translate exceptions into COMException. Input
 * that arrives as DBNull or as a single value is reshaped into the object arrays the contract
 * expects. Dispose closes the channel, or aborts it if faulted.
 */
namespace AppServerBridge
{
    using System;
    using System.ServiceModel;
    using System.Runtime.InteropServices;
    using KactusDiscovery;
    using AppServerBridge.ServiceReference;

    /// <summary>
    /// Registers the class for COM under this ProgId and Guid. AutoDual gives COM clients a dual
    /// class interface over every public member, including the AS_ table calls that
    /// IAppServerClient does not declare.
    /// </summary>
    [ComVisible(true)]
    [ProgId("KNmDpalcBD.KNmDpalc")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("3916CA31-2001-449D-938D-341CDC2DC120")]
    
    public class AppServerClient : IAppServerClient, Midas.IAppServer, IDisposable
    { 
        /// <summary>
        /// WCF channel to the service. It is null until Set_Appserver runs and is replaced on each
        /// reconnect, so Set_Appserver must be called before any forwarding method.
        /// </summary>
        IAppServerWcf com;
        /// <summary>
        /// Text added after the exception type name on timeouts and, in the generic calls, on lost
        /// connections; it tells the user the inactivity time has passed and asks them to log in
        /// again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        // Conexiones entregadas por Wrapper
        string g_servidor;
        /// <summary>
        /// Endpoint from the last Set_Appserver call, kept so InicializaServer can open a fresh
        /// channel to the same server.
        /// </summary>
        string g_puerto;
        /// <summary>
        /// Login input from the last ProgramLogin call. The contract requires a session, and a new
        /// channel starts one with no login, so InicializaServer sends this input again.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receive the output and error text of the replayed login; only g_Txterror is read
        /// afterwards, to build the exception when that login fails.
        /// </summary>
        object g_data_out;
        string g_Txterror;

        #region Table Interface

        /// <summary>
        /// A null result is returned as DBNull.Value, so a COM caller sees Null. If a
        /// CommunicationException occurs, the session is rebuilt and the call is repeated once. Any
        /// exception from that retry is not caught here and reaches the caller unchanged.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)  
        {
            try
          {
              object returnValue = com.AS_ApplyUpdates(ProviderName,Delta,MaxErrors,out  ErrorCount, ref OwnerData);
              return (returnValue ?? DBNull.Value);
          }
          catch (FaultException ex) 
          {
            // A fault carries the service's own message, so it is passed on without the type name.
            throw new COMException(ex.Message) ;
          }
          catch (CommunicationException) 
          {
                InicializaServer();
                object returnValue = com.AS_ApplyUpdates(ProviderName,Delta,MaxErrors,out  ErrorCount, ref OwnerData);
                return (returnValue ?? DBNull.Value);
          }
          catch (TimeoutException ex) 
          {
            // Timeouts are not retried here. The caller gets the type name directly followed by
            // the inactivity text, with no separator.
            throw new COMException(ex.GetType().FullName + Message);
          }
          catch (Exception ex) 
          {
              throw new COMException(ex.GetType().FullName + ex.Message);
          }
        }

        /// <summary>
        /// A null CommandText becomes empty. Params is wrapped in an object array unless it already
        /// is one, so DBNull becomes { "" } and a single value 5 becomes { 5 }. After a successful
        /// call Params is reset to an empty string, so whatever the service writes back into pData
        /// is not returned to the caller.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
           

            object[] pData;

            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }

            if (Params is object[])
            {
                    pData = (object[])Params;
            }
            else
            {
                    pData = new object[1];
                    pData[0] = Params;
            }
          // Unlike the other table calls, both CommunicationException and TimeoutException lead to
          // a reconnect, a new login and one retry with the same pData.
          try
          {
            object AS_GetRecordsReturn = com.AS_GetRecords( ProviderName,  Count,out  RecsOut,  Options,  CommandText, ref pData, ref  OwnerData);
            Params = "";
            return AS_GetRecordsReturn;
          }
          catch (FaultException Ex) 
          {
            throw new COMException(Ex.Message);
          }
          catch (CommunicationException) {
             InicializaServer();
             object AS_GetRecordsReturn = com.AS_GetRecords( ProviderName,  Count,out  RecsOut,  Options,  CommandText, ref pData, ref  OwnerData);
            Params = ""; 
            return AS_GetRecordsReturn;
          }
          catch (TimeoutException ) {
             InicializaServer();
             object AS_GetRecordsReturn = com.AS_GetRecords( ProviderName,  Count,out  RecsOut,  Options,  CommandText, ref pData, ref  OwnerData);
            Params = "";
            return AS_GetRecordsReturn;
          }
          catch (Exception ex) 
          {
            throw new COMException(ex.GetType().FullName + ex.Message);
          }
        }

        /// <summary>
        /// DBNull Data becomes { "" }. Any other value is cast to object[] before the try block, so
        /// a value that is not an array raises InvalidCastException, which reaches the caller
        /// unwrapped.
        /// </summary>
        public object AS_DataRequest(String ProviderName, object Data)
        {
            object[] pData;  

            if (!(Data is DBNull))
            {
                pData = (object[])Data;  
            }
            else
            {
                pData = new object[1];                       
                pData[0] = "";                        
            }

            try
          {
           return com.AS_DataRequest( ProviderName,  pData);
          }
          catch (FaultException ex) 
          {
                throw new COMException(ex.Message);
          }
          catch (CommunicationException) 
          {
             InicializaServer();
             return com.AS_DataRequest(ProviderName,  pData);
          }
          catch (TimeoutException ex) 
          {
            throw new COMException(ex.GetType().FullName + Message);
          }
          catch (Exception ex) 
          {
            throw new COMException(ex.GetType().FullName + ex.Message);
          }
        }

        public object AS_GetProviderNames() 
        {
          try
          { 
             return com.AS_GetProviderNames();
          }
          catch (FaultException ex) 
          {
                throw new COMException(ex.Message);
          }
          catch (CommunicationException ) 
          {
             InicializaServer();
             return com.AS_GetProviderNames();
          }
          catch (TimeoutException ex) 
          {
            throw new COMException(ex.GetType().FullName + Message);
          }
          catch (Exception ex) 
          {
            throw new COMException(ex.GetType().FullName + ex.Message);
          }
        }
      
        public object AS_GetParams(string ProviderName, ref Object OwnerData)  
        {
            try
          {
              return com.AS_GetParams(ProviderName,ref OwnerData);
          }
          catch (FaultException ex) 
          {
                throw new COMException(ex.Message);
          }
          catch (CommunicationException) 
          {
             InicializaServer();
             return com.AS_GetParams(ProviderName,ref OwnerData);
          }   
          catch (TimeoutException ex) 
          {
            throw new COMException(ex.GetType().FullName + Message);
          }
          catch (Exception ex) 
          {
            throw new COMException(ex.GetType().FullName + ex.Message);
          }                                         
        }

        public object AS_RowRequest(String ProviderName,object Row,int RequestType, ref object OwnerData) 
        {
          try
          {
           return com.AS_RowRequest(ProviderName,Row,RequestType, ref OwnerData);
          }
          catch (FaultException ex) 
          {
                throw new COMException(ex.Message); 
          }
          catch (CommunicationException) 
          {
             InicializaServer();
             return com.AS_RowRequest(ProviderName,Row,RequestType, ref OwnerData);
          } 
          catch (TimeoutException ex) 
          {
            throw new COMException(ex.GetType().FullName + Message);
          }
          catch (Exception ex) 
          {
            throw new COMException(ex.GetType().FullName + ex.Message);
          }
        }                                       

        /// <summary>
        /// Parameters and owner data travel both ways by reference. Unlike the other table calls, a
        /// CommunicationException is not retried; only its message is reported.
        /// </summary>
        public void AS_Execute(string ProviderName,string CommandText, ref object Params, ref object OwnerData) 
        { 
          try
          {
            com.AS_Execute(ProviderName,CommandText,ref Params, ref OwnerData);

          }
          catch (FaultException ex) 
          {
                throw new COMException(ex.Message); 
          }
        
          catch (CommunicationException ex) 
          {
                throw new COMException(ex.Message);
          } 
          catch (TimeoutException ex) 
          {
            throw new COMException(ex.GetType().FullName + Message);
          }
          catch (Exception ex) 
          {
            throw new COMException(ex.GetType().FullName + ex.Message);
          }
        }

        #endregion

        #region Funciones

        /// <summary>
        /// Rebuilds the session after a lost connection by reopening the channel to the stored
        /// endpoint and logging in again with the stored data. A login result of 1 becomes a
        /// COMException with the error text, and any other result lets the caller retry.
        /// ProgramLogin also returns 1 when the connection fails or times out.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores p_data_in before anything else, even if the login then fails, so later reconnects
        /// replay it. Input that is not an array ends up as a COMException. On a connection failure
        /// or timeout, the method returns 1 with p_data_out set to the boxed integer 0 and
        /// p_txtError holding the exception message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] pdata = (object[])p_data_in;
                object[] vout;
                int resultado = com.ProgramLogin(pdata, out vout, out p_txtError);
                p_data_out = vout;
                return (resultado);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Records the endpoint for later reconnects, then replaces the channel with the one
        /// ServiceWrapper builds for this server and port.
        /// </summary>
        public void Set_Appserver(String servidor, String puerto)
        {///Este conecta los WCF
            g_servidor = servidor;
            g_puerto = puerto;
            com = new ServiceWrapper<IAppServerWcf>(servidor, puerto).Channel;
        }



        #endregion

        #region GenericFunctions
        /// <summary>
        /// DBNull input becomes { "" }, and any other input is cast to object[] outside the try
        /// block. Lost connections and timeouts are not retried, and both give the type name plus
        /// the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pData;
            if (pDataIN is DBNull)
            {
                pData = new object[1];
                pData[0] = "";
            }
            else
            {
                pData = (object[])pDataIN;
            }

            try
            {
                object[] vout;
                int resultado = com.Generic(pData, out vout);
                pDataOUT = vout;
                return (resultado);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// This call and the four after it never reconnect, and they join the type name and message
        /// with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException exx)
            {
                throw new COMException(exx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exte)
            {
                throw new COMException(exte.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object array. The array the service returns is handed back
        /// through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] vout;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out  vout);
                pDataOUT = vout;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }


        }

        /// <summary>
        /// The cast happens inside the try block, so input that is not an array comes back as a
        /// COMException whose text begins with System.InvalidCastException.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pData = (object[])pDataIN;
                int resultado = com.GenerarRMT(pData);
                return (resultado);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pData = (object[])pDataIN; com.AsignaEmpresa(pData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The only generic call that reconnects, logs in again and retries once on
        /// CommunicationException. The retry casts the input the same way and sends it again.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] pData;
            object[] vout;
            int resultado;

            try
            {
                pData = (object[])pDataIN;
                resultado = com.EjecutarSQL(pData, out vout, out pStError);
                pDataOUT = vout;
                return (resultado);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                pData = (object[])pDataIN;
                resultado = com.EjecutarSQL(pData, out vout, out pStError);
                pDataOUT = vout;
                return (resultado);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion

        #region

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// A faulted channel is aborted, because WCF's Close throws on a faulted channel; any other
        /// channel is closed normally. The cast requires the channel object to implement
        /// IClientChannel, as WCF channel proxies do.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;

                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }

        #endregion
    }

}
