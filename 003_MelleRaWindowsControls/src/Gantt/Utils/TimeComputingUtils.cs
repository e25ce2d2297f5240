using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Windows;


namespace MelleRa.Windows.Controls.Gantt.Utils
{
    /// <summary>
    /// Class containing utility methods performing various date and time calculations
    /// </summary>
    public class TimeComputingUtils
    {
        /// <summary>
        /// Converts the passed DateTime to one with Kind of DateTimeKind.Utc while preserving the wall-time component
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static DateTime ToUtcKind(DateTime dt)
        {
            // Only the Kind changes; the ticks stay the same, so no time-zone shift is applied.
            // For example, 9:00 Local becomes 9:00 Utc.
            return new DateTime(dt.Ticks, DateTimeKind.Utc);
        }

        /// <summary>
        /// Adds the given number of units of the specified TimeScaleType to the passed in time
        /// </summary>
        /// <param name="tsType"></param>
        /// <param name="time"></param>
        /// <param name="units"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        internal static DateTime AddTimeScaleUnit(TimeScaleType tsType, DateTime time, int units)
        {
            switch (tsType)
            {
                case TimeScaleType.Years:
                    return time.AddYears(units);
                case TimeScaleType.Months:
                    return time.AddMonths(units);
                case TimeScaleType.Weeks:
                    // A week is always seven whole days, so negative units move backwards by
                    // multiples of seven.
                    return time.AddDays(7 * units);
                case TimeScaleType.Days:
                    return time.AddDays(units);
                case TimeScaleType.Hours:
                    return time.AddHours(units);
                case TimeScaleType.Minutes:
                    return time.AddMinutes(units);
                default:
                    // Any TimeScaleType not listed here, including values added to the enum later,
                    // fails at run time rather than returning the input unchanged.
                    throw new Exception(string.Format("Specified tsType:{0} not supported in AddTimeScaleUnit.", tsType));
            }
        }

        /// <summary>
        /// Converts a given unit of the source time scale type into a unit of the base timescale type. Because the source time scale type might not know the exact correct values depending on the specific start and end dates as some unit types such as Months are not of fixed durations.
        /// For example if the source is Month then the value of base type is computed on the assumption 1 month has 4 weeks, or 30 days or 12 months or 1 year
        /// </summary>
        /// <param name="baseTimeScaleType"></param>
        /// <param name="sourceType"></param>
        /// <param name="sourceUnits"></param>
        /// <returns></returns>
        internal static double ConvertToApproxUnitsOfBaseType(TimeScaleType baseTimeScaleType, TimeScaleType sourceType,
                                                              double sourceUnits)
        {
            // Years and Months have no fixed length, so they are handled here with fixed factors
            // before the exact conversion below: a year is 365 days or 52 weeks, and a month is 30
            // days or 4 weeks.
            if (sourceType == TimeScaleType.Years)
            {
                switch (baseTimeScaleType)
                {
                    case TimeScaleType.Minutes:
                        return sourceUnits * 365 * 24 * 60;
                    case TimeScaleType.Hours:
                        return sourceUnits * 365 * 24;
                    case TimeScaleType.Days:
                        return sourceUnits * 365;
                    case TimeScaleType.Weeks:
                        return sourceUnits * 52;
                    case TimeScaleType.Months:
                        return sourceUnits * 12;
                    case TimeScaleType.Years:
                        return sourceUnits;
                }
            }
            else if (sourceType == TimeScaleType.Months)
            {
                switch (baseTimeScaleType)
                {
                    case TimeScaleType.Minutes:
                        return sourceUnits * 30 * 24 * 60;
                    case TimeScaleType.Hours:
                        return sourceUnits * 30 * 24;
                    case TimeScaleType.Days:
                        return sourceUnits * 30;
                    case TimeScaleType.Weeks:
                        return sourceUnits * 4;
                    case TimeScaleType.Months:
                        return sourceUnits;
                    case TimeScaleType.Years:
                        // This returns 1 no matter what sourceUnits holds, so 6 months gives 1
                        // year, not 0.5.
                        return 1;
                }
            }
            // Weeks, Days, Hours and Minutes have fixed lengths and continue to the exact
            // conversion.
            return ConvertToUnitsOfBaseType(baseTimeScaleType, sourceType, sourceUnits);
        }

