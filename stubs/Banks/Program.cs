// Start of the bank stand-ins (see BankServer.cs) for a person:
//   Banks.StandIn.exe <bank> [port] [seed folder]
// It starts the named bank on 127.0.0.1 (a free port when none is given) with the files of the seed
// folder (default: the current folder), prints its URL and the certificate made for the run, and
// serves until Enter. The files it is sent (received/) and its certificate go to the current folder.
// One line per bank in the table below.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Banks.StandIn {
    static class Program {
        static readonly Dictionary<string, Func<string, BankServer>> Banks = new Dictionary<string, Func<string, BankServer>>(StringComparer.OrdinalIgnoreCase) {
            { "UbsOfx", cFolder => new UbsOfxBank(cFolder) },
            { "PayNet", cFolder => new PayNetBank(cFolder) },
            { "Avaloq", cFolder => new AvaloqBank(cFolder) },
            { "Mbsip", cFolder => new MbsipBank(cFolder) },
            { "CyberIbis", cFolder => new CyberIbisBank(cFolder) },
            { "Sobaco", cFolder => new SobacoBank(cFolder) },
            { "EFinance", cFolder => new EFinanceBank(cFolder) },
            { "Alsaria", cFolder => new AlsariaBank(cFolder) },
            { "Finnova", cFolder => new FinnovaBank(cFolder) },
            { "DirectNet", cFolder => new DirectNetBank(cFolder) },
            { "EvvizaNet", cFolder => new EvvizaNetBank(cFolder) },
            { "SellazaEBanking", cFolder => new SellazaEBankingBank(cFolder) },
        };

        static int Main(string[] args) {
            Func<string, BankServer> fCreate;
            if (args.Length == 0 || !Banks.TryGetValue(args[0], out fCreate)) {
                Console.Error.WriteLine("Banks.StandIn.exe <bank> [port] [seed folder]; banks: " + string.Join(", ", Banks.Keys.OrderBy(c => c)));
                return 2;
            }
            using (var oServer = fCreate(args.Length > 2 ? args[2] : Environment.CurrentDirectory)) {
                oServer.WorkFolder = Environment.CurrentDirectory;
                oServer.Start(args.Length > 1 ? int.Parse(args[1]) : 0);
                Console.WriteLine(args[0] + " stand-in, seed folder " + oServer.Folder);
                Console.WriteLine("Url " + oServer.Url);
                if (oServer.CertificateFile != null) {
                    Console.WriteLine("Certificate " + oServer.CertificateFile + " (Mono trusts it once it is in ~/.config/.mono/new-certs/Trust, named <subject hash>.0)");
                }
                Console.WriteLine("Enter stops it.");
                if (Console.ReadLine() == null) {
                    Thread.Sleep(Timeout.Infinite);
                }
            }
            return 0;
        }
    }
}
