// Stand-in for the school's portal: start it with `dotnet run --project stubs/Portal -- PORT`
// (8080 when no port is given); the app reaches it with
// URL_SERVICE=http://127.0.0.1:PORT/gestaoescolar.
using System;
using System.IO;
using System.Threading;

namespace Portal
{
    static class Program
    {
        static void Main(string[] args)
        {
            int porta = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string dados = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "portal.json");
            using (var portal = new PortalServer(dados, porta))
            {
                portal.Start();
                Console.WriteLine("portal: " + portal.UrlService);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