        /// <summary>
        /// Converts a given unit of the source time scale type into a unit of the base timescale type
        /// </summary>
        /// <param name="baseTimeScaleType"></param>
        /// <param name="sourceType"></param>
        /// <param name="sourceUnits"></param>
        /// <returns></returns>
        internal static double ConvertToUnitsOfBaseType(TimeScaleType baseTimeScaleType, TimeScaleType sourceType, double sourceUnits)
        {
            if (sourceType == TimeScaleType.Weeks)
            {
                switch (baseTimeScaleType)
                {
                    case TimeScaleType.Minutes:
                        return sourceUnits * 60 * 24 * 7;
                    case TimeScaleType.Hours:
                        return sourceUnits * 24 * 7;
                    case TimeScaleType.Days:
                        return sourceUnits * 7;
                    case TimeScaleType.Weeks:
                        return sourceUnits;
                    // Converting into Months or Years always gives 1, whatever the count. For
                    // example, 14 days gives 1.
                    case TimeScaleType.Months:
                    case TimeScaleType.Years:
                        return 1;
                }
            }
            else if (sourceType == TimeScaleType.Days)
            {
                switch (baseTimeScaleType)
                {
                    case TimeScaleType.Minutes:
                        return sourceUnits * 60 * 24;
                    case TimeScaleType.Hours:
                        return sourceUnits * 24;
                    case TimeScaleType.Days:
                        return sourceUnits;
                    case TimeScaleType.Weeks:
                        // The result stays fractional. For example, 3 days gives 3 / 7, about 0.43
                        // weeks.
                        return sourceUnits / 7;
                    case TimeScaleType.Months:
                    case TimeScaleType.Years:
                        return 1;
                }
            }
            else if (sourceType == TimeScaleType.Hours)
            {
                switch (baseTimeScaleType)
                {
                    case TimeScaleType.Minutes:
                        return sourceUnits * 60;
                    case TimeScaleType.Hours:
                        return sourceUnits;
                    case TimeScaleType.Days:
                        return sourceUnits / 24;
                    case TimeScaleType.Weeks:
                        return sourceUnits / (24 * 7);
                    case TimeScaleType.Months:
                    case TimeScaleType.Years:
                        return 1;
                }
            }
            else if (sourceType == TimeScaleType.Minutes)
            {
                switch (baseTimeScaleType)
                {
                    case TimeScaleType.Minutes:
                        return sourceUnits;
                    case TimeScaleType.Hours:
                        return sourceUnits / 60;
                    case TimeScaleType.Days:
                        return sourceUnits / (60 * 24);
                    case TimeScaleType.Weeks:
                        return sourceUnits / (60 * 24 * 7);
                    case TimeScaleType.Months:
                    case TimeScaleType.Years:
                        return 1;
                }
            }
            // This is reached when the source is Months or Years called directly, or when the base
            // type is not matched.
            throw new NotSupportedException("Not yet supported 2");
        }

