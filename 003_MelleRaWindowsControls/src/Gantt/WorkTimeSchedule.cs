using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// This class is used to create work schedule for a TimeLine.
    /// </summary>
    public class WorkTimeSchedule
    {
        private string name;
        private WorkTimeScheduleProvider scheduleProvider;
        #region private members to cache calendars

        private static WorkTimeSchedule _standardSchedule;
        private static WorkTimeSchedule _continuousSchedule;

        /// <summary>
        /// caching enabled
        /// </summary>
        private bool _cachingEnabled = true;
        private Guid _guid = Guid.NewGuid();
        
        /// <summary>
        /// A list of caceced working times
        /// </summary>
        private static Dictionary<DateTime, TimePeriodCollection> _cachedStdWorkingTimes = new Dictionary<DateTime, TimePeriodCollection>();

        /// <summary>
        /// A list of caceced working times for the 24x5 work week schedule.
        /// </summary>
        private static Dictionary<DateTime, TimePeriodCollection> _cachedContWorkingTimes = new Dictionary<DateTime, TimePeriodCollection>();

        /// <summary>
        /// The struct used as a key in the cache collection
        /// </summary>
        private struct TaskResolutionInfo : IComparable<TaskResolutionInfo>
        {
            private DateTime _start;
            private TimeSpan _duration;
            private WorkTimeSchedule[] _calendars;
            private TimeSpan _searchDuration;
            private bool isForward;

            /// <summary>
            /// Initializes a TaskResolutionInfo instance
            /// </summary>
            /// <param name="start">The start of the period</param>
            /// <param name="duration">The duration of the period</param>
            /// <param name="calendars">The schedules to be used to calculate the task duration</param>
            /// <param name="searchDuration">The duration to be used to calculate working time intervals</param>
            /// <param name="isForward">Boolean to determine ehther the resolution goes forward</param>
            public TaskResolutionInfo(DateTime start, TimeSpan duration, WorkTimeSchedule[] calendars, TimeSpan searchDuration, bool isForward)
            {
                _start = start; _duration = duration; _calendars = calendars; _searchDuration = searchDuration; this.isForward = isForward;
            }
            /// <summary>
            /// Compares the current TaskResolutionInfo with another
            /// </summary>
            /// <param name="other">The second TaskResolutionInfo instance</param>
            /// <returns>System.Int32 value</returns>
            public int CompareTo(TaskResolutionInfo other)
            {
                int compareValue = 0;
                if (compareValue == 0)
                    compareValue = _start.CompareTo(other._start);
                if (compareValue == 0)
                    compareValue = _duration.CompareTo(other._duration);
                if (compareValue == 0 && _calendars != null && other._calendars != null)
                {
                    compareValue = _calendars.Length.CompareTo(other._calendars.Length);
                    if (compareValue == 0)
                    {
                        for (int i = 0; i < _calendars.Length; i++)
                        {
                            WorkTimeSchedule cal = _calendars[i];
                            WorkTimeSchedule otherCal = other._calendars[i];
                            if (cal != otherCal)
                            {
                                compareValue = cal != null && otherCal != null ? cal._guid.CompareTo(otherCal._guid) : cal == null ? -1 : 1;
                                if (compareValue != 0)
                                    break;
                            }
                        }
                    }
                }
                if (compareValue == 0)
                    compareValue = _searchDuration.CompareTo(other._searchDuration);
                if (compareValue == 0)
                    compareValue = ((bool)isForward).CompareTo(other.isForward);
                return compareValue;
            }
        }

        /// <summary>
        /// A dictionary of cached task resolution information
        /// </summary>
        private Dictionary<TaskResolutionInfo, ReadOnlyCollection<TimePeriod>> _cachedResolvedIntervals = new Dictionary<TaskResolutionInfo, ReadOnlyCollection<TimePeriod>>();
        #endregion

        /// <summary>
        /// Initializes a WorkTimeSchedule instance
        /// </summary>
        public WorkTimeSchedule(string name, WorkTimeScheduleProvider scheduleProvider)
        {
            if(scheduleProvider == null)
            {
                throw new ArgumentNullException("dayCalendarProvider", "The specified CalendarProvider delegate cannot be null.");
            }
            this.name = name;
            this.scheduleProvider = scheduleProvider;
        }

        #region Internal methods

        /// <summary>
        /// Get resolved intervals.
        /// </summary>
        private ReadOnlyCollection<TimePeriod> GetResolvedIntervals(DateTime start, TimeSpan requiredWorkEffort,
            WorkTimeSchedule[] schedules, TimeSpan maxSearchEffort,
            bool forward)
        {
            if (requiredWorkEffort < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("requiredWorkEffort", "Required work effort must be a positive TimeSpan.");
            }
            if (maxSearchEffort < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("maxSearchEffort", "Maximum search effort must be a positive TimeSpan.");
            }

            #region cache

            // The search window runs from start towards the search direction; backwards it has a
            // negative duration, so its Start stays at the given start. Each working interval is
            // clipped to this window.
            TimePeriod timePeriod = new TimePeriod(start, forward ? maxSearchEffort : -maxSearchEffort);
            // A null key means caching is off, so neither the lookup nor the store below happens.
            // The key holds the schedule array by element identity (each schedule's Guid), so two
            // arrays with the same schedules give equal keys.
            TaskResolutionInfo? key = IsCachingEnabled ? new TaskResolutionInfo (start, requiredWorkEffort, schedules, maxSearchEffort, forward) : (TaskResolutionInfo?)null;
            if(key.HasValue)
            {
                if(_cachedResolvedIntervals.ContainsKey(key.Value))
                {
                    return _cachedResolvedIntervals[key.Value];
                }
            }
            List<TimePeriod> resolvedIntervals = new List<TimePeriod>();

            #endregion

            #region resolve work effort

            TimeSpan resolvedEffort = requiredWorkEffort;

            #region loop from day to day until the effort is reached or the search span is exceeded

            if((forward && start < DateTime.MaxValue) || (!forward && start > DateTime.MinValue))
            {
                DateTime date = start.Date;
                bool searchFinished = false;
                // The loop walks whole days from start's date and stops when the effort is met, a
                // day boundary near DateTime.MaxValue or MinValue is reached, or the distance from
                // start passes maxSearchEffort. With the default 3650 days, a search that finds no
                // working time stops after roughly ten years of days.
                while(!searchFinished && resolvedEffort >= TimeSpan.Zero && (forward ? date < DateTime.MaxValue.AddDays(-1) : date > DateTime.MinValue) &&
                    (forward ? date - start <= maxSearchEffort : start - date.AddDays(1) <=maxSearchEffort))
                {
                    TimePeriodCollection daylyWorkingTimes = WorkTimeScheduleProvider(date);
                    if (daylyWorkingTimes != null )
                    {
                        if (date > DateTime.MaxValue.AddDays(-1)) break;
                        // Each provider's day must stay inside [date, date + 1 day]; intervals
                        // that spill into another day would be counted twice or out of order.
                        if (daylyWorkingTimes.Start < date || daylyWorkingTimes.Finish > date.AddDays(1))
                        {
                            throw new InvalidOperationException("CalendarProvider must provide time intervals that start and finish on the specified date.");
                        }
                        foreach (TimePeriod workingTime in forward ? daylyWorkingTimes.Ascending : daylyWorkingTimes.Descending)
                        {
                            // Intervals wholly on the wrong side of start are skipped. Forwards
                            // that means intervals ending at or before start; backwards, intervals
                            // starting at or after start.
                            if ((forward && workingTime.End > timePeriod.Start) ||
                                (!forward && workingTime.Start < timePeriod.Start))
                            {
                                TimePeriod? containedPeriod = workingTime.Intersect(timePeriod);
                                // An interval that no longer meets the search window lies past its
                                // far end, and later intervals lie further still, so the whole
                                // search ends.
                                if (!containedPeriod.HasValue)
                                {
                                    searchFinished = true;
                                    break;
                                }

                                List<TimePeriod> containedPeriods = new List<TimePeriod>() { containedPeriod.Value };
                                // Each extra schedule narrows the periods to its own working time
                                // by resolving them with no effort limit over the period's length.
                                // The periods found for one schedule are then narrowed by the
                                // next, so the result is the working time common to all of them.
                                if (schedules != null)
                                {
                                    foreach (WorkTimeSchedule schedule in schedules)
                                    {
                                        if (schedule != null)
                                        {
                                            List<TimePeriod> intersectedPeriods = new List<TimePeriod>();
                                            foreach (TimePeriod period in containedPeriods)
                                            {
                                                foreach (TimePeriod availablePeriod in schedule.GetResolvedIntervals(period.Start, TimeSpan.MaxValue, null, period.Duration >= TimeSpan.Zero ? period.Duration : -period.Duration, forward))
                                                {
                                                    intersectedPeriods.Add(availablePeriod);
                                                }
                                            }
                                            containedPeriods = intersectedPeriods;
                                        }
                                    }
                                }
                                foreach (TimePeriod timeInt in containedPeriods)
                                {
                                    TimePeriod t1 = timeInt;
                                    // A zero-length period counts only when the required effort is
                                    // zero (or less). That lets a zero-effort query return the
                                    // first working instant, for example a zero-length period at
                                    // 08:00 on the next weekday.
                                    if (t1.Duration != TimeSpan.Zero || requiredWorkEffort <= TimeSpan.Zero)
                                    {
                                        // The last period is trimmed to the effort still needed.
                                        // With 8x5, 10 h from Monday 08:00 gives Monday
                                        // 08:00–16:00 and then Tuesday 08:00–10:00.
                                        if ((forward && t1.Duration > resolvedEffort) || (!forward && t1.Duration < -resolvedEffort))
                                        {
                                            t1.Duration =t1.Duration >= TimeSpan.Zero? resolvedEffort : -resolvedEffort;
                                        }
                                        if (t1.Duration != TimeSpan.Zero || requiredWorkEffort == TimeSpan.Zero)
                                        {
                                            resolvedIntervals.Add(t1);
                                        }
                                        // Backward periods carry negative durations, so the sign
                                        // is flipped to subtract a positive amount in both
                                        // directions.
                                        resolvedEffort -= forward ? t1.Duration : -t1.Duration;

                                        if (requiredWorkEffort == TimeSpan.Zero || resolvedEffort == TimeSpan.Zero)
                                        {
                                            searchFinished = true;
                                            break;
                                        }
                                    }
                                }
                                if (searchFinished)
                                    break;
                            }
                        }
                    }
                    date = date.AddDays(forward ? 1 : -1);
                }
            }
            #endregion

            #endregion

            #region return resolved intervals

            ReadOnlyCollection<TimePeriod> returnValue = new ReadOnlyCollection<TimePeriod>(resolvedIntervals);
            if (key.HasValue)
            {
                // Stored under the key from the start of the call, so a repeat call with the same
                // arguments returns this same collection. The cache is never invalidated when a
                // provider's results change; ClearCache or disabling caching resets it.
                _cachedResolvedIntervals.Add(key.Value, returnValue);
            }
            return returnValue;

            #endregion
        }
        #endregion

        /// <summary>
        /// Clears the cache
        /// </summary>
        public void ClearCache()
        {
            _cachedResolvedIntervals.Clear();
        }

        #region Public members

        # region Work schedule provider delegates

        /// <summary>
        /// A public method to generate working time for the 24x5 work schedule.
        /// </summary>
        /// <param name="date">The date</param>
        /// <returns></returns>
        public static TimePeriodCollection TwentyFourByFiveScheduleProvider(DateTime date)
        {
            date = date.Date;
            // Results are cached per day in a static dictionary shared across all callers.
            // Saturday and Sunday are cached as null, which the resolver treats as a day with no
            // working time.
            if (!_cachedContWorkingTimes.ContainsKey(date))
            {
                //working time

                if (date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday)
                {
                    TimePeriodCollection dayWorkingTimes = new TimePeriodCollection();
                    dayWorkingTimes.Add(new TimePeriod(date.Date, TimeSpan.FromDays(1)));
                    _cachedContWorkingTimes.Add(date, dayWorkingTimes);
                }
                else
                {
                    _cachedContWorkingTimes.Add(date, null);
                }
            }
            return _cachedContWorkingTimes[date];
        }

        private static int callcount = 0;
        /// <summary>
        /// A public method to generate working time for the 8x5 work schedule.
        /// </summary>
        /// <param name="date">The date</param>
        /// <returns></returns>
        public static TimePeriodCollection EightHoursByFiveDaysScheduleProvider(DateTime date)
        {
            date = date.Date;
            // Weekdays get one period from 08:00 to 16:00; weekends are cached as null. The
            // dictionary is static and is shared by every schedule using this provider.
            if(!_cachedStdWorkingTimes.ContainsKey(date))
            {
                callcount++;
                Debug.WriteLine(string.Format("Call to EightHoursByFiveDaysScheduleProvider: {0} for {1}", callcount.ToString(), date.ToShortDateString() ));
                //working time
                
                if(date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday)
                {
                    TimePeriodCollection dayWorkingTimes = new TimePeriodCollection();
                    dayWorkingTimes.Add(new TimePeriod(date.AddHours(8), TimeSpan.FromHours(8)));
                    _cachedStdWorkingTimes.Add(date, dayWorkingTimes);
                }
                else
                {
                    _cachedStdWorkingTimes.Add(date, null);
                }
            }
            return _cachedStdWorkingTimes[date];
        }

        #endregion


        #region public method

        /// <summary>
        /// Gets the amount of working time between the two specified dates.
        /// </summary>
        /// <param name="start">The start</param>
        /// <param name="finish">The finish</param>
        /// <returns>A System.TimeSpan value</returns>
        public TimeSpan GetEffort(DateTime start, DateTime finish)
        {
            return GetEffort(start, finish, null);
        }

        /// <summary>
        /// Gets the amount of working time between the two specified dates with the alternate schedules.
        /// </summary>
        /// <param name="start">The start</param>
        /// <param name="finish">The finish</param>
        /// <param name="schedules">The alternate schedules to be used</param>
        /// <returns>A System.TimeSpan value</returns>
        public TimeSpan GetEffort(DateTime start, DateTime finish, WorkTimeSchedule[] schedules)
        {
            // Using TimeSpan.MaxValue as the effort means the effort is never reached. finish -
            // start then serves as the search window, so the result is the total working time in
            // [start, finish). A finish before start makes the window negative and throws
            // ArgumentOutOfRangeException.
            TimePeriodCollection periods = new TimePeriodCollection(ConvertToNextWorkingTimeIntervals(start, TimeSpan.MaxValue, schedules, finish - start));
            return periods.Duration;
        }

        /// <summary>
        /// Gets the next finish time after the specified start date given a work effort
        /// </summary>
        /// <param name="start">The start date</param>
        /// <param name="effort">The work time</param>
        /// <returns></returns>
        public DateTime GetEnd(DateTime start, TimeSpan effort)
        {
            return GetEnd(start, effort, null);
        }

        /// <summary>
        /// Gets the next finish time after the specified start date given a work effort using the alternate schedule.
        /// </summary>
        /// <param name="start">The start date</param>
        /// <param name="effort">The work time</param>
        /// <param name="schedules">Alternate schedule</param>
        /// <returns></returns>
        public DateTime GetEnd(DateTime start, TimeSpan effort, WorkTimeSchedule[] schedules)
        {
            TimePeriodCollection periods = new TimePeriodCollection(ConvertToNextWorkingTimeIntervals(start, effort, schedules));
            // This is the Finish of the resolved periods. If no working time is found within
            // SearchBreakTimeSpan, the collection is empty, and Finish then depends on
            // TimePeriodCollection.
            return periods.Finish;
        }

        /// <summary>
        /// Gets the full work time of the next working time
        /// </summary>
        /// <param name="dateTime">The current date</param>
        /// <returns>A System.DateTime value</returns>
        public DateTime ConvertToNextWorkingTime(DateTime dateTime)
        {
            return ConvertToNextWorkingTime(dateTime, null);
        }

        /// <summary>
        /// Gets the full work time of the next working time using the alternate schedule
        /// </summary>
        /// <param name="dateTime">The current date</param>
        /// <param name="schedules">Alternate schedule to be used</param>
        /// <returns>A System.DateTime value</returns>
        public DateTime ConvertToNextWorkingTime(DateTime dateTime, WorkTimeSchedule[] schedules)
        {
            // With zero effort, the first period returned marks the first working instant at or
            // after dateTime. DateTime.MaxValue signals that none was found within the search
            // span.
            ReadOnlyCollection<TimePeriod> periods = ConvertToNextWorkingTimeIntervals(dateTime, TimeSpan.Zero, schedules);
            if (periods.Count > 0)
            {
                return periods[0].Start;
            }
            return DateTime.MaxValue;
        }

        /// <summary>
        /// Determines the working time intervals from the specified start date.
        /// </summary>
        /// <param name="start">The start date</param>
        /// <param name="requiredWorkDuration">The work time which specifies the amount of work to be done between the start date and the end date to be returned.</param>
        /// <returns>A ReadOnlyCollection of System.TimePeriod values.</returns>
        public ReadOnlyCollection<TimePeriod> ConvertToNextWorkingTimeIntervals(DateTime start, TimeSpan requiredWorkDuration)
        {
            return ConvertToNextWorkingTimeIntervals(start, requiredWorkDuration, null);
        }

        /// <summary>
        /// Determines the working time intervals from the specified start date using the alternate schedules.
        /// </summary>
        /// <param name="start">The start date</param>
        /// <param name="requiredWorkDuration">The work time which specifies the amount of work to be done between the start date and the end date to be returned.</param>
        /// <param name="schedules">Alternate schedules.</param>
        /// <returns></returns>
        public ReadOnlyCollection<TimePeriod> ConvertToNextWorkingTimeIntervals(DateTime start, TimeSpan requiredWorkDuration, WorkTimeSchedule[] schedules)
        {
            return ConvertToNextWorkingTimeIntervals(start, requiredWorkDuration, schedules ,SearchBreakTimeSpan);
        }

        /// <summary>
        ///  Determines the working time intervals from the specified start date using the specified alternative schedules,
        ///  for the specified duration.
        /// </summary>
        /// <param name="start">The start date</param>
        /// <param name="requiredWorkDuration">The work time which specifies the amount of work to be done between the start date and the end date to be returned.</param>
        /// <param name="schedules">Alternative schedules</param>
        /// <param name="maxSearchDuration">Specifies the amount of time to search for work time.</param>
        /// <returns></returns>
        public ReadOnlyCollection<TimePeriod> ConvertToNextWorkingTimeIntervals(DateTime start, TimeSpan requiredWorkDuration, WorkTimeSchedule[] schedules, TimeSpan maxSearchDuration)
        {
            return GetResolvedIntervals(start, requiredWorkDuration, schedules, maxSearchDuration, true);
        }
        /// <summary>
        ///  Determines the working time intervals from the specified start date.
        /// </summary>
        /// <param name="dateTime">The start date</param>
        /// <returns>A System.DateTime</returns>
        public DateTime ConverToPreviousWorkingTime(DateTime dateTime)
        {
            return ConverToPreviousWorkingTime(dateTime, null);
        }
        /// <summary>
        ///  Determines the working time intervals from the specified start date.
        /// </summary>
        /// <param name="dateTime">The start date</param>
        /// <param name="schedules">Alternative schedules</param>
        /// <returns>A System.DateTime</returns>
        public DateTime ConverToPreviousWorkingTime(DateTime dateTime, WorkTimeSchedule[] schedules)
        {
            // For the backward search the periods come back latest first. DateTime.MinValue
            // signals that no working time was found.
            ReadOnlyCollection<TimePeriod> periods = ConvertToPreviousWorkingTimeIntervals(dateTime, TimeSpan.Zero, schedules);
            if (periods.Count > 0)
            {
                return periods[0].Start;
            }
            return DateTime.MinValue;
        }
        /// <summary>
        ///  Determine the working time intervals from the specified start date to the specified duration.
        /// </summary>
        /// <param name="start">The start date</param>
        /// <param name="requiredWorkDuration">The work time</param>
        /// <returns></returns>
        public ReadOnlyCollection<TimePeriod> ConvertToPreviousWorkingTimeIntervals(DateTime start, TimeSpan requiredWorkDuration)
        {
            return ConvertToPreviousWorkingTimeIntervals(start, requiredWorkDuration, null);
        }
        /// <summary>
        ///  Determine the working time intervals from the specified start date by using the specified alternate schedule
        ///  to the required work duration.
        /// </summary>
        /// <param name="start">The start date</param>
        /// <param name="requiredWorkDuration">The work time</param>
        /// <returns>A ReadOnlyCollection of System.TimePeriod values.</returns>
        public ReadOnlyCollection<TimePeriod> ConvertToPreviousWorkingTimeIntervals(DateTime start, TimeSpan requiredWorkDuration, WorkTimeSchedule[] schedules)
        {
            return ConvertToPreviousWorkingTimeIntervals(start, requiredWorkDuration, schedules, SearchBreakTimeSpan);
        }
        /// <summary>
        ///  Determines the working time intervals from the specified start date using the specified alternative schedules,
        /// using the search duration
        /// </summary>
        /// <param name="start">The start date</param>
        /// <param name="requiredWorkDuration">The work time which specifies the amount of work to be done between the start date and the end date to be returned.</param>
        /// <param name="schedules">Alternative schedules</param>
        /// <param name="maxSearchDuration">Specifies the amount of time to search for work time.</param>
        /// <returns>A ReadOnlyCollection of System.TimePeriod values.</returns>
        public ReadOnlyCollection<TimePeriod> ConvertToPreviousWorkingTimeIntervals(DateTime start, TimeSpan requiredWorkDuration, WorkTimeSchedule[] schedules, TimeSpan maxSearchDuration)
        {
            return GetResolvedIntervals(start, requiredWorkDuration, schedules, maxSearchDuration, false);
        }

        /// <summary>
        /// Determines the start date given finish date and the work time
        /// </summary>
        /// <param name="finish">The finish date</param>
        /// <param name="effort">The work time</param>
        /// <returns>A System.Datetime value</returns>
        public DateTime GetStart(DateTime finish, TimeSpan effort)
        {
            return GetStart(finish, effort, null);
        }

        /// <summary>
        /// Determines the start date given finish date and the work time using the alternate schedule
        /// </summary>
        /// <param name="finish">The finish date</param>
        /// <param name="effort">The work time</param>
        /// <param name="schedules">Alternate schedule</param>
        /// <returns>A System.Datetime value</returns>
        public DateTime GetStart(DateTime finish, TimeSpan effort, WorkTimeSchedule[] schedules)
        {
            // The backward search returns periods with negative durations, latest first. The
            // collection's Start is taken as the computed start date.
            TimePeriodCollection periods = new TimePeriodCollection(ConvertToPreviousWorkingTimeIntervals(finish, effort, schedules));
            return periods.Start;
        }
        #endregion

        #endregion

        #region Overrides

        /// <summary>
        /// Gets a human readable string of the current schedule name.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (this.Name == null)
            {
                return string.Empty;
            }
            return this.Name.ToString();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The name of the selected time schedule.
        /// </summary>
        public string Name
        {
            get { return name; }
            internal set { name = value; }
        }

        /// <summary>
        /// A 24 hours per day and 5 days per week standard WorkTimeSchedule instance
        /// </summary>
        public static WorkTimeSchedule Schedule24X5
        {
            get
            {
                if (_continuousSchedule == null)
                {
                    // The instance is created lazily without locking, so concurrent first access
                    // may build two instances. Its result cache is per instance, while the day
                    // cache is static.
                    _continuousSchedule = new WorkTimeSchedule("24X5 Schedule", new WorkTimeScheduleProvider(TwentyFourByFiveScheduleProvider));
                }
                return _continuousSchedule;
            }
        }

        /// <summary>
        /// The current work time schedule provider to use in determining the working and non-working times
        /// of a give date.
        /// </summary>
        public WorkTimeScheduleProvider WorkTimeScheduleProvider
        {
            get { return scheduleProvider; }
            internal set { scheduleProvider = value; }
        }

        /// <summary>
        /// Attribute which determines whether the calculated durations are cached for fast retrieval.
        /// </summary>
        public bool IsCachingEnabled
        {
            get
            {
                return _cachingEnabled;
            }
            set
            {
                _cachingEnabled = value;
                // Turning caching off drops the stored results, so stale entries are not served if
                // caching is turned back on.
                if (!IsCachingEnabled)
                {
                    ClearCache();
                }
            }
        }

        /// <summary>
        /// A 8 hours per day and 5 days per week standard WorkTimeSchedule instance
        /// </summary>
        public static WorkTimeSchedule Schedule8X5
        {
            get
            {
                if (_standardSchedule == null)
                {
                    _standardSchedule = new WorkTimeSchedule("8X5 Schedule", new WorkTimeScheduleProvider(EightHoursByFiveDaysScheduleProvider));
                }
                return _standardSchedule;
            }
        }

        /// <summary>
        /// A value defining the break time span foe searching duration. The search will stop
        /// when required work time is not found and the specified duration is exceeded.
        /// </summary>
        public static TimeSpan SearchBreakTimeSpan = TimeSpan.FromDays(3650);

        #endregion
    }


}
