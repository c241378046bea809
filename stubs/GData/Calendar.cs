// Stand-in for Google's GData .NET client library (namespace Google.GData.Calendar), which no
// registry serves. The GData calendar service and its ClientLogin are gone, so CalendarService
// keeps each user's calendar itself: a folder per user under the store folder, one Atom entry
// file per event. The store folder is named by the environment variable GDATA_STORE (default:
// GDataStore in the user's local application data). A feed URL .../feeds/<user>/<visibility>/<projection>
// names the calendar of <user>; "default" stands for the user whose credentials were set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Google.GData.Calendar
{
    /// <summary>A calendar event: an Atom entry with places and times.</summary>
    public class EventEntry : AtomEntry
    {
        public List<Where> Locations { get; } = new List<Where>();

        public List<When> Times { get; } = new List<When>();

        internal override IEnumerable<IExtensionElementFactory> Elements()
        {
            return Locations.Cast<IExtensionElementFactory>().Concat(Times).Concat(ExtensionElements);
        }

        internal override void Read(XElement entry, string file)
        {
            base.Read(entry, file);
            foreach (XElement element in entry.Elements())
            {
                if (element.Name == GData + "where")
                {
                    Locations.Add(new Where { ValueString = (string)element.Attribute("valueString") });
                }
                else if (element.Name == GData + "when")
                {
                    Times.Add(new When((DateTime)element.Attribute("startTime"), (DateTime)element.Attribute("endTime")));
                }
                else if (element.Name == GData + "extendedProperty")
                {
                    ExtensionElements.Add(new ExtendedProperty { Name = (string)element.Attribute("name"), Value = (string)element.Attribute("value") });
                }
            }
        }
    }

    /// <summary>The answer to an EventQuery: the entries of the calendar.</summary>
    public class EventFeed
    {
        public List<AtomEntry> Entries { get; } = new List<AtomEntry>();
    }

    /// <summary>A query on a calendar feed.</summary>
    public class EventQuery
    {
        public EventQuery(string queryUri)
        {
            Uri = new Uri(queryUri);
        }

        public Uri Uri { get; set; }

        /// <summary>The most entries one answer holds; the service answered 25 unless asked for more.</summary>
        public int NumberOfResults { get; set; } = 25;
    }

    /// <summary>
    /// The calendar service: inserts entries into a user's calendar and reads them back.
    /// </summary>
    public class CalendarService
    {
        string userName;

        public CalendarService(string applicationName)
        {
        }

        /// <summary>
        /// Sets the user whose calendar the "default" feed is. The sign-in service is gone, so the
        /// password is not checked.
        /// </summary>
        public void setUserCredentials(string username, string password)
        {
            userName = username;
        }

        public TEntry Insert<TEntry>(Uri feedUri, TEntry entry) where TEntry : AtomEntry
        {
            string folder = CalendarFolder(feedUri);
            Directory.CreateDirectory(folder);
            entry.Save(Path.Combine(folder, entry.Id + ".xml"));
            return entry;
        }

        public EventFeed Query(EventQuery feedQuery)
        {
            var feed = new EventFeed();
            string folder = CalendarFolder(feedQuery.Uri);
            if (!Directory.Exists(folder))
            {
                return feed;
            }
            var entries = new List<EventEntry>();
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                var entry = new EventEntry();
                entry.Read(XDocument.Load(file).Root, file);
                entries.Add(entry);
            }
            feed.Entries.AddRange(entries.OrderBy(e => e.Published).Take(feedQuery.NumberOfResults));
            return feed;
        }

        string CalendarFolder(Uri feedUri)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new InvalidOperationException("No user credentials: call setUserCredentials first.");
            }
            string[] segments = feedUri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            int feeds = Array.IndexOf(segments, "feeds");
            if (feeds < 0 || feeds + 1 >= segments.Length)
            {
                throw new ArgumentException("Not a calendar feed: " + feedUri, nameof(feedUri));
            }
            string user = Uri.UnescapeDataString(segments[feeds + 1]);
            if (user == "default")
            {
                user = userName;
            }
            return Path.Combine(StoreFolder, user);
        }

        static string StoreFolder
        {
            get
            {
                return Environment.GetEnvironmentVariable("GDATA_STORE")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GDataStore");
            }
        }
    }
}
