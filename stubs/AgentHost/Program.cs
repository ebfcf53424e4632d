// Starts the stand-in registration server until it is stopped:
// dotnet run --project stubs/AgentHost -- http://127.0.0.1:5080/ [tenantId]
using System;
using System.Threading;
using AgentHost;

string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
using (var server = new RegistrationServer(prefix, args.Length > 1 ? args[1] : null))
{
    server.Start();
    Console.WriteLine($"Stand-in registration server on {prefix}: POST {RegistrationServer.RegisterPath} and {RegistrationServer.ResignPath}. Ctrl+C stops it.");
    Thread.Sleep(Timeout.Infinite);
}
