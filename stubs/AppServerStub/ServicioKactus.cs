// Stand-in for the Kactus application server's service: the operations of IAppServerWcf over a
// SQLite database, for one session (one connection). A Midas provider is a table of the database.
namespace AppServerStub
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Data.Sqlite;
    using AppServerBridge.ServiceReference;

    public sealed class ServicioKactus(string baseDatos) : IAppServerWcf, IDisposable
    {
        readonly SqliteConnection conexion = Abrir(baseDatos);
        object empresa;

        public string Usuario { get; private set; }

        static SqliteConnection Abrir(string baseDatos)
        {
            var conexion = new SqliteConnection("Data Source=" + baseDatos);
            conexion.Open();
            return conexion;
        }

        // Ejecuta sql con los parámetros ?1, ?2, … y devuelve a lo sumo maximo filas (maximo < 0: todas).
        public object[] Sql(string sql, IEnumerable<object> parametros, int maximo = -1)
        {
            using var comando = conexion.CreateCommand();
            comando.CommandText = sql;
            int i = 0;
            foreach (var p in parametros)
                comando.Parameters.AddWithValue("?" + ++i, p ?? DBNull.Value);
            var filas = new List<object>();
            using var lector = comando.ExecuteReader();
            while (filas.Count != maximo && lector.Read())
            {
                var fila = new object[lector.FieldCount];
                lector.GetValues(fila);
                filas.Add(Array.ConvertAll(fila, v => v is DBNull ? null : v));
            }
            return filas.ToArray();
        }

        object Valor(string sql, IEnumerable<object> parametros) => ((object[])Sql(sql, parametros).FirstOrDefault())?[0];

        object[] Columnas(string proveedor)
        {
            using var comando = conexion.CreateCommand();
            comando.CommandText = $"SELECT * FROM \"{proveedor}\" LIMIT 0";
            using var lector = comando.ExecuteReader();
            return Enumerable.Range(0, lector.FieldCount).Select(lector.GetName).ToArray<object>();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = [];
            pStError = "Usuario o clave no válidos";
            if (Sql("SELECT 1 FROM USUARIOS WHERE USUARIO = ?1 AND CLAVE = ?2", pDataIN.Take(2)).Length == 0)
                return 1;
            Usuario = (string)pDataIN[0];
            pDataOUT = [Usuario];
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor() => DateTime.Now;

        public void AsignaEmpresa(object[] pDataIN) => empresa = pDataIN[0];

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = [Usuario, empresa, .. pDataIN];
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            try
            {
                pDataOUT = Sql((string)pDataIN[0], pDataIN.Skip(1));
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = [];
                pStError = ex.Message;
                return 1;
            }
        }

        public void ActualizarSalidas(string pStCodProg) =>
            Sql("INSERT INTO SALIDAS VALUES (?1, ?2, ?3)", [pStCodProg, Usuario, DateTime.Now]);

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT) =>
            pDataOUT = Array.ConvertAll(pArrPrograma, codigo =>
                Valor("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?1", [codigo]) ?? "");

        public int GenerarRMT(object[] pDataIN) =>
            (int)(long)Valor("INSERT INTO RMT (USUARIO, EMPRESA, DATOS) VALUES (?1, ?2, ?3); SELECT last_insert_rowid()",
                [Usuario, empresa, string.Join("|", pDataIN)]);

        // Sin ServiceKnownType en el contrato: los nombres van en una cadena, separados por comas.
        public object AS_GetProviderNames() =>
            string.Join(",", Sql("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", []).Select(f => ((object[])f)[0]));

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var filas = Sql(CommandText == "" ? $"SELECT * FROM \"{ProviderName}\"" : CommandText, Params ?? [], Count);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) => Columnas(ProviderName);

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) =>
            Sql($"SELECT * FROM \"{ProviderName}\" WHERE \"{Columnas(ProviderName)[0]}\" = ?1", [Row]).FirstOrDefault();

        public object AS_DataRequest(string ProviderName, object[] Data) =>
            Valor($"SELECT COUNT(*) FROM \"{ProviderName}\"", []);

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) =>
            Sql(CommandText, Params as object[] ?? [Params]);

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Sql($"INSERT INTO \"{ProviderName}\" VALUES ({string.Join(", ", fila.Select((v, i) => "?" + (i + 1)))})", fila);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public void Dispose() => conexion.Dispose();
    }
}
