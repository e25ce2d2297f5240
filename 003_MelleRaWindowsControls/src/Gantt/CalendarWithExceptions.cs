/*
 * Overlays exceptions on a base Calendar: dated working-day exceptions, dated non-working-day
 * exceptions and per-weekday overrides. These are either parsed from one text string or supplied
 * directly. IsHoliday checks them in that order and then falls back to the base calendar, while
 * GetWorkingTimes takes the first source that defines intervals for the date.
 * CreateWorkTimeSchedule combines the two methods into a WorkTimeSchedule provider. ToString
 * writes the sections as "WorkDaySpecific ... NonWorkDaySpecific ... WeekDaySpecific ...", the
 * layout the parser expects.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    using MelleRa.Windows.Controls.Gantt.Utils;

    public class CalendarWithExceptions
    {
        /// <summary>
        /// The three lists are filled by ParseExceptionsList and then wrapped read-only; parse
        /// failures propagate out of the constructor as exceptions.
        /// </summary>
        public CalendarWithExceptions(Calendar baseCalendar, string exceptionsDefinitionString)
        {
            this.BaseCalendar = baseCalendar;

            ExceptionList workingDayExceptions = new ExceptionList();
            ExceptionList NonWorkingDayExceptions = new ExceptionList();
            List<WeekDay> exceptionWeekDays = new List<WeekDay>();

            ParseExceptionsList(exceptionsDefinitionString, ref workingDayExceptions, ref NonWorkingDayExceptions, ref exceptionWeekDays);
            
            this.WorkingDayExceptions = new ReadOnlyLookUpList<DateTime, ExceptionDay>(workingDayExceptions);
            this.NonWorkingdayExceptions = new ReadOnlyLookUpList<DateTime, ExceptionDay>(NonWorkingDayExceptions);
            this.ExceptionWeekDays = new ReadOnlyCollection<WeekDay>(exceptionWeekDays);
        }

        /// <summary>
        /// Unlike the parsing constructor, this one keeps a date that appears in both exception
        /// lists in both. IsHoliday then treats that date as working, because it checks working-day
        /// exceptions first.
        /// </summary>
        public CalendarWithExceptions(Calendar baseCalendar, List<WeekDay> weekDayExceptions, ExceptionList workingDayExceptions, ExceptionList nonWorkingDayExceptions)
        {
            if (weekDayExceptions.Count != 7)
                throw new Exception("weekDayExceptions should be a list of exactly 7 in the call to CalendarWithExceptions constructor.");

            this.BaseCalendar = baseCalendar;
            this.WorkingDayExceptions = new ReadOnlyLookUpList<DateTime, ExceptionDay>(workingDayExceptions);
            this.NonWorkingdayExceptions = new ReadOnlyLookUpList<DateTime, ExceptionDay>(nonWorkingDayExceptions);
            this.ExceptionWeekDays = new ReadOnlyCollection<WeekDay>(weekDayExceptions);
        }

        public ReadOnlyLookUpList<DateTime, ExceptionDay> WorkingDayExceptions { get; private set; }

        public ReadOnlyLookUpList<DateTime, ExceptionDay> NonWorkingdayExceptions { get; private set; }

        public ReadOnlyCollection<WeekDay> ExceptionWeekDays { get; private set; }
                
        public Calendar BaseCalendar { get; private set; }

        /// <summary>
        /// Free slot for caller data; nothing in this class reads it.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// A working-day exception wins, then a non-working-day exception, then a defined weekday
        /// override, and only then the base calendar's weekday flag and holidays. Example: a
        /// Saturday listed under WorkDaySpecific is a working day even if the override says "SAT
        /// NWork". Dates are looked up exactly as passed, so callers pass the date part, as
        /// CreateWorkTimeSchedule does.
        /// </summary>
        public bool IsHoliday(DateTime date)
        {
            if (this.WorkingDayExceptions.ContainsKey(date))
                return false;
            else if (this.NonWorkingdayExceptions.ContainsKey(date))
                return true;

            else
            {
                WeekDay weekday = this.ExceptionWeekDays[(int)date.DayOfWeek];
                if (!weekday.IsUndefined)
                {
                    if (!weekday.IsWorkingDay)
                        return true;
                    else
                        return false;
                }

                return this.BaseCalendar.IsHoliday(date);
            }
        }

        /// <summary>
        /// Does not decide whether the date is working, so callers check IsHoliday first. Intervals
        /// come from a working-day exception that has its own periods, else from a defined weekday
        /// override with a non-empty list, else from the base calendar's weekday intervals, which
        /// default to the whole day when empty.
        /// </summary>
        public List<WorkDayWorkingTime> GetWorkingTimes(DateTime date)
        {
            ExceptionDay exDay = this.WorkingDayExceptions[date.Date];
            if (exDay != null)
            {
                if (exDay.TimePeriods.Count > 0)
                    return exDay.TimePeriods.ToList<WorkDayWorkingTime>();
            }

            var day = this.ExceptionWeekDays[(int)date.DayOfWeek];

            if (!day.IsUndefined)
            {
                List<WorkDayWorkingTime> workingtimes = this.ExceptionWeekDays[(int)date.DayOfWeek].WorkingTimes;
                if (workingtimes.Count > 0)
                    return workingtimes;
            }

            return this.BaseCalendar.GetWorkDayWorkingTimes(date.DayOfWeek);
        }
                
        /// <summary>
        /// Splits the text on the three section tags and drops empty pieces, so parts holds the
        /// section bodies in the order they appear. The working and non-working sections may come
        /// in either order, but the weekday section is picked by position. Results go back through
        /// the ref parameters, and each date list is replaced only when its tag is present.
        /// </summary>
        public static void ParseExceptionsList(string exceptionsDefinitionString, ref ExceptionList workingDayExceptions, ref ExceptionList nonWorkingdayExceptions, ref List<WeekDay> exceptionWeekDays)
        {
            // We would have only 3 parts at most. One either of  Work or NonWork specific and the ExceptionWeekDays
            string[] parts = exceptionsDefinitionString.Split(new string[] { Calendar.CalendarString.WorkDaySpecificTag, Calendar.CalendarString.NonWorkDaySpecificTag, Calendar.CalendarString.WeekDaySpecificTag }, StringSplitOptions.RemoveEmptyEntries);

            string[] workingdayExceptionsString = null;
            string[] nonWorkdayExceptionsString = null;
            
            string temp = exceptionsDefinitionString;
            // "NonWorkDaySpecific" contains "WorkDaySpecific", so the non-working tag is removed
            // from a copy before searching for the working tag; otherwise the search would land
            // inside the longer tag.
            int indexOfNWD = temp.IndexOf(Calendar.CalendarString.NonWorkDaySpecificTag);
            if (indexOfNWD != -1)
                temp = Regex.Replace(exceptionsDefinitionString, Calendar.CalendarString.NonWorkDaySpecificTag, "");            

            int indexOfWD = temp.IndexOf(Calendar.CalendarString.WorkDaySpecificTag);
            
            //  Both Work and NonWork specific defined.
            if (indexOfWD == 0 && indexOfWD != -1)
            {
                if (parts.Length > 0)
                {
                    workingdayExceptionsString = parts[0].Trim(new[] { ' ', Calendar.CalendarString.DelimiterChar }).Split(Calendar.CalendarString.DelimiterChar);
                    if (indexOfNWD != -1 && parts.Length>1)
                    {
                        nonWorkdayExceptionsString = parts[1].Trim(new[] { ' ', Calendar.CalendarString.DelimiterChar }).Split( Calendar.CalendarString.DelimiterChar);
                    }
                }
            }
            else if (indexOfNWD != -1)  // Only NWD is defined.
            {
                if (parts.Length > 0) 
                {
                    nonWorkdayExceptionsString = parts[0].Trim(new[] { ' ', Calendar.CalendarString.DelimiterChar }).Split(Calendar.CalendarString.DelimiterChar);
                    if (indexOfWD != -1 && parts.Length > 1)
                    {
                        workingdayExceptionsString = parts[1].Trim(new[] { ' ', Calendar.CalendarString.DelimiterChar }).Split(Calendar.CalendarString.DelimiterChar);
                    }
                }                
            }

            try
            {
                if (indexOfWD != -1)
                    workingDayExceptions = ParseExceptionDays(workingdayExceptionsString);
                if (indexOfNWD != -1)
                    nonWorkingdayExceptions = ParseExceptionDays(nonWorkdayExceptionsString);
            }
            catch (Exception e)
            {
                throw new Exception("Invalid Date format encountered in this CalendarWithException definition string: " + exceptionsDefinitionString);
            }

            // To resolve the issues with parsing an older format where the same date might occur both in Work and NonWork specific
            // exceptions where the intention was to make the NonWork day, remove the Work exception.
            foreach (ExceptionDay day in nonWorkingdayExceptions)
            {
                if (workingDayExceptions[day.Date] != null)
                    workingDayExceptions.Remove(day.Date);
            }

            if (exceptionsDefinitionString.IndexOf(Calendar.CalendarString.WeekDaySpecificTag) != -1)
            {
                // The weekday section's index equals the number of date sections present: 2 with
                // both, 1 with one, 0 with none. The weekday section must therefore be the last
                // one in the string.
                int indexOfWkDaySpecific = 2;
                if (indexOfWD == -1 || indexOfNWD == -1)
                    indexOfWkDaySpecific = 1;
                if (indexOfWD == -1 && indexOfNWD == -1)
                    indexOfWkDaySpecific = 0;

                exceptionWeekDays = ParseWeekDays(parts[indexOfWkDaySpecific]);
            }
            else
            {
                // Populate the exceptionWeekDays with undefined weekdays
                for (int index = 0; index < 7; index++)
                    exceptionWeekDays.Add(WeekDay.Undefined);
            }
        }

        /// <summary>
        /// The delegate returns null for dates that IsHoliday reports as non-working. Otherwise it
        /// anchors each interval from GetWorkingTimes to that calendar day. The schedule carries
        /// the base calendar's name.
        /// </summary>
        public static WorkTimeSchedule CreateWorkTimeSchedule(CalendarWithExceptions expCalendar)
        {
            return new WorkTimeSchedule(expCalendar.BaseCalendar.Name,
                                      new WorkTimeScheduleProvider(delegate(DateTime date)
                                      {
                                          // Check if Holiday. 
                                          if (expCalendar.IsHoliday(date.Date))
                                              return null;

                                          TimePeriodCollection dayTimePeriods = new TimePeriodCollection();

                                          List<WorkDayWorkingTime> workingTimes = expCalendar.GetWorkingTimes(date.Date);

                                          foreach (WorkDayWorkingTime dayTime in workingTimes)
                                          {
                                              dayTimePeriods.Add(new TimePeriod(date.Date + dayTime.From, date.Date + dayTime.To, false));
                                          }
                                          return dayTimePeriods;
                                      }));
        }

        /// <summary>
        /// Unlike Calendar.ParseWeekDays, days that are not named stay Undefined and so defer to
        /// the base calendar. After the three-letter day code, "NWork" in any case marks a
        /// non-working day, nothing means the full day 00:00:00 to 1.00:00:00, and anything else is
        /// parsed by Calendar.GetWorkingTimes. Example: "MON 09:00:00 12:00:00; SAT NWork"
        /// overrides only Monday and Saturday. Empty or too-short entries throw.
        /// </summary>
        public static List<WeekDay> ParseWeekDays(string weekDaySpecificString)
        {
            var parts = weekDaySpecificString.Trim(new[] { ' ', Calendar.CalendarString.DelimiterChar }).Split(Calendar.CalendarString.DelimiterChar);

            List<WeekDay> weekDays = new List<WeekDay>();
           
            // Populate the exceptionWeekDays with undefined weekdays
            for (int index = 0; index < 7; index++)
                weekDays.Add(WeekDay.Undefined);

            foreach (string weekdayString in parts)
            {
                string trimmedWeekDaySpecificString = weekdayString.Trim();

                if (trimmedWeekDaySpecificString.Length < 3)
                    throw new Exception("Encoutered a day value string: '" + trimmedWeekDaySpecificString.ToString() + "' that is smaller than 3 days.");

                string dayString = trimmedWeekDaySpecificString.Substring(0, 3);
                string workTimeSpec = trimmedWeekDaySpecificString.Substring(3);
                
                WeekDay weekDay;
                if (workTimeSpec.Trim(new[] { ' ' }).ToLower() == "nwork")
                    weekDay = new WeekDay(false);
                else
                {
                    if (workTimeSpec == String.Empty)
                    {
                        // Assume full day work by default.
                        workTimeSpec = "00:00:00 1.00:00:00";
                    }

                    weekDay = new WeekDay(true, Calendar.GetWorkingTimes(workTimeSpec));
                }

                switch (dayString.ToLower())
                {
                    case Calendar.CalendarString.Sunday:
                        weekDays[0] = weekDay;
                        break;
                    case Calendar.CalendarString.Monday:
                        weekDays[1] = weekDay;
                        break;
                    case Calendar.CalendarString.Tuesday:
                        weekDays[2] = weekDay;
                        break;
                    case Calendar.CalendarString.Wednesday:
                        weekDays[3] = weekDay;
                        break;
                    case Calendar.CalendarString.Thursday:
                        weekDays[4] = weekDay;
                        break;
                    case Calendar.CalendarString.Friday:
                        weekDays[5] = weekDay;
                        break;
                    case Calendar.CalendarString.Saturday:
                        weekDays[6] = weekDay;
                        break;
                    default:
                        throw new Exception("Invalid day name encountered: '" + dayString + "'. Expected a day name of the form 'SUN', 'MON', etc.");
                }
            }
            return weekDays;
        }

        /// <summary>
        /// Entries for which ParseExceptionDay returns null are skipped, and a date already in the
        /// list keeps its first entry. Any parse exception propagates to the caller.
        /// </summary>
        public static ExceptionList ParseExceptionDays(string[] exceptionDays)
        {
            ExceptionList exceptionList = new ExceptionList();

            foreach (string date in exceptionDays)
            {
                ExceptionDay day = ExceptionDay.ParseExceptionDay(date);
                if (day != null)
                {
                    if (!exceptionList.ContainsKey(day.Date))
                        exceptionList.Add(day);
                }
            }
            return exceptionList;
        }

        /// <summary>
        /// Omits empty sections, and each date section ends with the ';' that
        /// ExceptionList.ToString adds. Day names are the invariant three-letter forms such as
        /// "Mon", which the parser accepts because it lower-cases them. Working days list their
        /// intervals joined by ',', and non-working days are written as "NWork".
        /// </summary>
        public override string ToString()
        {
            string ws = string.Empty;
            string nws = string.Empty;
            string wkdays = string.Empty;
            string calendarStr = string.Empty;

            // The cast expects each property to wrap an ExceptionList, which is what both
            // constructors supply.
            ws = (WorkingDayExceptions.GetLookUpList() as ExceptionList).ToString();
            nws = (NonWorkingdayExceptions.GetLookUpList() as ExceptionList).ToString();

            //Weekdays
            if (ExceptionWeekDays.Count(x => x.IsUndefined != true) > 0)
            {
                wkdays += " " + Calendar.CalendarString.WeekDaySpecificTag + " ";

                for (int i = 0; i < this.ExceptionWeekDays.Count; i++)
                {
                    var day = ExceptionWeekDays[i];
                    string dayName = DateTimeFormatInfo.InvariantInfo.GetDayName((DayOfWeek)i).Substring(0, 3);// Mon, Tue, Wed etc.

                    if (!day.IsUndefined)
                    {
                        if (day.IsWorkingDay)
                            wkdays += string.Format("{0} {1};", dayName, string.Join(",", day.WorkingTimes.Select(t => t.ToString()).ToArray()));
                        else
                            wkdays += string.Format("{0} NWork;", dayName);
                    }
                }
            }

            if (ws != string.Empty)
                calendarStr += Calendar.CalendarString.WorkDaySpecificTag + " " + ws;

            if (nws != string.Empty)
                calendarStr += " " + Calendar.CalendarString.NonWorkDaySpecificTag + " " + nws;

            if (wkdays != string.Empty)
                calendarStr += wkdays;

            return calendarStr.Trim();            
        }

    }
}
