/*
 * Declares the COM interface, under a fixed Guid, for the session and generic calls of
 * AppServerClient; the AS_ table calls are not part of it.
 */
using System;
using System.Runtime.InteropServices;


namespace AppServerBridge
{
    [Guid("72A1D1CE-888D-4F65-A372-785CC3808600")]
    [ComVisible(true)]
    public interface IAppServerClient
    {
        /// <summary>
        /// Must come before any other call, since it creates the channel that the other members
        /// use.
        /// </summary>
        void Set_Appserver(String servidor, String puerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