        /// <summary>
        /// Converts a value in the baseScaleType to the future date which can be represented by this value if starting from startTime
        /// </summary>
        /// <param name="baseScaleType"></param>
        /// <param name="startTime"></param>
        /// <param name="startTimeUnits"></param>
        /// <param name="endTimeUnits"></param>
        /// <param name="calendar"></param>
        /// <returns></returns>
        public static DateTime ConvertToEndTimeInBaseScaleType(TimeScaleType baseScaleType, DateTime startTime,
            double startTimeUnits, double endTimeUnits, WorkTimeSchedule calendar) 
        {
            TimeSpan ts;
            DateTime result;
            switch (baseScaleType) 
            {
                case TimeScaleType.Minutes:
                    if (calendar == null)
                        return startTime + TimeSpan.FromMinutes(endTimeUnits - startTimeUnits);
                    ts = TimeSpan.FromMinutes(endTimeUnits - startTimeUnits);
                    result = startTime + ts;
                    return calendar.ConvertToNextWorkingTime(result);
                case TimeScaleType.Hours:
                    if (calendar == null)
                        return startTime + TimeSpan.FromHours(endTimeUnits - startTimeUnits);
                    ts = TimeSpan.FromHours(endTimeUnits - startTimeUnits);
                    result = startTime + ts;
                    return calendar.ConvertToNextWorkingTime(result);
                case TimeScaleType.Days:
                    // In Days scale the integer part of a unit is the day index and the fractional
                    // part is the share of that day's working time. Comparing the floors tells
                    // whether both positions fall on the same day.
                    double startFloor = Math.Floor(startTimeUnits);
                    double endFloor = Math.Floor(endTimeUnits);
                    if (startFloor == endFloor) 
                    {
                        // On the same day, only the fraction of that day's working hours is added
                        // to startTime.
                        return startTime + TimeSpan.FromHours(
                            ConvertToFractionalDurationInHours(startTime, endTimeUnits - startTimeUnits, calendar));
                    }

                    if (endTimeUnits > startTimeUnits) 
                    {
                        DateTime dt = startTime.Date;
                        // Whole days are counted from the start of the start day. For example,
                        // start 2.7 and end 5.25 gives floor(5.25 - 2) = 3 days after
                        // startTime.Date.
                        var intDiff = (int)Math.Floor(endTimeUnits - startFloor);
                        dt += TimeSpan.FromDays(intDiff);
                        // The end time is the start of that day's working period plus the
                        // fractional part of the end unit applied to that day's working hours.
                        dt += GetLeadingNonWorkingHours(dt.Date, calendar) + TimeSpan.FromHours(ConvertToFractionalDurationInHours(dt.Date, endTimeUnits - endFloor, calendar));
                        return dt;
                    }
                    else 
                    {
                        DateTime dt = startTime.Date;
                        // When moving backwards, Ceiling makes the target day fall on or before
                        // the day that holds endTimeUnits.
                        var intDiff = (int)Math.Ceiling(startFloor - endTimeUnits);
                        dt -= TimeSpan.FromDays(intDiff);
                        // endTimeUnits - endFloor is always in [0, 1), so this measures forward
                        // from the start of the target day's working period.
                        dt += GetLeadingNonWorkingHours(dt.Date, calendar) + TimeSpan.FromHours(ConvertToFractionalDurationInHours(dt.Date , endTimeUnits - endFloor, calendar));
                        return dt;
                    }
                default:
                    // Weeks, Months and Years are not handled here and always throw.
                    throw new Exception("Not supported yet.");
            }
        }

        /// <summary>
        ///  Converts the given timeunits to a TimeSpan. The conversion is performed approximately and a Month is assumed to have 30 days, Year is assumed to have 365 days and a Week is assumed to have 7 days as conversion is performed when calendar is not known and calculation is not with respect to a given calendar
        /// </summary>
        /// <param name="scaleType"></param>
        /// <param name="timeUnits"></param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public static TimeSpan ConvertTimeUnitsToTimeSpan(TimeScaleType scaleType, double timeUnits)
        {
            switch (scaleType)
            {
                case TimeScaleType.Minutes:
                    return TimeSpan.FromMinutes(timeUnits);
                case TimeScaleType.Hours:
                    return TimeSpan.FromHours(timeUnits);
                case TimeScaleType.Days:
                    return TimeSpan.FromDays(timeUnits);
                case TimeScaleType.Months:
                    // These factors are the fixed approximations: 30 days per month, 7 per week
                    // and 365 per year. ConvertTimeSpanToTimeUnits uses the same factors in
                    // reverse.
                    return TimeSpan.FromDays(timeUnits * 30);
                case TimeScaleType.Weeks:
                    return TimeSpan.FromDays(timeUnits * 7);
                case TimeScaleType.Years:
                    return TimeSpan.FromDays(timeUnits * 365);
                default:
                    throw new Exception("Missing case for TimeScaleType: " + scaleType.ToString() + " in ConvertTimeUnitsToTimeSpan");
            }
        }

