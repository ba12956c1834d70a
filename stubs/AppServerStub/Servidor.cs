// Stand-in for the Kactus application server: listens on 127.0.0.1 for the net.tcp channel that
// KactusDiscovery.ServiceWrapper<T> opens (.NET Message Framing, binary session encoder, SOAP 1.2 +
// WS-Addressing 1.0) and dispatches each message to a ServicioKactus, one per connection (session).
// It takes only sessions upgraded to TLS, with a self-signed certificate for localhost that it keeps
// in the current user's store and adds to the user's trusted roots.
namespace AppServerStub
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading;
    using System.Xml;
    using AppServerBridge.ServiceReference;

    public sealed class Servidor : IDisposable
    {
        const string Ns = "http://kactus";
        readonly TcpListener escucha;
        readonly string baseDatos;
        readonly int inactividad;
        readonly X509Certificate2 certificado = Certificado();

        public int Puerto => ((IPEndPoint)escucha.LocalEndpoint).Port;

        public Servidor(int puerto, string baseDatos, int segundosInactividad = 600)
        {
            this.baseDatos = baseDatos;
            inactividad = segundosInactividad * 1000;
            if (!File.Exists(baseDatos))
            {
                using var servicio = new ServicioKactus(baseDatos);
                servicio.Sql(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appserver.sql")), []);
            }
            escucha = new TcpListener(IPAddress.Loopback, puerto);
            escucha.Start();
            new Thread(Aceptar) { IsBackground = true }.Start();
        }

        void Aceptar()
        {
            try
            {
                while (true)
                {
                    var cliente = escucha.AcceptTcpClient();
                    new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { } // Dispose detuvo la escucha
        }

        // Una conexión es una sesión: preámbulo, mensajes 0x06 de tamaño conocido, y fin 0x07.
        void Atender(TcpClient cliente)
        {
            using var servicio = new ServicioKactus(baseDatos);
            using (cliente)
            try
            {
                Stream flujo = cliente.GetStream();
                flujo.ReadTimeout = inactividad;
                var lector = new BinaryReader(flujo);
                var escritor = new BinaryWriter(flujo);
                for (int registro; (registro = lector.ReadByte()) != 0x0C;)
                    if (registro == 0x09) // "application/ssl-tls": lo que sigue va por TLS
                    {
                        lector.ReadString();
                        escritor.Write((byte)0x0A);
                        var tls = new SslStream(flujo);
                        tls.AuthenticateAsServer(certificado);
                        (flujo, lector, escritor) = (tls, new BinaryReader(tls), new BinaryWriter(tls));
                    }
                    else
                        lector.ReadBytes(registro == 0x02 ? lector.Read7BitEncodedInt() : registro == 0x00 ? 2 : 1);
                if (flujo is not SslStream)
                    return;
                escritor.Write((byte)0x0B);
                var codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                var buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
                while (lector.ReadByte() == 0x06)
                {
                    var peticion = codificador.ReadMessage(new ArraySegment<byte>(lector.ReadBytes(lector.Read7BitEncodedInt())), buffers);
                    var respuesta = codificador.WriteMessage(Despachar(servicio, peticion), int.MaxValue, buffers);
                    escritor.Write((byte)0x06);
                    escritor.Write7BitEncodedInt(respuesta.Count);
                    escritor.Write(respuesta.Array, respuesta.Offset, respuesta.Count);
                }
                escritor.Write((byte)0x07);
            }
            catch (Exception) { } // sesión inactiva, conexión cerrada por el cliente o mensaje inválido
        }

        static Message Despachar(ServicioKactus servicio, Message peticion)
        {
            var metodo = typeof(IAppServerWcf).GetMethods()
                .First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == peticion.Headers.Action);
            var parametros = metodo.GetParameters();
            var valores = new object[parametros.Length];
            var lector = peticion.GetReaderAtBodyContents();
            lector.ReadStartElement(metodo.Name, Ns);
            foreach (var p in parametros.Where(p => !p.IsOut))
                if (lector.IsStartElement(p.Name, Ns))
                    valores[p.Position] = Serializador(Tipo(p), p.Name).ReadObject(lector);
            Message respuesta;
            try
            {
                if (servicio.Usuario == null && metodo.Name != "ProgramLogin" && metodo.Name != "BuscarFechaServidor")
                    throw new InvalidOperationException("Sesión no iniciada");
                var resultado = metodo.Invoke(servicio, BindingFlags.DoNotWrapExceptions, null, valores, null);
                respuesta = Message.CreateMessage(peticion.Version, metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction,
                    new Cuerpo(metodo, resultado, valores));
            }
            catch (Exception ex)
            {
                respuesta = Message.CreateMessage(peticion.Version, new FaultCode("Sender"), ex.Message,
                    "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = peticion.Headers.MessageId;
            return respuesta;
        }

        static X509Certificate2 Certificado()
        {
            const string sujeto = "CN=localhost, O=AppServerStub";
            using var propios = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            propios.Open(OpenFlags.ReadWrite);
            var certificado = propios.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, sujeto, true)
                .FirstOrDefault(c => c.HasPrivateKey);
            if (certificado == null)
            {
                var solicitud = new CertificateRequest(sujeto, RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var nombres = new SubjectAlternativeNameBuilder();
                nombres.AddDnsName("localhost");
                solicitud.CertificateExtensions.Add(nombres.Build());
                certificado = solicitud.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddYears(5));
                propios.Add(certificado);
                using var raices = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                raices.Open(OpenFlags.ReadWrite);
                raices.Add(X509CertificateLoader.LoadCertificate(certificado.RawData));
            }
            return certificado;
        }

        static Type Tipo(ParameterInfo p) => p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;

        static DataContractSerializer Serializador(Type tipo, string nombre) => new(tipo, nombre, Ns, [typeof(object[])]);

        // {Método}Response: {Método}Result y luego cada parámetro out y ref.
        sealed class Cuerpo(MethodInfo metodo, object resultado, object[] valores) : BodyWriter(true)
        {
            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escritor.WriteStartElement(metodo.Name + "Response", Ns);
                if (metodo.ReturnType != typeof(void))
                    Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(escritor, resultado);
                foreach (var p in metodo.GetParameters().Where(p => p.ParameterType.IsByRef))
                    Serializador(Tipo(p), p.Name).WriteObject(escritor, valores[p.Position]);
                escritor.WriteEndElement();
            }
        }

        public void Dispose() => escucha.Stop();
    }
}
