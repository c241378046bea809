namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova.SessionTypes
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;

    /// <summary>
    /// Holiday calendar.
    /// </summary>
    public class HolidayCalendar
    {
        /// <summary>
        /// ALl working days.
        /// </summary>
        private List<DateTime> _workingDays = new List<DateTime>();

        /// <summary>
        /// All public holidays.
        /// </summary>
        private List<DateTime> _publicHolidays = new List<DateTime>();

        /// <summary>
        /// FTX logger.
        /// </summary>
        private IFtxLogManager _ftxLogger;

        /// <summary>
        /// Log type.
        /// </summary>
        private LogType _logType;

        /// <summary>
        /// Define one day TimeSpan.
        /// </summary>
        private static readonly TimeSpan DaySpan = new TimeSpan(1, 0, 0, 0);

        /// <summary>
        /// Initializes a new instance of the <see cref="HolidayCalendar" /> class.
        /// </summary>
        /// <param name="ftxLogger">FTX logger.</param>
        /// <param name="logType">Log type.</param>
        public HolidayCalendar(IFtxLogManager ftxLogger, LogType logType)
        {
            this._ftxLogger = ftxLogger;
            this._logType = logType;
        }

        /// <summary>
        /// Add public holiday to the list.
        /// </summary>
        /// <param name="date">Given date.</param>
        /// <returns>0 on success.</returns>
        public int AddPublicHoliday(DateTime date)
        {
            // Duplicates are ignored, so each holiday appears once and the indexes stay aligned
            // with _workingDays.
            if (this._publicHolidays.Exists(d => d == date))
            {
                return 0;
            }

            this._publicHolidays.Add(date);
            return 0;
        }

        /// <summary>
        /// Prepare public holiday list.
        /// </summary>
        /// <returns>0 on success.</returns>
        public int PrepareList()
        {
            // With no holidays nothing is prepared, and GetNewDate then returns every input
            // unchanged.
            if (this._publicHolidays.Count == 0)
            {
                return 0;
            }

            for (var i = 0; i < this._publicHolidays.Count; i++)
            {
                // Each call appends exactly one entry, so _workingDays[i] is the replacement for
                // the i-th holiday in sorted order, provided no holiday is added afterwards.
                this.SaveWorkingDay(i, DateTime.Now.Date);
            }

            return 0;
        }

        /// <summary>
        /// Save working day.
        /// </summary>
        /// <param name="index">Index of public holiday.</param>
        /// <param name="today">Today date.</param>
        /// <returns>0 on success.</returns>
        public int SaveWorkingDay(int index, DateTime today)
        {
            // Sorting here keeps index-based access in the same order as GetNewDate, which also
            // sorts before looking up.
            this._publicHolidays.Sort();

            // Input date is before current date (today). Can proceed till today date.
            if (this._publicHolidays[index] < today)
            {
                // Check whether today is in the Public Holiday
                int tIdx = -1;
                // For a holiday already in the past, the substitute is today, or the next working
                // day if today is itself a holiday.
                tIdx = this._publicHolidays.FindIndex(d => d == today);

                if (tIdx == -1)
                {
                    // Today is not in the Public Holiday. So can proceed
                    this._workingDays.Add(today);
                }
                else
                {
                    this._workingDays.Add(this.GetNextWorkingDay(today));
                }

                return 0;
            }
            else if (this._publicHolidays[index] == today)
            {
                // This is today. Get next working day
                this._workingDays.Add(this.GetNextWorkingDay(today));
                return 0;
            }

            // We should get any previous working day (itself included)
            var nextday = this.GetPreviousWorkingDay(this._publicHolidays[index], today);
            if (nextday == null)
            {
                // We couldn't get any previous working date. Let's try to get next working date.
                nextday = this.GetNextWorkingDay(this._publicHolidays[index]);
            }

            // The fallback to the next working day ensures the entry is never null, so the cast
            // cannot fail.
            this._workingDays.Add((DateTime)nextday);
            return 0;
        }

        /// <summary>
        /// Get new date.
        /// </summary>
        /// <param name="oldDate">Old date.</param>
        /// <returns>New date.</returns>
        public string GetNewDate(string oldDate)
        {
            // The input must be exactly yyMMdd, e.g. "240101"; any other shape throws
            // FormatException.
            DateTime dtOld = DateTime.ParseExact(oldDate, "yyMMdd", CultureInfo.InvariantCulture);
            this._publicHolidays.Sort();
            // Only exact DateTime matches count, so holidays must be stored at midnight to be
            // found by a parsed date.
            int i = this._publicHolidays.FindIndex(d => d == dtOld);

            // A date that is not a holiday, or one without a prepared entry, returns the original
            // string.
            if (i < this._workingDays.Count && i >= 0)
            {
                return this._workingDays[i].ToString("yyMMdd");
            }
            else
            {
                // An error happen. Just return the old string value.
                return oldDate;
            }
        }

        /// <summary>
        /// Get next working day.
        /// </summary>
        /// <param name="currentDate">Current date.</param>
        /// <returns>Next working day.</returns>
        public DateTime GetNextWorkingDay(DateTime currentDate)
        {
            var oneDay = new TimeSpan(1, 0, 0, 0);
            // The search starts the day after, so the given date itself is never returned.
            DateTime nextDate = currentDate.Add(oneDay);

            while (nextDate.DayOfWeek == DayOfWeek.Saturday || nextDate.DayOfWeek == DayOfWeek.Sunday)
            {
                nextDate = nextDate.Add(oneDay);
            }

            int index = -1;
            // A weekday that is a holiday restarts the search from that date, which also skips any
            // weekend after it.
            index = this._publicHolidays.FindIndex(d => d == nextDate);
            if (index >= 0)
            {
                // Public holiday. Pick next working day.
                return this.GetNextWorkingDay(nextDate);
            }
            else
            {
                return nextDate;
            }
        }

        /// <summary>
        /// Get previous working day.
        /// </summary>
        /// <param name="startDate">Start date.</param>
        /// <param name="today">Today date.</param>
        /// <returns>Previous working day.</returns>
        public DateTime? GetPreviousWorkingDay(DateTime startDate, DateTime today)
        {
            // The search starts the day before, so startDate itself is never returned.
            DateTime previousDate = startDate.Subtract(DaySpan);

            // Skip weekend days.
            while (previousDate.DayOfWeek == DayOfWeek.Saturday || previousDate.DayOfWeek == DayOfWeek.Sunday)
            {
                previousDate = previousDate.Subtract(DaySpan);
            }

            // Dates before today are rejected, so a holiday falling just after a weekend that
            // started today gives null and the caller moves forward instead.
            if (previousDate < today)
            {
                // We are looking previous date to today, so it may be in the past.
                return null;
            }

            int index = -1;
            this._publicHolidays.Sort();
            index = this._publicHolidays.FindIndex(d => d == previousDate);
            if (index >= 0)
            {
                // Public holiday. Get an another date.
                return this.GetPreviousWorkingDay(previousDate, today);
            }
            else
            {
                return previousDate;
            }
        }
    }
}
