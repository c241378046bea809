// Example: does the FoxPro host's part for CalGoogle (004) against the GData stand-in in
// stubs/GData. Usage: CalGoogleExample.exe [store folder] [user] [password]
// (without a store folder, a new one under the temp folder is used)
using System;
using System.IO;
using CalGoogleTordeNex;
using Google.GData.Calendar;
using Google.GData.Client;
using Google.GData.Extensions;

namespace CalGoogleExample
{
    class Program
    {
        static void Main(string[] args)
        {
            // Without a first argument each run gets a fresh folder under the temp path, named
            // with a new Guid in "N" form, so events left by earlier runs never appear.
            string store = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "CalGoogleExample-" + Guid.NewGuid().ToString("N"));
            // This is set in the process environment before the first CalGoogle is created; the
            // CalendarService objects that Print makes later run in the same process and see the
            // same value.
            Environment.SetEnvironmentVariable("GDATA_STORE", store);
            var cal = new CalGoogle();
            cal.cUser = args.Length > 1 ? args[1] : "tordenex@example.com";
            cal.cPassword = args.Length > 2 ? args[2] : "secret";
            Console.WriteLine("Store: " + Path.Combine(store, cal.cUser));
            Console.WriteLine("CalendarEventLogin: " + cal.CalendarEventLogin());

            cal.cTitle = "Kick-off meeting";
            cal.cContent = "Project start with the customer";
            cal.cLocation = "Bern, room 1";
            cal.dDateStart = new DateTime(2026, 12, 15, 9, 0, 0);
            cal.dDateEnd = new DateTime(2026, 12, 15, 10, 30, 0);
            // CalGoogle takes its input through fields, so every field an operation reads must be
            // set before its method is called.
            cal.nID = 101;
            cal.CalendarEventAdd();
            Print(cal, "after adding nID 101");

            cal.cTitle = "Service visit";
            cal.cContent = "Yearly maintenance";
            cal.cLocation = "Lausanne";
            cal.dDateStart = new DateTime(2026, 12, 16, 14, 0, 0);
            cal.dDateEnd = new DateTime(2026, 12, 16, 16, 0, 0);
            cal.nID = 102;
            cal.CalendarEventAdd();
            Print(cal, "after adding nID 102");

            cal.cTitle = "Kick-off meeting (moved)";
            cal.cContent = "Project start, moved by one day";
            cal.cLocation = "Bern, room 2";
            cal.dDateStart = new DateTime(2026, 12, 16, 9, 0, 0);
            cal.dDateEnd = new DateTime(2026, 12, 16, 10, 30, 0);
            // nID goes back to 101, the value the first add used; Print then shows the feed after
            // the update.
            cal.nID = 101;
            Console.WriteLine("CalendarEventUpdate: " + cal.CalendarEventUpdate());
            Print(cal, "after updating nID 101");

            // Only nID changes here; the other fields still hold the moved meeting's values from
            // the update.
            cal.nID = 102;
            Console.WriteLine("CalendarEventDelete: " + cal.CalendarEventDelete());
            Print(cal, "after deleting nID 102");
        }

        /// <summary>
        /// Print bypasses CalGoogle: it logs in with its own CalendarService using the same user
        /// and password and queries that user's private full feed, so each step shows the feed as
        /// the service returns it.
        /// </summary>
        static void Print(CalGoogle cal, string step)
        {
            var service = new CalendarService("CalGoogleExample");
            service.setUserCredentials(cal.cUser, cal.cPassword);
            EventFeed feed = service.Query(new EventQuery("https://www.google.com/calendar/feeds/" + cal.cUser + "/private/full"));
            Console.WriteLine();
            Console.WriteLine("Calendar " + step + ": " + feed.Entries.Count + " event(s)");
            foreach (EventEntry entry in feed.Entries)
            {
                // The extended properties are gathered as name=value pairs, each followed by a
                // blank; an entry with none prints as "  | title | content".
                string id = "";
                foreach (IExtensionElementFactory element in entry.ExtensionElements)
                {
                    if (element is ExtendedProperty prop)
                    {
                        id += prop.Name + "=" + prop.Value + " ";
                    }
                }
                Console.WriteLine("  " + id + "| " + entry.Title.Text + " | " + entry.Content.Content);
                foreach (Where where in entry.Locations)
                {
                    Console.WriteLine("    where: " + where.ValueString);
                }
                foreach (When when in entry.Times)
                {
                    // The custom format gives a 24-hour time, for example 2026-12-15 09:00 -
                    // 2026-12-15 10:30 for the first event.
                    Console.WriteLine("    when:  " + when.StartTime.ToString("yyyy-MM-dd HH:mm") + " - " + when.EndTime.ToString("yyyy-MM-dd HH:mm"));
                }
            }
        }
    }
}
