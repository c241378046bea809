using System;
using System.IO;
using System.Linq;
using CalGoogleTordeNex;
using Google.GData.Calendar;
using Google.GData.Extensions;
using Xunit;

namespace CalGoogleTordeNex.Tests
{
    public class CalendarEventTests
    {
        static CalendarEventTests()
        {
            Environment.SetEnvironmentVariable("GDATA_STORE", Path.Combine(Path.GetTempPath(), "CalGoogleTests"));
        }

        // Each test has its own user, so its own calendar in the store.
        static CalGoogle LoggedIn()
        {
            var cal = new CalGoogle { cUser = Guid.NewGuid().ToString("N") + "@example.com", cPassword = "pw" };
            Assert.True(cal.CalendarEventLogin());
            return cal;
        }

        static void Add(CalGoogle cal, int id, string title)
        {
            cal.nID = id;
            cal.cTitle = title;
            cal.cContent = title + " notes";
            cal.cLocation = "Bern";
            cal.dDateStart = new DateTime(2026, 12, 15, 9, 0, 0);
            cal.dDateEnd = new DateTime(2026, 12, 15, 10, 0, 0);
            cal.CalendarEventAdd();
        }

        // Reads the user's calendar back through the stand-in's own query.
        static EventEntry[] Calendar(CalGoogle cal)
        {
            var service = new CalendarService("test");
            service.setUserCredentials(cal.cUser, cal.cPassword);
            return service.Query(new EventQuery("https://www.google.com/calendar/feeds/" + cal.cUser + "/private/full"))
                .Entries.Cast<EventEntry>().ToArray();
        }

        static string Id(EventEntry entry)
        {
            return entry.ExtensionElements.OfType<ExtendedProperty>().Single(p => p.Name == "TordeNex ID").Value;
        }

        // Events added to the default feed are found by nID in the user's feed, updated and deleted.
        [Fact]
        public void AddUpdateAndDeleteFindEventsByTheirId()
        {
            CalGoogle cal = LoggedIn();
            Add(cal, 7, "Meeting");
            Add(cal, 8, "Visit");

            cal.nID = 7;
            cal.cTitle = "Meeting moved";
            cal.cLocation = "Zurich";
            cal.dDateStart = cal.dDateStart.AddDays(1);
            Assert.True(cal.CalendarEventUpdate());
            cal.nID = 8;
            Assert.True(cal.CalendarEventDelete());

            EventEntry entry = Assert.Single(Calendar(cal));
            Assert.Equal("7", Id(entry));
            Assert.Equal("Meeting moved", entry.Title.Text);
            Assert.Equal("Zurich", Assert.Single(entry.Locations).ValueString);
            Assert.Equal(16, Assert.Single(entry.Times).StartTime.Day);
        }

        // A calendar with more events than one answer holds by default: the last one is found too.
        [Fact]
        public void EventsBeyondTheFirstAnswerAreFound()
        {
            CalGoogle cal = LoggedIn();
            for (int id = 1; id <= 26; id++)
            {
                Add(cal, id, "Meeting " + id);
            }

            Assert.True(cal.CalendarEventDelete());
        }

        // An update or a deletion of an id that no event has changes nothing and says so.
        [Fact]
        public void UpdateOfAnUnknownIdChangesNothing()
        {
            CalGoogle cal = LoggedIn();
            Add(cal, 1, "Meeting");

            cal.nID = 2;
            cal.cTitle = "Other";
            Assert.False(cal.CalendarEventUpdate());
            Assert.False(cal.CalendarEventDelete());

            EventEntry entry = Assert.Single(Calendar(cal));
            Assert.Equal("1", Id(entry));
            Assert.Equal("Meeting", entry.Title.Text);
        }

        // The comment on CalendarEventLogin: add, update and delete fail while the service is still null.
        [Fact]
        public void AddBeforeLoginFails()
        {
            var cal = new CalGoogle { cUser = "nobody@example.com", cTitle = "Meeting" };
            Assert.Throws<NullReferenceException>(() => cal.CalendarEventAdd());
        }
    }
}
