// The local portal stand-in as a program: dotnet run --project stubs/portal -- [port] [data folder].
// The port is also read from PORTAL_PORT; it defaults to 8080, the data folder to the one shipped beside it.
using System;
using System.IO;

namespace Portal
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("PORTAL_PORT") ?? "8080");
            var data = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");
            using var server = new PortalServer(port, data);
            Console.WriteLine($"Portal stand-in on {server.Prefix} (data: {data}). Enter ends it.");
            Console.ReadLine();
        }
    }
}
