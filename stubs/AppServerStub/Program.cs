// Stand-in for the Kactus application server (see Servidor.cs).
// Usage: dotnet run --project stubs/AppServerStub -- <port> <database file> [idle seconds]
using System;
using System.Threading;
using AppServerStub;

using var servidor = new Servidor(int.Parse(args[0]), args[1], args.Length > 2 ? int.Parse(args[2]) : 600);
Console.WriteLine($"AppServerStub: net.tcp://localhost:{servidor.Puerto}/IAppServerWcf, base de datos {args[1]}");
Thread.Sleep(Timeout.Infinite);