        /// <summary>
        /// Converts the given TimeSpan to timeunits of the base scale type. The conversion is performed approximately and a Month is assumed to have 30 days, Year is assumed to have 365 days and a Week is assumed to have 7 days as conversion is performed when calendar is not known and calculation is not with respect to a given calendar
        /// </summary>
        /// <param name="baseScaleType"></param>
        /// <param name="ts"></param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public static double ConvertTimeSpanToTimeUnits(TimeScaleType baseScaleType, TimeSpan ts)
        {
            switch (baseScaleType)
            {
                case TimeScaleType.Minutes:
                    return ts.TotalMinutes;
                case TimeScaleType.Hours:
                    return ts.TotalHours;
                case TimeScaleType.Days:
                    return ts.TotalDays;
                case TimeScaleType.Months:
                    return ts.TotalDays / 30;
                case TimeScaleType.Weeks:
                    return ts.TotalDays / 7;
                case TimeScaleType.Years:
                    return ts.TotalDays / 365;
                default:
                    throw new System.Exception("Missing case for TimeScaleType: " + baseScaleType.ToString() + " in ConvertTimeSpanToTimeUnits");
            }
        }

        /// <summary>
        /// Converts Units of a TimeScaleType back to the duration in hours it represents.
        /// </summary>
        /// <param name="baseScaleType"></param>
        /// <param name="startTime"></param>
        /// <param name="startTimeUnits"></param>
        /// <param name="endTimeUnits"></param>
        /// <param name="calendar"></param>
        /// <returns></returns>
        public static double ConvertUnitsInBaseScaleTypeToDurationInHours(TimeScaleType baseScaleType, DateTime startTime,
            double startTimeUnits, double endTimeUnits, WorkTimeSchedule calendar)
        {
            double hours = 0;
            switch (baseScaleType)
            {
                case TimeScaleType.Minutes:
                    if (calendar == null)
                        return (endTimeUnits - startTimeUnits) / 60;
                    {
                        DateTime endTime = startTime + TimeSpan.FromMinutes(endTimeUnits - startTimeUnits);
                        // With a calendar, only the effort that falls inside working time between
                        // the two points is counted.
                        TimeSpan ts = calendar.GetEffort(startTime, endTime);
                        return ts.TotalHours;
                    }
                case TimeScaleType.Hours:
                    if (calendar == null)
                        return endTimeUnits - startTimeUnits;
                    {
                        DateTime endTime = startTime + TimeSpan.FromHours(endTimeUnits - startTimeUnits);
                        TimeSpan ts = calendar.GetEffort(startTime, endTime);
                        return ts.TotalHours;
                    }
                case TimeScaleType.Days:
                    double startFloor = Math.Floor(startTimeUnits);
                    double endFloor = Math.Floor(endTimeUnits);
                    if (startFloor == endFloor) 
                    {
                        return ConvertToFractionalDurationInHours(startTime, endTimeUnits - startTimeUnits, calendar);
                    }
                    if (endTimeUnits > startTimeUnits) 
                    {
                        DateTime dt = startTime.Date;
                        // The first partial day covers the rest of the start unit. For example,
                        // start 2.25 counts 0.75 of day 2's working hours.
                        hours = ConvertToFractionalDurationInHours(dt.Date, 1 - (startTimeUnits - startFloor), calendar);
                        // This is the number of full days strictly between the start day and the
                        // end day. For example, start 2.25 and end 5.5 gives 2 full days (3 and
                        // 4).
                        int iter = (int)Math.Floor(endTimeUnits - startFloor) - 1;
                        for (int i = 1; i <= iter; i++) 
                        {
                            dt += TimeSpan.FromDays(1);
                            hours += ConvertToFractionalDurationInHours(dt.Date, 1, calendar);
                        }
                        dt += TimeSpan.FromDays(1);
                        // The last day contributes only its fractional part. For example, 0.5 of
                        // day 5's working hours.
                        hours += ConvertToFractionalDurationInHours(dt.Date, endTimeUnits - endFloor, calendar);
                    }
                    else 
                    {
                        DateTime dt = startTime.Date;
                        hours = ConvertToFractionalDurationInHours(dt.Date, startTimeUnits - startFloor, calendar);
                        // This mirrors the forward case for days strictly between the two points
                        // when endTimeUnits < startTimeUnits.
                        int iter = Math.Abs((int)Math.Floor(endTimeUnits - startFloor) + 1);
                        for (int i = 1; i <= iter; i++) 
                        {
                            dt -= TimeSpan.FromDays(1);
                            hours += ConvertToFractionalDurationInHours(dt.Date, 1, calendar);
                        }
                        dt -= TimeSpan.FromDays(1);
                        hours += ConvertToFractionalDurationInHours(dt.Date, 1 - (endTimeUnits - endFloor), calendar);
                        // A backward range returns negative hours, keeping the sign of
                        // endTimeUnits - startTimeUnits.
                        hours = -hours;
                    }
                    break;
                default:
                    throw new Exception("Not supported yet."); 
            }
            return hours;
        }
        /// <summary>
        /// Maps a date region to timerelated units of a specific timeScaleBaseType
        /// </summary>
        /// <param name="baseScaleType"></param>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="schedule"></param>
        /// <returns></returns>
        public static double ConvertToUnitsOfBaseScaleType(TimeScaleType baseScaleType, DateTime left,
                                                           DateTime right, WorkTimeSchedule schedule) 
        {
            // The arguments are ordered so the calculation always runs forward, and the sign is
            // restored at the end.
            bool bSwap = left > right;
            if (bSwap) 
            {
                DateTime temp = right;
                right = left;
                left = temp;
            }
            double res = 0;

            switch (baseScaleType)
            {
                case TimeScaleType.Minutes: 
                    res = (right - left).TotalMinutes;
                    break; 
                case TimeScaleType.Hours: 
                    res = (right - left).TotalHours;
                    break;
                case TimeScaleType.Days:
                    // left and right are on the same day?
                    if (right.Date == left.Date) 
                    {
                        res = ConvertToFractionalWorkingDay(right.Date, left - left.Date,
                            right - right.Date, schedule);
                    }
                    else 
                    {
                        // The part of the left day from left to midnight is measured as a fraction
                        // of that day's working time.
                        double resd =  ConvertToFractionalWorkingDay(left.Date, left - left.Date, TimeSpan.FromHours(24), schedule);
                            
                        // Each day between the two is counted as one full unit, whatever its
                        // calendar. For example, left on day 1 and right on day 4 adds 2.
                        resd += (right - left.Date ).Days - 1;
                        resd += ConvertToFractionalWorkingDay(right.Date, TimeSpan.Zero ,right - right.Date, schedule);
                        res = resd;
                    }
                    break;
                case TimeScaleType.Months:
                    // Months is not supported and throws, while Weeks and Years are derived from
                    // Days.
                    throw new ArgumentException("Not supported yet");
                case TimeScaleType.Weeks:  
                    res = ConvertToUnitsOfBaseScaleType(TimeScaleType.Days, left, right, schedule) / 7;
                    break;
                case TimeScaleType.Years: 
                    res = ConvertToUnitsOfBaseScaleType(TimeScaleType.Days, left, right, schedule) / 365;
                    break;
            }
            if (bSwap) res = -res;
            return res;
        }

