// Start of the VALBERA stand-in (see ValberaServer.cs) for a person:
//   Valbera.StandIn.exe [port] [storage folder]
// It seeds a user, one two-page order form and a few pen pages, prints its URLs and serves until Enter.
using System;
using System.Threading;

namespace Valbera.StandIn {
    static class Program {
        static void Main(string[] args) {
            var oServer = new ValberaServer(args.Length > 1 ? args[1] : null);
            oServer.AddUser("demo", "demo");
            oServer.AddDocument(7, "Auftrag", 2,
                new Area { Name = "do_numero", X = 20, Y = 30, VData = "do_numero" },
                new Area { Name = "do_type", X = 80, Y = 30 },
                new Area { Name = "customer", X = 20, Y = 45, Width = 100, VData = "customer" },
                new Area { Name = "quantity", X = 20, Y = 60 },
                new Area { Name = "urgent", X = 80, Y = 60, Width = 8, Type = "checkbox" },
                new Area { Name = "signature", PagePosition = 2, X = 20, Y = 250, Width = 80, Height = 20 });
            DateTime dToday = DateTime.Today;
            oServer.AddPage("1001", 7, "12", 1, "AJX-0001", dToday.AddHours(8), "do_numero", "4711", "do_type", "A", "customer", "Meier AG", "quantity", "12", "urgent", "true");
            oServer.AddPage("1002", 7, "12", 2, "AJX-0001", dToday.AddHours(8.1), "signature", "signed");
            oServer.AddPage("1003", 7, "13", 1, "AJX-0002", dToday.AddHours(9), "do_numero", "4712", "do_type", "B", "customer", "Huber GmbH", "quantity", "3");
            oServer.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine("VALBERA stand-in, user demo / demo, files in " + oServer.StorageFolder);
            Console.WriteLine("DPCURL                 " + oServer.FormServiceUrl);
            Console.WriteLine("VALBERAPrintURL        " + oServer.PrintServiceUrl);
            Console.WriteLine("VALBERAPrintStorageURL " + oServer.StorageUrl);
            Console.WriteLine("Enter stops it.");
            if (Console.ReadLine() == null) {
                Thread.Sleep(Timeout.Infinite);
            }
            oServer.Dispose();
        }
    }
}
