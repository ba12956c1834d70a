// Hace lo que hace el cliente Delphi: conecta, inicia sesión, crea una tabla e inserta dos filas,
// las lee por el proveedor y pregunta la fecha del servidor.
// Uso: dotnet run --project examples/Cliente -- <servidor> <puerto> <usuario> <clave>
using System;
using AppServerBridge;

var cliente = new AppServerClient();
cliente.Set_Appserver(args[0], args[1]);
int resultado = cliente.ProgramLogin(new object[] { args[2], args[3] }, out object datos, out string error);
Console.WriteLine($"ProgramLogin: {resultado} {error}");

// CREATE TABLE IF NOT EXISTS lets the example run again; each run then adds two more rows, since
// CIUDADES has no key.
resultado = cliente.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS CIUDADES (CODIGO INTEGER, NOMBRE TEXT)" }, out datos, out error);
Console.WriteLine($"EjecutarSQL (CREATE TABLE): {resultado} {error}");
resultado = cliente.EjecutarSQL(new object[] { "INSERT INTO CIUDADES VALUES (?1, ?2), (?3, ?4)", 1, "Bogotá", 2, "Medellín" }, out datos, out error);
Console.WriteLine($"EjecutarSQL (INSERT): {resultado} {error}");

object parametros = DBNull.Value, ownerData = null;
// Count -1 asks for every row, and the empty command text reads the whole CIUDADES provider.
var filas = (object[])cliente.AS_GetRecords("CIUDADES", -1, out int recsOut, 0, "", ref parametros, ref ownerData);
Console.WriteLine($"AS_GetRecords: {recsOut} filas");
foreach (object[] fila in filas)
    Console.WriteLine("  " + string.Join(", ", fila));

Console.WriteLine($"BuscarFechaServidor: {cliente.BuscarFechaServidor()}");
cliente.Dispose();