        /// <summary>
        /// Determines if a DateTime is a working time with respect to the precision of the TimescaleType passed in. If the timeTime is inside a gap in calendar will always return false
        /// </summary>
        /// <param name="time"></param>
        /// <param name="tsType"></param>
        /// <param name="schedule"></param>
        /// <returns></returns>
        public static bool IsWorkingTime(DateTime time, TimeScaleType tsType, WorkTimeSchedule schedule) 
        {
            if (schedule != null) 
            {
                // This check repeats the outer null check, so the calendar is always used here.
                DateTime nextWorkingTime = schedule == null ? time : 
                    schedule.ConvertToNextWorkingTime(time);
                switch (tsType) 
                {
                    case TimeScaleType.Minutes:
                        // The time counts as working when the next working time is still within
                        // the same unit at the given precision. So a minute that is off work but
                        // falls in a working hour still counts as working at Hours precision.
                        return nextWorkingTime.Date == time.Date && 
                            nextWorkingTime.Hour == time.Hour && nextWorkingTime.Minute == time.Minute;
                    case TimeScaleType.Hours:
                        return nextWorkingTime.Date == time.Date && nextWorkingTime.Hour == time.Hour;
                    case TimeScaleType.Days:
                        return nextWorkingTime.Date == time.Date;
                    case TimeScaleType.Weeks:      
                        return FirstDayOfWeek(nextWorkingTime) == FirstDayOfWeek(time);
                    case TimeScaleType.Months: 
                        return nextWorkingTime.Year == time.Year && nextWorkingTime.Month == time.Month;
                    case TimeScaleType.Years:
                        return nextWorkingTime.Year == time.Year;
                }
            }
            // With no schedule, every time counts as working.
            return true;
        }

