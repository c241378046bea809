/*
 * Keeps one calendar event's fields in settable properties and sends them to Google Calendar
 * through a CalendarService session. Callers set cUser and cPassword and call CalendarEventLogin
 * first, because every other operation uses the service object that login creates. Add inserts a
 * new entry tagged with a "TordeNex ID" extended property holding nID. Update and delete find that
 * entry again by scanning the user's private feed for the same property, then change or remove it.
 * Each operation reads whatever property values were set last.
 */
using System;
using Google.GData.Calendar;
using Google.GData.Extensions;
using Google.GData.Client;

namespace CalGoogleTordeNex
{
    public class CalGoogle
    {
        string _cUser = string.Empty;
        string _cPassword = string.Empty;
        string _cTitle = string.Empty;
        string _cLocation = string.Empty;
        string _cContent = string.Empty;
        DateTime _cDateStart;
        DateTime _cDateEnd;
        /// <summary>
        /// The key written into the "TordeNex ID" extended property on add, and the value update
        /// and delete search for.
        /// </summary>
        int _nID;
        /// <summary>
        /// Null until _CalendarEventLogin assigns it, so any add, update or delete before login
        /// throws.
        /// </summary>
        CalendarService myService;

        string cUrlPrefix = "https://www.google.com/calendar/feeds/";
        string cUrlOwnCalendar = "owncalendars/full";
        string cUrlFullCalendar = "allcalendars/full";
        string cUrlFullPrivate = "default/private/full";

        public string cPassword
        {
            get { return _cPassword; }
            // value.ToString() throws NullReferenceException on null, so the backing fields never
            // become null through these setters.
            set { _cPassword = value.ToString(); }
        }

        public string cUser
        {
            get { return _cUser; }
            set { _cUser = value.ToString(); }
        }

        public string cTitle
        {
            get { return _cTitle; }
            set { _cTitle = value.ToString(); }
        }

        public string cLocation
        {
            get { return _cLocation; }
            set { _cLocation = value.ToString(); }
        }

        public string cContent
        {
            get { return _cContent; }
            set { _cContent = value.ToString(); }
        }

        public DateTime dDateStart
        {
            get { return _cDateStart; }
            set { _cDateStart = value; }
        }

        public DateTime dDateEnd
        {
            get { return _cDateEnd; }
            set { _cDateEnd = value; }
        }

        public int nID
        {
            get { return _nID; }
            set { _nID = value; }
        }

        public bool CalendarEventLogin()
        {
            bool lRet = false;
            // Passes the public properties, so cUser and cPassword must be set before this call.
            lRet = _CalendarEventLogin(cUser, cPassword);
            return lRet;
        }

        public void CalendarEventAdd()
        {
            _CalendarEventAdd();
        }

        public int CalendarEventGet()
        {
            int nRet = 1;
            return nRet;
        }

        /// <summary>
        /// False when no event has nID or the service refused the change.
        /// </summary>
        public bool CalendarEventUpdate()
        {
            return _CalendarEventUpdate();
        }

        /// <summary>
        /// False when no event has nID or the service refused the deletion.
        /// </summary>
        public bool CalendarEventDelete()
        {
            return _CalendarEventDelete();
        }

        bool _CalendarEventLogin(string cUser, string cPassword)
        {
            bool lRet = false;
            try
            {
                // lRet stays false only if creating the service or storing the credentials throws.
                myService = new CalendarService("TordeNex Calendar");
                myService.setUserCredentials(cUser, cPassword);
                lRet = true;
            }
            catch
            { lRet = false; }
            return lRet;
        }

        void _CalendarEventAdd()
        {
            EventEntry entry = new EventEntry();

            entry.Title.Text = cTitle;
            entry.Content.Content = cContent;

            Where eventLocation = new Where();

            eventLocation.ValueString = cLocation;

            entry.Locations.Add(eventLocation);

            ExtendedProperty prop = new ExtendedProperty();
            prop.Name = "TordeNex ID";
            // The number is stored as text, e.g. nID 42 becomes "42", and _CalendarEventGet parses
            // it back with int.Parse to compare.
            prop.Value = nID.ToString();
            entry.ExtensionElements.Add(prop);

            When eventTime = new When(dDateStart, dDateEnd);
            entry.Times.Add(eventTime);

            // New events go to the default private feed of the logged-in account.
            Uri postUri = new Uri(cUrlPrefix + cUrlFullPrivate);

            // Unlike update and delete, nothing here catches exceptions from Insert, so they reach
            // the caller.
            AtomEntry insertedEntry = myService.Insert(postUri, entry);
        }

        /// <summary>
        /// Returns the first entry whose "TordeNex ID" extended property equals ID, or null when
        /// none matches; callers below dereference the result inside a try, so a missing record
        /// makes them return false.
        /// </summary>
        EventEntry _CalendarEventGet(int ID)
        {
            // For user "u" this is cUrlPrefix + "u/private/full".
            string FeedUri = cUrlPrefix + cUser + "/private/full";

            EventQuery myQuery = new EventQuery(FeedUri);
            // Asks for every event in one response, so the loop below can see all entries and not
            // just the first page.
            myQuery.NumberOfResults = int.MaxValue;

            EventFeed calFeed = myService.Query(myQuery);
            for (int i = 0; i < calFeed.Entries.Count; i++)
            {
                EventEntry entry = (EventEntry)calFeed.Entries[i];
                foreach (IExtensionElementFactory element in entry.ExtensionElements)
                {
                    ExtendedProperty prop = element as ExtendedProperty;
                    if (prop != null && prop.Name == "TordeNex ID")
                    {
                        // A property value that is not a number makes int.Parse throw. That
                        // exception leaves this method, and the calls to it sit outside the
                        // callers' try blocks.
                        if (int.Parse(prop.Value) == ID)
                        {
                            return entry;
                        }
                    }
                }
            }
            return null;
        }

        bool _CalendarEventUpdate()
        {
            bool lRet = false;
            EventEntry entry = _CalendarEventGet(nID);
            try
            {
                entry.Title.Text = cTitle;
                entry.Content.Content = cContent;

                Where eventLocation = new Where();

                eventLocation.ValueString = cLocation;

                When eventTime =new When (dDateStart, dDateEnd);

                // Clearing before adding leaves exactly one time and one location, replacing
                // whatever the fetched entry held.
                entry.Times.Clear();
                entry.Times.Add(eventTime);

                entry.Locations.Clear();
                entry.Locations.Add(eventLocation);

                // The entry came from the service's feed, so Update sends the change back through
                // that session.
                entry.Update();
                lRet = true;
            }
            catch
            { lRet = false; }
            return lRet;
        }

        bool _CalendarEventDelete()
        {
            bool lRet = false;
            EventEntry entry = _CalendarEventGet(nID);
            try
            {
                entry.Delete();
                lRet = true;
            }
            catch
            { lRet = false; }
            return lRet;
        }

    }

}
