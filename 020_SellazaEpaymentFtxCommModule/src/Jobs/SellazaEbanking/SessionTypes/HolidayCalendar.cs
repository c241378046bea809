/*
 * Maps public holidays to substitute working days and rewrites yyMMdd dates that fall on a
 * holiday. AddPublicHoliday collects the holidays, then PrepareList fills _workingDays so that
 * entry i holds the substitute for the i-th holiday in sorted order. GetNewDate finds a date's
 * index among the sorted holidays and returns the entry at that index. All holidays must be added
 * before PrepareList, because a later addition shifts the sorted indexes.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking.SessionTypes
{
    public class HolidayCalendar
    {
        private static readonly TimeSpan _DAY_SPAN = new TimeSpan(1, 0, 0, 0);
        private List<DateTime> _workingDays = null;
        private List<DateTime> _publicHolidays = null;
        private IFtxLogManager _ftxLogger;
        private LogType _logType;

        public HolidayCalendar(IFtxLogManager ftxLogger, LogType logType)
        {
            this._workingDays = new List<DateTime>();
            this._publicHolidays = new List<DateTime>();
            this._ftxLogger = ftxLogger;
            this._logType = logType;
        }

        /// <summary>
        /// A date already in the list is not added again; both paths return 0.
        /// </summary>
        public int AddPublicHoliday(DateTime date)
        {
            if (this._publicHolidays.Exists(d=> d == date))
            {
                return 0;//Exists
            }

            this._publicHolidays.Add(date);
            return 0;
        }

        public int PrepareList()
        {
            if (this._publicHolidays.Count == 0)
            {
                return 0;
            }

            for (int i = 0; i < this._publicHolidays.Count; i++)
            {
                // Today is taken from the local clock without its time part, so holidays must be
                // midnight values for the equality checks to match.
                this.SaveWorkingDay(i, DateTime.Now.Date);
            }

            return 0;
        }

        public int SaveWorkingDay(int index, DateTime today)
        {
            // Sorting keeps index in the same order that GetNewDate uses.
            _publicHolidays.Sort();

            // A past holiday maps to today, or to the next working day when today is itself a
            // holiday.
            if (_publicHolidays[index] < today)
            {
                if (this._publicHolidays.FindIndex(d => d == today) == -1)
                {
                    _workingDays.Add(today); //keeps the same date.
                }
                else
                {
                    DateTime? nextDate = this.GetNextWorkingDay(today);
                    _workingDays.Add((DateTime)nextDate);//Adds the next succeding date which is working day.
                }

                return 0;
            }

            if (_publicHolidays[index] == today)
            {
                DateTime? nextDate = this.GetNextWorkingDay(today);
                _workingDays.Add((DateTime)nextDate); //Adds the next succeding date which is working day.
                return 0;
            }

            // A future holiday maps to the working day before it. For a holiday on a Monday, the
            // search steps back over Sunday and Saturday to Friday. If that Friday is earlier than
            // today, the next working day after the holiday, the Tuesday, is used instead.
            DateTime? previousDate = GetPreviousWorkingDay(this._publicHolidays[index], today);
            if (previousDate == null)
            {
                previousDate = GetNextWorkingDay(this._publicHolidays[index]);
            }

            _workingDays.Add((DateTime)previousDate);
            return 0;
        }

        public string GetNewDate(string oldDate)
        {
            DateTime dtOld = DateTime.ParseExact(oldDate, "yyMMdd", CultureInfo.InvariantCulture);

            _publicHolidays.Sort();

            int matching = _publicHolidays.FindIndex(d => d == dtOld);
            // A date that is not a holiday, or whose substitute was never prepared, comes back
            // unchanged.
            if (matching >= _workingDays.Count || matching < 0)
            {
                return oldDate;
            }

            return _workingDays[matching].ToString("yyMMdd");
        }

        public DateTime GetNextWorkingDay(DateTime currentDate)
        {
            TimeSpan _DAY_SPAN = new TimeSpan(1, 0, 0, 0);
            DateTime nextDate = currentDate + _DAY_SPAN;
            // Weekends are skipped, and if the result is a holiday the search restarts from it, so
            // the result is a weekday that is not in the list.
            while (nextDate.DayOfWeek == DayOfWeek.Saturday || nextDate.DayOfWeek == DayOfWeek.Sunday)
            {
                nextDate += _DAY_SPAN;
            }

            if (this._publicHolidays.Exists(d => d == nextDate))
            {
                return GetNextWorkingDay(nextDate);
            }

            return nextDate;
        }

        public DateTime? GetPreviousWorkingDay(DateTime startDate, DateTime today)
        {
            DateTime previousDate = startDate - _DAY_SPAN;
            while (previousDate.DayOfWeek == DayOfWeek.Saturday || previousDate.DayOfWeek == DayOfWeek.Sunday)
            {
                previousDate -= _DAY_SPAN;
            }

            // Stepping back stops with null once the candidate is earlier than today, which also
            // ends the recursion over consecutive holidays.
            if (previousDate < today)
            {
                return null;
            }

            _publicHolidays.Sort();
            if (this._publicHolidays.FindIndex(d => d == previousDate) >= 0)
            {
                return GetPreviousWorkingDay(previousDate, today);
            }

            return previousDate;
        }
    }
}
