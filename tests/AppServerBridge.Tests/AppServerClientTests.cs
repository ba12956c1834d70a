/*
 * Runs AppServerClient against an in-process AppServerStub server over a real loopback net.tcp
 * channel. ServidorDePrueba starts one Servidor on a free port, with a fresh database in a
 * temporary folder. xUnit shares that fixture across every test in AppServerClientTests, so the
 * tests that create tables use distinct names. Conectar builds a client and, unless asked not to,
 * logs in as ADMIN/ADMIN. The tests check return codes, out values and which server failures reach
 * the caller as COMException.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using AppServerBridge;
using AppServerStub;
using Xunit;

public sealed class ServidorDePrueba : IDisposable
{
    /// <summary>
    /// The folder is new and empty, so kactus.db does not exist yet and Servidor builds it from
    /// appserver.sql; the ADMIN/ADMIN login in Conectar relies on that script.
    /// </summary>
    readonly string carpeta = Directory.CreateTempSubdirectory().FullName;
    public Servidor Servidor { get; }

    public ServidorDePrueba() : this(600) { }

    /// <summary>
    /// Port 0 lets the operating system pick a free port, which Servidor.Puerto reads back from the
    /// listener.
    /// </summary>
    internal ServidorDePrueba(int segundosInactividad) =>
        Servidor = new Servidor(0, Path.Combine(carpeta, "kactus.db"), segundosInactividad);

    /// <summary>
    /// With iniciarSesion false the session stays without a user, so the server rejects every
    /// operation except ProgramLogin and BuscarFechaServidor.
    /// </summary>
    public AppServerClient Conectar(bool iniciarSesion = true)
    {
        var cliente = new AppServerClient();
        cliente.Set_Appserver("localhost", Servidor.Puerto.ToString());
        if (iniciarSesion)
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ADMIN", "ADMIN" }, out _, out _));
        return cliente;
    }

    /// <summary>
    /// The server is stopped before its folder is deleted.
    /// </summary>
    public void Dispose()
    {
        Servidor.Dispose();
        Directory.Delete(carpeta, true);
    }
}

/// <summary>
/// One ServidorDePrueba instance and one database serve all tests in this class, so rows and tables
/// written by one test stay visible to the others.
/// </summary>
public class AppServerClientTests(ServidorDePrueba servidor) : IClassFixture<ServidorDePrueba>
{
    static object[] Filas(object filas) => (object[])filas;

    static object[] Sql(AppServerClient cliente, params object[] datos)
    {
        Assert.Equal(0, cliente.EjecutarSQL(datos, out object salida, out string error));
        Assert.Equal("", error);
        return (object[])salida;
    }

    [Fact]
    public void ProgramLogin_AceptaLaClaveRechazaOtraYDevuelveElErrorDeConexion()
    {
        var cliente = servidor.Conectar(false);
        Assert.Equal(0, cliente.ProgramLogin(new object[] { "ADMIN", "ADMIN" }, out object datos, out _));
        Assert.Equal(new object[] { "ADMIN" }, datos);
        Assert.Equal(1, cliente.ProgramLogin(new object[] { "ADMIN", "otra" }, out _, out string error));
        Assert.Equal("Usuario o clave no válidos", error);

        // Binding port 0 and stopping at once yields a port that very likely has no listener, so
        // the login below must fail to connect.
        var libre = new TcpListener(IPAddress.Loopback, 0);
        libre.Start();
        string puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
        libre.Stop();
        var sinServidor = new AppServerClient();
        sinServidor.Set_Appserver("localhost", puerto);
        Assert.Equal(1, sinServidor.ProgramLogin(new object[] { "ADMIN", "ADMIN" }, out _, out error));
        // The expected error text names the port, which shows the failure comes from the
        // connection attempt and not from a rejected password.
        Assert.Contains(puerto, error);
    }

    [Fact]
    public void LlamadaSinSesion_LanzaCOMExceptionDelServidor()
    {
        // The stub's dispatcher answers with a fault carrying "Sesión no iniciada", and the test
        // expects the client to raise it as a COMException with that same message.
        var ex = Assert.Throws<COMException>(() => servidor.Conectar(false).Generic(new object[] { "x" }, out _));
        Assert.Equal("Sesión no iniciada", ex.Message);
    }

    [Fact]
    public void EjecutarSQL_CreaInsertaConParametrosYConsulta()
    {
        var cliente = servidor.Conectar();
        Sql(cliente, "CREATE TABLE SQL1 (A INTEGER, B TEXT)");
        Sql(cliente, "INSERT INTO SQL1 VALUES (?1, ?2), (?3, ?4)", 1, "uno", 2, "dos");
        var filas = Sql(cliente, "SELECT * FROM SQL1 WHERE A > ?1 ORDER BY A", 0);
        // SQLite hands INTEGER columns back as Int64, so the expected values are 1L and 2L even
        // though 1 and 2 were sent as int.
        Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, "dos" } }, filas);

        // SQLite rejects the misspelled statement; EjecutarSQL then returns 1 with the error text
        // and an empty result instead of throwing.
        Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELEC 1" }, out object salida, out string error));
        Assert.Contains("syntax error", error);
        Assert.Empty((object[])salida);
    }

    [Fact]
    public void Proveedor_Lectura()
    {
        var cliente = servidor.Conectar();
        Sql(cliente, "CREATE TABLE LEER (ID INTEGER, NOMBRE TEXT); INSERT INTO LEER VALUES (1, 'a'), (2, 'b'), (3, 'c')");
        object ownerData = null;
        Assert.Contains("LEER", ((string)cliente.AS_GetProviderNames()).Split(','));

        object parametros = DBNull.Value;
        // A Count of 2 makes the server's row loop stop after two rows, although LEER holds three.
        var filas = Filas(cliente.AS_GetRecords("LEER", 2, out int recsOut, 0, null, ref parametros, ref ownerData));
        Assert.Equal(2, recsOut);
        Assert.Equal(new object[] { 1L, "a" }, filas[0]);
        // The test expects the client to hand Params back as an empty string after a call that
        // sent DBNull.Value.
        Assert.Equal("", parametros);

        parametros = new object[] { 2, "c" };
        filas = Filas(cliente.AS_GetRecords("LEER", -1, out recsOut, 0, "SELECT ID FROM LEER WHERE ID >= ?1 AND NOMBRE <> ?2", ref parametros, ref ownerData));
        Assert.Equal(new object[] { new object[] { 2L } }, filas);
        Assert.Equal(1, recsOut);

        Assert.Equal(new object[] { "ID", "NOMBRE" }, cliente.AS_GetParams("LEER", ref ownerData));
        // AS_RowRequest matches Row against the table's first column, here ID = 3, and returns
        // that whole row.
        Assert.Equal(new object[] { 3L, "c" }, cliente.AS_RowRequest("LEER", 3, 0, ref ownerData));
        // No row has ID 9, so the server's FirstOrDefault gives null.
        Assert.Null(cliente.AS_RowRequest("LEER", 9, 0, ref ownerData));
        // COUNT(*) over the three inserted rows comes back as a long.
        Assert.Equal(3L, cliente.AS_DataRequest("LEER", DBNull.Value));
    }

    [Fact]
    public void Proveedor_Escritura()
    {
        var cliente = servidor.Conectar();
        Sql(cliente, "CREATE TABLE ESCRIBIR (ID INTEGER PRIMARY KEY, NOMBRE TEXT)");
        object ownerData = null;
        var delta = new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } };
        // With no errors the server returns null, which the test expects to see as DBNull.Value
        // through the client.
        Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("ESCRIBIR", delta, 0, out int errores, ref ownerData));
        Assert.Equal(0, errores);
        // ID is the primary key, so inserting 1 again fails in SQLite; the other rows would still
        // be tried, and ErrorCount counts only the failed one.
        Assert.NotEqual(DBNull.Value, cliente.AS_ApplyUpdates("ESCRIBIR", new object[] { new object[] { 1, "otra" } }, 0, out errores, ref ownerData));
        Assert.Equal(1, errores);

        object parametros = new object[] { "z", 2 };
        cliente.AS_Execute("ESCRIBIR", "UPDATE ESCRIBIR SET NOMBRE = ?1 WHERE ID = ?2", ref parametros, ref ownerData);
        parametros = DBNull.Value;
        // An empty CommandText makes the server select every row of the provider's table.
        var filas = Filas(cliente.AS_GetRecords("ESCRIBIR", -1, out _, 0, "", ref parametros, ref ownerData));
        Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 2L, "z" } }, filas);
    }

    [Fact]
    public void FuncionesDelServidor()
    {
        var cliente = servidor.Conectar();
        // The server answers with its own clock; a one-minute window on each side absorbs the call
        // time.
        Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

        cliente.AsignaEmpresa(new object[] { "EMP01" });
        // Generic returns the input length (1) and echoes the session user and the company set by
        // AsignaEmpresa ahead of the inputs.
        Assert.Equal(1, cliente.Generic(new object[] { "x" }, out object salida));
        Assert.Equal(new object[] { "ADMIN", "EMP01", "x" }, salida);

        cliente.ActualizarSalidas("NOM001");
        Assert.NotEmpty(Sql(cliente, "SELECT * FROM SALIDAS WHERE PROGRAMA = ?1 AND USUARIO = ?2", "NOM001", "ADMIN"));

        Sql(cliente, "INSERT INTO PROGRAMAS VALUES ('NOM002', 'nomina/nom002.exe')");
        // A code with no PROGRAMAS row maps to an empty string, so the output keeps one entry per
        // requested code.
        cliente.BuscarPathProgramaArreglo(new object[] { "NOM002", "OTRO" }, "", "", "", out salida);
        Assert.Equal(new object[] { "nomina/nom002.exe", "" }, salida);

        // The returned id is the RMT row's last_insert_rowid; the inputs are stored joined with
        // "|".
        int id = cliente.GenerarRMT(new object[] { "a", "b" });
        Assert.Equal(new object[] { new object[] { "ADMIN", "EMP01", "a|b" } }, Sql(cliente, "SELECT USUARIO, EMPRESA, DATOS FROM RMT WHERE ID = ?1", id));
    }

    [Fact]
    public void FalloDelServidorEnProveedor_LanzaCOMExceptionConSuMensaje()
    {
        object ownerData = null;
        // AS_GetParams reads the columns with SELECT * LIMIT 0, which fails for an unknown table;
        // the server turns that into a fault carrying SQLite's message.
        var ex = Assert.Throws<COMException>(() => servidor.Conectar().AS_GetParams("NO_EXISTE", ref ownerData));
        Assert.Contains("no such table: NO_EXISTE", ex.Message);
    }

    [Fact]
    public void SesionInactiva_ReconectaLasConsultasYGenericAvisa()
    {
        // One second of idle time becomes the server's read timeout, so each 2.5-second pause
        // drops the session on the server side.
        using var inactivo = new ServidorDePrueba(1);
        var cliente = inactivo.Conectar();
        object parametros = DBNull.Value, ownerData = null;
        Thread.Sleep(2500);
        // After the session is dropped the test still expects these queries to succeed, while
        // Generic must report the idle timeout.
        Assert.Equal(new object[] { new object[] { 3L } }, cliente.AS_GetRecords("USUARIOS", -1, out _, 0, "SELECT 3", ref parametros, ref ownerData));
        Thread.Sleep(2500);
        Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _));
        Thread.Sleep(2500);
        var ex = Assert.Throws<COMException>(() => cliente.Generic(new object[] { "x" }, out _));
        Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
    }

    [Fact]
    public void Dispose_CierraElCanal()
    {
        // Disposing a client that never connected must not throw.
        new AppServerClient().Dispose();
        var cliente = servidor.Conectar();
        cliente.Dispose();
        // After Dispose, any further call must fail with a COMException.
        Assert.Throws<COMException>(() => cliente.Generic(new object[] { "x" }, out _));
    }
}
