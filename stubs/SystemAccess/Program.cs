// Stand-in for the SystemAccess sign-in service (not rebuilt): starts SystemTokenService on this
// machine so that the FTX service's SystemAccessServiceUrl can point at it.
using System;
using System.Threading;

namespace Sellaza.Epayment.SystemAccess.Service
{
    public static class Program
    {
        /// <summary>
        /// SystemAccess.exe [port]: serves the token service at http://127.0.0.1:port/SystemAccess/
        /// (a free port when none is given) until Enter is pressed, or until stopped when its input is closed.
        /// </summary>
        public static void Main(string[] args)
        {
            using (var host = SystemTokenService.Start(args.Length > 0 ? int.Parse(args[0]) : 0))
            {
                Console.WriteLine(host.Description.Endpoints[0].Address.Uri);
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