        /// <summary>
        /// Retrieves the positions of the gaps in calendar in a date range between viewStart and viewEnd. It also returns if the viewStart is a working time or not as well as the positions of viewStart and viewEnd themselves as the first element and last element of the result list if they arent gaps in calendar. This is quite an invaluable method in the calculations for painting inner layers of dependeny lines such as DependencyLines, ScheduleBarLines etc.
        /// </summary>
        /// <param name="viewStart"></param>
        /// <param name="viewEnd"></param>
        /// <param name="schedule"></param>
        /// <param name="TimeBreaks"></param>
        /// <returns></returns>
        public static bool GetTimeBreaks(DateTime viewStart, DateTime viewEnd, WorkTimeSchedule schedule,
            ref List<DateTime> TimeBreaks) 
        {
            TimeSpan ts = viewEnd - viewStart;
            // An empty or reversed view returns false and adds nothing to the list.
            if (ts <= TimeSpan.Zero)
                return false;
            if (schedule != null) 
            {
                // b records whether viewStart is itself working time. It is the return value, so
                // callers know whether the first segment is working or a gap.
                bool b = schedule.ConvertToNextWorkingTime(viewStart) == viewStart;
                // Items are appended to the list and it is never cleared, so callers must pass a
                // fresh or emptied list. viewStart is always the first element.
                TimeBreaks.Add(viewStart);
                ReadOnlyCollection<TimePeriod> res = schedule.ConvertToNextWorkingTimeIntervals(viewStart, ts);
                if (res.Count == 0) return false;
                // When viewStart is in a gap, the start of the first working interval marks the
                // end of that gap.
                if (!b && res[0].Start < viewEnd) 
                    TimeBreaks.Add(res[0].Start);
                int i;
                for (i = 1; i < res.Count; i++) 
                {
                    // Touching intervals are merged. Only a real gap adds its two edges, the end
                    // of the previous interval and the start of the next, each clipped to the
                    // view.
                    if (res[i].Start != res[i-1].End) 
                    {
                        if (res[i-1].End >= viewEnd) // we are outside the viewing area
                            break;              // we are done
                        TimeBreaks.Add( res[i-1].End );
                        if (res[i].Start >= viewEnd)
                            break;
                        TimeBreaks.Add(res[i].Start);

                    }
                }

                // This adds the end of the final interval only when the loop ran to completion and
                // that end is still inside the view.
                if (i == res.Count && res[i-1].End < viewEnd) // in case the last one was also in region
                    TimeBreaks.Add(res[i-1].End);

                // viewEnd is always the last element.
                TimeBreaks.Add(viewEnd);
                return b;
            }
            else 
            {
                TimeBreaks.Add(viewStart);
                TimeBreaks.Add(viewEnd);
                return true;
            }
        }

