/*
 * Models a weekly working-time calendar with dated holidays, read from and written back to a
 * semicolon-delimited text such as "MON 09:00:00 17:00:00;TUE;HOL ...". The string constructor
 * splits that text at the HOL tag. The part before the tag becomes seven WeekDay entries indexed
 * Sunday=0 to Saturday=6, the same order as DayOfWeek, and the part after it fills the holiday
 * ExceptionList. IsHoliday and GetWorkDayWorkingTimes answer questions about a single date, and
 * GetWorkingTimes combines them into concrete time periods. The Schedule property wraps
 * GetWorkingTimes in a lazily created WorkTimeSchedule, and ToString writes the same format back
 * out so the calendar can be parsed again.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;

    using MelleRa.Windows.Controls.Gantt.Utils;
    using System.Linq;

    public class Calendar
    {
        /// <summary>
        /// Tokens of the text format. Day codes are compared against the lower-cased first three
        /// characters of each entry, while the section tags are matched case-sensitively.
        /// </summary>
        internal static class CalendarString
        {
            public const string Monday = "mon";
            public const string Tuesday = "tue";
            public const string Wednesday = "wed";
            public const string Thursday = "thu";
            public const string Friday = "fri";
            public const string Saturday = "sat";
            public const string Sunday = "sun";

            public const char DelimiterChar = ';';
            public const string DelimiterString = ";";
            public const string HolidayTag = "HOL" ;
            public const string WorkDaySpecificTag = "WorkDaySpecific";
            public const string NonWorkDaySpecificTag = "NonWorkDaySpecific";
            public const string WeekDaySpecificTag = "WeekDaySpecific";
        }

        /// <summary>
        /// Filled by the Schedule getter on first access and reused on every later access.
        /// </summary>
        private WorkTimeSchedule _schedule = null;
        private ReadOnlyCollection<WeekDay> _weekDays;        

        protected Calendar()
        {
        }

        /// <summary>
        /// The holiday list must exist before CreateCalendarFromScheduleString runs, because that
        /// method adds to it. Week days are parsed only from the text before the HOL tag. Any parse
        /// error surfaces as an exception from this constructor.
        /// </summary>
        public Calendar(string scheduleString)
        {
            this._holidayList = new ExceptionList();
            this._weekDays = new ReadOnlyCollection<WeekDay>(CreateWeekDayList(scheduleString));

            CreateCalendarFromScheduleString(scheduleString);
            // Calendars built from text get ID -1 and an empty name, unless the two-argument
            // overload then sets a name.
            this.id = -1;
            this.Name = string.Empty;
        }

        public Calendar(string CalendarName, string scheduleString) : this(scheduleString)
        {
            this.Name = CalendarName;
        }


        /// <summary>
        /// The week-day list is wrapped as given and not checked. It needs seven entries with
        /// Sunday first, because every lookup indexes it by (int)DayOfWeek.
        /// </summary>
        public Calendar(int id, List<WeekDay> weekDays, string name)
        {
            this._weekDays = new ReadOnlyCollection<WeekDay>(weekDays);
            this._holidayList = new ExceptionList();
            this.id = id;
            this.Name = name;
        }

        /// <summary>
        /// Each read wraps the current _holidayList in a new ReadOnlyLookUpList.
        /// </summary>
        public ReadOnlyLookUpList<DateTime, ExceptionDay> HolidayList
        {
            get
            {
                return new ReadOnlyLookUpList<DateTime, ExceptionDay>(_holidayList);
            }
        }

        public string Name { get; 
            protected set; }

        public ReadOnlyCollection<WeekDay> WeekDays
        {
            get
            {
                return _weekDays;
            }
            protected set
            {
                _weekDays = value;
            }
        }
        public ExceptionList _holidayList;
        private int id;

        public int ID
        {
            get
            {
                return id;
            }
            protected set
            {
                id = value;
            }
        }

        /// <summary>
        /// The provider delegate calls GetWorkingTimes on every request. The schedule therefore
        /// reflects the calendar's week days and holidays at the time of each query, not at the
        /// time the schedule was created.
        /// </summary>
        public WorkTimeSchedule Schedule
        {
            get
            {
                if (_schedule == null)
                    _schedule = CreateSchedule(this);

                return _schedule;
            }
        }

        /// <summary>
        /// The schedule takes the calendar's name and asks the delegate for each date's periods;
        /// GetWorkingTimes answers null for dates that are holidays.
        /// </summary>
        public static WorkTimeSchedule CreateSchedule(Calendar calendar)
        {
            return new WorkTimeSchedule(calendar.Name,
                                      new WorkTimeScheduleProvider(delegate(DateTime date)
                                      {
                                          return calendar.GetWorkingTimes(date);
                                      }));
        }

        /// <summary>
        /// Returns null for a listed holiday or a non-working weekday. Otherwise each working
        /// interval becomes an absolute period on that calendar day. Example: a Monday with
        /// "09:00:00 17:00:00" yields one period from that Monday at 09:00 to 17:00. The full-day
        /// default yields one period from midnight to the following midnight.
        /// </summary>
        public TimePeriodCollection GetWorkingTimes(DateTime date)
        {
            if (this.IsHoliday(date))
                return null;

            TimePeriodCollection dayTimePeriods = new TimePeriodCollection();

            List<WorkDayWorkingTime> workingTimes = GetWorkDayWorkingTimes(date.DayOfWeek);

            foreach (WorkDayWorkingTime dayTime in workingTimes)
            {
                dayTimePeriods.Add(new TimePeriod(date.Date + dayTime.From, date.Date + dayTime.To));
            }

            return dayTimePeriods;
        }

        /// <summary>
        /// When the day has intervals, the method returns the WeekDay's own list, so changing that
        /// list changes the calendar. A day with an empty list, such as a non-working day, gets a
        /// new 0 to 24 hour list on each call. A working day parsed without times already holds its
        /// own 0 to 24 hour interval.
        /// </summary>
        public List<WorkDayWorkingTime> GetWorkDayWorkingTimes(DayOfWeek dayOfWeek)
        {
            WeekDay weekDay = this.WeekDays[(int)dayOfWeek];

            if (weekDay.WorkingTimes.Count > 0)
                return weekDay.WorkingTimes;

            return new List<WorkDayWorkingTime>() { new WorkDayWorkingTime(TimeSpan.FromHours(0), TimeSpan.FromHours(24)) };
        }

        public bool IsHoliday(DateTime date)
        {
            WeekDay weekDay = this.WeekDays[(int)date.DayOfWeek];

            // _holidayList is null only when the protected constructor was used and the list was
            // never set; in that case only the weekday flag decides.
            if (_holidayList == null)
                return !weekDay.IsWorkingDay;

            // Holidays are matched on the date part, so any time of day on a listed date counts as
            // a holiday.
            return !weekDay.IsWorkingDay || _holidayList.Contains(date.Date);
        }

        public static WorkTimeSchedule CreateSchedule(string scheduleDefitionString)
        {
            Calendar cal = new Calendar(scheduleDefitionString);

            return CreateSchedule(cal);
        }

        /// <summary>
        /// Reads the text after the HOL tag. Spaces and delimiters are trimmed from both ends, the
        /// text is split on ';', and each entry is parsed by ExceptionDay.ParseExceptionDay.
        /// calPeriodID holds the entry being parsed, so the rethrown exception names the value that
        /// failed.
        /// </summary>
        private void CreateCalendarFromScheduleString(string scheduleDefitionString)
        {
            string[] firstParts = scheduleDefitionString.Split(new string[] { CalendarString.HolidayTag }, StringSplitOptions.None);
            string[] holidayParts = null;

            if (scheduleDefitionString.Contains(CalendarString.HolidayTag))
            {
                holidayParts = firstParts[1].Trim((new[] { ' ', CalendarString.DelimiterChar })).Split(CalendarString.DelimiterChar);
            }
            
            string calPeriodID = string.Empty;
            // Parse the holiday parts
            if (holidayParts != null)
            {
                try
                {
                    foreach (string holiday in holidayParts)
                    {
                        calPeriodID = holiday;
                        this._holidayList.Add(ExceptionDay.ParseExceptionDay(holiday));
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("Invalid " + calPeriodID + " Date value encountered in this Calendar definition string: " + scheduleDefitionString);
                }
            }            
        }

        /// <summary>
        /// Takes only the text before the first HOL tag, or the whole string when there is no tag.
        /// </summary>
        private List<WeekDay> CreateWeekDayList(string scheduleDefitionString)
        {
            string[] firstParts = scheduleDefitionString.Split(new string[] { Calendar.CalendarString.HolidayTag }, StringSplitOptions.None);
            return ParseWeekDays(firstParts[0]);
        }

        /// <summary>
        /// Every day starts as non-working, so any day that is not named stays non-working, and an
        /// empty string yields a calendar with no working days. Each entry starts with a
        /// three-letter day code, matched case-insensitively; the rest of the entry goes to
        /// GetWorkingTimes. If a day is named twice, the later entry wins. Example: "MON 09:00:00
        /// 17:00:00; SAT" gives Monday 9 to 17, Saturday 0 to 24 and the other five days off.
        /// </summary>
        public static List<WeekDay> ParseWeekDays(string weekDayString)
        {
            var dayParts = weekDayString.Trim((new[] { ' ', CalendarString.DelimiterChar })).Split(CalendarString.DelimiterChar);

            List<WeekDay> weekDays = new List<WeekDay>();

            // Populate the weekDays with non working days
            for (int index = 0; index < 7; index++)
                weekDays.Add(new WeekDay(false));

            if (weekDayString == string.Empty)
                return weekDays;

            foreach (string dayStr in dayParts)
            {
                string trimmedDay = dayStr.Trim();

                // An empty entry, such as the one produced by ";;" in the middle of the text, is
                // shorter than three characters and throws here.
                if (trimmedDay.Length < 3)
                    throw new Exception("Encoutered a day value string: '" + trimmedDay.ToString() + "' that is smaller than 3 days.");

                string dayString = trimmedDay.Substring(0, 3);

                switch (dayString.ToLower())
                {
                    case CalendarString.Sunday:
                        weekDays[0] = new WeekDay(true, GetWorkingTimes(trimmedDay.Substring(3)));
                        break;
                    case CalendarString.Monday:
                        weekDays[1] = new WeekDay(true, GetWorkingTimes(trimmedDay.Substring(3)));
                        break;
                    case CalendarString.Tuesday:
                        weekDays[2] = new WeekDay(true, GetWorkingTimes(trimmedDay.Substring(3)));
                        break;
                    case CalendarString.Wednesday:
                        weekDays[3] = new WeekDay(true, GetWorkingTimes(trimmedDay.Substring(3)));
                        break;
                    case CalendarString.Thursday:
                        weekDays[4] = new WeekDay(true, GetWorkingTimes(trimmedDay.Substring(3)));
                        break;
                    case CalendarString.Friday:
                        weekDays[5] = new WeekDay(true, GetWorkingTimes(trimmedDay.Substring(3)));
                        break;
                    case CalendarString.Saturday:
                        weekDays[6] = new WeekDay(true, GetWorkingTimes(trimmedDay.Substring(3)));
                        break;
                    default:
                        throw new Exception("Invalid day name encountered: '" + dayString + "'. Expected a day name of the form 'SUN', 'MON', etc.");
                }
            }
            return weekDays;
        }

        /// <summary>
        /// Parses comma-separated intervals, each made of two TimeSpan strings separated by a space
        /// and read with the English culture. A null or empty string means one full-day interval
        /// from 0 to 24 hours. Tokens after the second are ignored. An end that is not after its
        /// start throws, so an interval cannot wrap past midnight; "1.00:00:00" can serve as a
        /// 24-hour end. Example: "08:00:00 12:00:00, 13:00:00 17:00:00" gives two intervals.
        /// </summary>
        internal static List<WorkDayWorkingTime> GetWorkingTimes(string workingTimesString)
        {
            List<WorkDayWorkingTime> workingTimes = new List<WorkDayWorkingTime>();

            if (String.IsNullOrEmpty(workingTimesString))
                workingTimes.Add(new WorkDayWorkingTime(new TimeSpan(0, 0, 0), new TimeSpan(24, 0, 0)));
                
            else
            {
                var culture = new CultureInfo("en");

                workingTimesString = workingTimesString.Trim();

                var parts = workingTimesString.Split(new[] { ',' });

                foreach (string part in parts)
                {
                    string trimmedPart = part.Trim();

                    var timeSpanParts = trimmedPart.Split(new[] { ' ' });

                    if (timeSpanParts.Length < 2)
                        throw new Exception("Expected 2 time span strings of the form '09:00:00 17:00:00'. Encountered string '" + trimmedPart + "'");

                    TimeSpan from; TimeSpan to;

                    if (!TimeSpan.TryParse(timeSpanParts[0], culture.DateTimeFormat, out from))
                        throw new Exception("Cannot parse working time string '" + timeSpanParts[0] + "'. Should be of the format 09:00:00.");

                    if (!TimeSpan.TryParse(timeSpanParts[1], culture.DateTimeFormat, out to))
                        throw new Exception("Cannot parse working time string '" + timeSpanParts[1] + "'. Should be of the format 09:00:00.");
                    
                    if (to <= from)
                        throw new Exception(String.Format("Error in '{0}' syntax. The end time for a day is earlier than the start time.", workingTimesString));

                    workingTimes.Add(new WorkDayWorkingTime(from, to));
                }
            }

            return workingTimes;
        }

        /// <summary>
        /// Joins the intervals as "from to" pairs separated by commas, the same form
        /// GetWorkingTimes reads, for example "08:00:00 12:00:00,13:00:00 17:00:00".
        /// </summary>
        private string getWorkingTimesString(List<WorkDayWorkingTime> WorkingTimes)
        {
            string timesString =  string.Empty ;
            foreach( var workingTime in WorkingTimes)
            {
                timesString = timesString + workingTime.ToString() +',';
            }
            return timesString.TrimEnd(new char[]{','});
        }

        /// <summary>
        /// Writes working days in Sunday-to-Saturday order, each as an upper-case code, its
        /// intervals and ';', followed by "HOL " and the holidays separated by ';'. Non-working
        /// days are left out, which still parses back the same because ParseWeekDays treats unnamed
        /// days as non-working. A day parsed without times is written with its explicit "00:00:00
        /// 1.00:00:00" interval.
        /// </summary>
        public override string ToString()
        {
            string scheduleContent = string.Empty;

            for (int i = 0; i < this._weekDays.Count; i++)
            {
                WeekDay day = this._weekDays[i];
                if (day.IsWorkingDay)
                {
                    switch (i)
                    {
                        case 0:
                            scheduleContent += "SUN " + getWorkingTimesString(day.WorkingTimes) + Calendar.CalendarString.DelimiterChar;
                            break;
                        case 1:
                            scheduleContent += "MON " + getWorkingTimesString(day.WorkingTimes) + Calendar.CalendarString.DelimiterChar;
                            break;
                        case 2:
                            scheduleContent += "TUE " + getWorkingTimesString(day.WorkingTimes) + Calendar.CalendarString.DelimiterChar;
                            break;
                        case 3: 
                            scheduleContent += "WED " + getWorkingTimesString(day.WorkingTimes) + Calendar.CalendarString.DelimiterChar;
                            break;
                        case 4:
                            scheduleContent += "THU " + getWorkingTimesString(day.WorkingTimes) + Calendar.CalendarString.DelimiterChar;
                            break;
                        case 5:
                            scheduleContent += "FRI " + getWorkingTimesString(day.WorkingTimes) + Calendar.CalendarString.DelimiterChar;
                            break;
                        case 6:
                            scheduleContent += "SAT " + getWorkingTimesString(day.WorkingTimes) + Calendar.CalendarString.DelimiterChar;
                            break;
                    }
                }
            }

            if (this._holidayList.Count > 0)
            {
                scheduleContent += Calendar.CalendarString.HolidayTag + " ";
                foreach (ExceptionDay holiday in _holidayList)
                {
                    scheduleContent += holiday.ToString() + Calendar.CalendarString.DelimiterChar;
                }
                // Only the ';' after the last holiday is removed. Without holidays, the string
                // keeps the ';' after the last day, which ParseWeekDays trims when it reads the
                // text.
                scheduleContent = scheduleContent.TrimEnd(new char[] { Calendar.CalendarString.DelimiterChar });
            }
            return scheduleContent;
        }
    }
}
