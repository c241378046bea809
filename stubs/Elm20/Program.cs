// Starts the ELM 2.0 distributor stand-in (see ../Elm/Elm20Distributor.cs) for a person:
//   Elm20.StandIn.exe <distributor certificate .pfx> <its password> [port]
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Elm.StandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: Elm20.StandIn.exe <distributor certificate .pfx> <its password> [port]");
                return;
            }
            X509Certificate2 certificate = new X509Certificate2(args[0], args[1], X509KeyStorageFlags.Exportable);
            using (Elm20Distributor distributor = new Elm20Distributor(certificate, args.Length > 2 ? int.Parse(args[2]) : 0))
            {
                distributor.Start();
                Console.WriteLine("ELM 2.0 distributor: " + distributor.Url);
                Console.WriteLine("Certificate: " + certificate.Subject + ". Press Enter to stop.");
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
