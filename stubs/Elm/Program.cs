// Starts the ELM distributor stand-in (see SoapServer.cs) until Enter is pressed, ELM 4.0, ELM 3.0
// (Elm30Distributor.cs) and ELM 2.0 (Elm20Distributor.cs) on the same port:
//   Elm.StandIn.exe <port> <distributor certificate .pfx> [password]
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Elm.StandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Elm.StandIn.exe <port> <distributor certificate .pfx> [password]");
                return 1;
            }
            var certificate = new X509Certificate2(args[1], args.Length > 2 ? args[2] : "", X509KeyStorageFlags.Exportable);
            using (var elm40 = new Elm40Distributor(certificate))
            using (var elm30 = new Elm30Distributor(certificate))
            using (var elm20 = new Elm20Distributor(certificate, int.Parse(args[0])))
            {
                elm40.Start(int.Parse(args[0]));
                elm30.Start(int.Parse(args[0]));
                elm20.Start();
                Console.WriteLine("ELM 4.0 distributor: " + elm40.Url);
                Console.WriteLine("ELM 3.0 distributor: " + elm30.Url);
                Console.WriteLine("ELM 2.0 distributor: " + elm20.Url);
                Console.WriteLine("Press Enter to stop.");
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
