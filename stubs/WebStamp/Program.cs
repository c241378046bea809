// Start of the WebStamp stand-in (see WebStampServer.cs) for a person:
//   WebStamp.StandIn.exe [port] [application key]
// It seeds a small catalogue (media, zones, the next five working days as pickup dates, product
// lists for both customer types), prints its URL and key, and serves until Enter.
using System;
using System.Threading;

namespace WebStamp.StandIn {
    static class Program {
        static void Main(string[] args) {
            string cKey = args.Length > 1 ? args[1] : "demo-key";
            var oServer = new WebStampServer();
            oServer.AddApplication(cKey);
            oServer.AddMedia(1, "Etikette 10x5 cm", "Étiquette 10x5 cm", "Etichetta 10x5 cm");
            oServer.AddMedia(2, "Briefumschlag C5", "Enveloppe C5", "Busta C5");
            oServer.AddZone(1, "Schweiz", "Suisse", "Svizzera");
            oServer.AddZone(2, "Europa", "Europe", "Europa");
            oServer.AddZone(3, "Übrige Welt", "Reste du monde", "Resto del mondo");
            for (DateTime d = DateTime.Today.AddDays(1), dLast = DateTime.Today.AddDays(7); d <= dLast; d = d.AddDays(1)) {
                if (d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday) {
                    oServer.AddPickupDate(d);
                }
            }
            oServer.AddProductList(10, "pk", "Briefe Inland", "Lettres Suisse", "Lettere Svizzera");
            oServer.AddProductList(20, "gk", "Geschäftsbriefe", "Lettres commerciales", "Lettere commerciali");
            oServer.AddProductList(30, "gk", "Pakete", "Colis", "Pacchi");
            oServer.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine("WebStamp stand-in, application key " + cKey);
            Console.WriteLine("Url " + oServer.Url);
            Console.WriteLine("Enter stops it.");
            if (Console.ReadLine() == null) {
                Thread.Sleep(Timeout.Infinite);
            }
            oServer.Dispose();
        }
    }
}