        /// <summary>
        /// Given a startTime as input Returns the days remaining in the Month of the passed in date in DC format
        /// </summary>
        /// <param name="startDate"></param>
        /// <returns></returns>
        public static double GetRemainingDaysInMonth(DateTime startDate)
        {
            // The first of the month, plus one month, minus one day, gives the last day of the
            // month.
            DateTime lastDay = new DateTime(startDate.Year, startDate.Month, 1, 0, 0, 0, DateTimeKind.Utc);
            lastDay = lastDay.AddMonths(1);
            lastDay = lastDay.AddDays(-1);
            TimeSpan ts = lastDay - startDate;
            // The +1 counts the last day itself. This is exact only when startDate is at midnight;
            // the time of day reduces the result. For example, 28 Feb 2021 at 00:00 gives 1.
            return ts.TotalDays + 1;
        }

        /// <summary>
        /// Given the start Date returns a DateTime object which is the first Day of the Next Month
        /// </summary>
        /// <param name="startDate"></param>
        /// <returns></returns>
        internal static DateTime GetStartOfNextMonth(DateTime startDate)
        {
            return new DateTime(startDate.Year, startDate.Month, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(1);
        }

        /// <summary>
        /// Gets the number of days in the month of the passed-in date
        /// </summary>
        /// <param name="startDate"></param>
        /// <returns></returns>
        public static int GetDaysInMonth(DateTime startDate)
        {
            DateTime lastDay = new DateTime(startDate.Year, startDate.Month, 1, 0, 0, 0, DateTimeKind.Utc);
            lastDay = lastDay.AddMonths(1);
            lastDay = lastDay.AddDays(-1);
            return lastDay.Day;
        }

        /// <summary>
        /// Given a startTime as input Returns the days remaining in the Year of the passed in date in DC format
        /// </summary>
        /// <param name="startDate"></param>
        /// <returns></returns>
        internal static double GetRemainingDaysInYear(DateTime startDate)
        {
            DateTime lastDay = new DateTime(startDate.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            lastDay = lastDay.AddYears(1);
            lastDay = lastDay.AddDays(-1);
            TimeSpan ts = lastDay - startDate;
            return ts.TotalDays + 1;
        }

        /// <summary>
        /// Given the start Date returns a DateTime object which is the first Day of the Next Year
        /// </summary>
        /// <param name="startDate"></param>
        /// <returns></returns>
        internal static DateTime GetStartOfNextYear(DateTime startDate)
        {
            return new DateTime(startDate.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddYears(1);
        }

        /// <summary>
        /// Given the startTime returns the number of days remaining in the current week in DC format
        /// </summary>
        /// <param name="startTime"></param>
        /// <returns></returns>
        internal static double GetRemainingDaysInWeek(DateTime startTime)
        {
            // Assuming start of week = global culture first day of week 
            // since there is no local to current schedule if schedule calendar is applied
            CultureInfo ci = Thread.CurrentThread.CurrentUICulture;
            // The offset from the culture's first day of the week, wrapped into 0 to 6. For
            // example, Sunday with Monday as the first day gives -1 + 7 = 6.
            int dayOfWeek = (int)startTime.DayOfWeek;
            dayOfWeek = dayOfWeek - (int)ci.DateTimeFormat.FirstDayOfWeek;
            if (dayOfWeek < 0) dayOfWeek = 7 + dayOfWeek;

            // The time already passed today is subtracted. Seconds are ignored. For example,
            // Wednesday at 12:00 with Monday first gives 7 - 2 - 0.5 = 4.5.
            return ((7 - dayOfWeek) - (startTime.Hour / 24.0) - (startTime.Minute / (24.0 * 60)));

        }

        /// <summary>
        /// Given a startDate as input computes the first datetime of the next week 
        /// </summary>
        /// <param name="startDate"></param>
        /// <returns></returns>
        internal static DateTime GetStartOfNextWeek(DateTime startDate)
        {
            DateTime nextDay = startDate + TimeSpan.FromDays(TimeComputingUtils.GetRemainingDaysInWeek(startDate));
            // Rounding up to the day removes the fraction left over because seconds were ignored.
            return CeilToNextDay(nextDay);
        }

        /// <summary>
        /// Given the startTime returns the number of hours remaining in given day in DC format
        /// </summary>
        /// <param name="startTime"></param>
        /// <returns></returns>
        internal static int GetRemainingHoursInDay(DateTime startTime)
        {
            return (24 - startTime.Hour);
        }

        /// <summary>
        /// Adds lag to a start time of an activity to increment/decrement it with respect to the working times of the schedule
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="lag"></param>
        /// <param name="schedule"></param>
        /// <returns></returns>
        public static DateTime AddLagToStartTime(DateTime startTime, TimeSpan lag, WorkTimeSchedule schedule)
        {
            if (schedule == null)
                return startTime + lag;
            if (lag >= TimeSpan.Zero)
                return schedule.GetEnd(startTime, lag);

            // A negative lag is passed as a positive span to GetStart, so it moves backwards
            // through working time.
            return schedule.GetStart(startTime, -lag);
        }

        private static double ConvertToFractionalDurationInHours(DateTime day, double fractionalDay, WorkTimeSchedule calendar)
        {
            // Without a calendar a day is 24 hours. With a calendar, a day with no schedule from
            // the provider counts as 0 working hours.
            if (calendar == null)
                return 24 * fractionalDay;

            TimePeriodCollection tpc = calendar.WorkTimeScheduleProvider(day);
            if (tpc != null)
                return tpc.Duration.TotalHours  * fractionalDay;
            return 0;
        }

        private static TimeSpan GetLeadingNonWorkingHours(DateTime day, WorkTimeSchedule calendar)
        {
            if (calendar == null)
                return TimeSpan.Zero;
            TimePeriodCollection tpc = calendar.WorkTimeScheduleProvider(day.Date);
            if (tpc != null)
                return tpc.Start - day.Date;
            return TimeSpan.Zero;

        }

        private static double ConvertToFractionalWorkingDay(DateTime day, TimeSpan dayStart, TimeSpan dayEnd, WorkTimeSchedule calendar)
        {
            if (dayStart == dayEnd)
                return 0;
            if (calendar == null)
            {
                return (dayEnd - dayStart).TotalHours / (24);
            }

            TimePeriod tpTargetedTimes = new TimePeriod(day + dayStart, day + dayEnd);
            TimeSpan totalTimeFromCalendar = TimeSpan.Zero;
            TimePeriodCollection tpc = calendar.WorkTimeScheduleProvider(day);
            
            if (tpc != null)
            {
                foreach (TimePeriod tpCalendar in tpc)
                {
                    TimePeriod? tpIntersect = tpCalendar.Intersect(tpTargetedTimes);
                    if (tpIntersect != null)
                        totalTimeFromCalendar += tpIntersect.Value.Duration;
                }
                // The result is the share of the day's scheduled working time that falls inside
                // [dayStart, dayEnd]. For example, 2 of 8 working hours gives 0.25.
                return totalTimeFromCalendar.TotalHours / tpc.Duration.TotalHours;
            }
            else
                return (dayEnd.Ticks - dayStart.Ticks) / (double)TimeSpan.FromDays(1).Ticks;
        }

        /// <summary>
        /// A static method to return the first day of the week which is contained in a date
        /// </summary>
        public static DateTime FirstDayOfWeek(DateTime date)
        {
            // This always uses Sunday as the week start, whatever the culture, unlike
            // GetRemainingDaysInWeek.
            return date.Date - TimeSpan.FromDays((int)date.DayOfWeek);
        }

        public static DateTime CeilToNextDay(DateTime dt) 
        {
            if (dt.Date < dt)
                return dt.Date + TimeSpan.FromDays(1);
            return dt;
        }

        public static DateTime CeilToNextHour(DateTime dt)
        {
            // The result is forced to DateTimeKind.Utc whatever Kind the input has. A time exactly
            // on the hour is returned unchanged.
            var res = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0, DateTimeKind.Utc);
            if (res < dt) res += TimeSpan.FromHours(1);
            return res;
        }

        public static DateTime CeilToNextMinute(DateTime dt)
        {
            DateTime res = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0, DateTimeKind.Utc);
            if (res < dt) res += TimeSpan.FromMinutes(1);
            return res;
        }
    } 
}
