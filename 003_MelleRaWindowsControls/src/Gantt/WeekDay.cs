/*
 * One day of a weekly pattern: whether it is worked and its working intervals. Both ParseWeekDays
 * methods build seven of these with Sunday first, and the shared Undefined instance marks a
 * weekday override that defers to the base calendar. The list-taking constructor keeps the
 * caller's list rather than copying it. Clone deep-copies the intervals but does not carry
 * IsUndefined over, so every copy is defined.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    using System.Collections.Generic;


    public class WeekDay
    {
        protected WeekDay()
        {
            this.IsUndefined = false;
            this.WorkingTimes = new List<WorkDayWorkingTime>();
        }

        public WeekDay(bool isWorkingDay) : this()
        {
            this.IsWorkingDay = isWorkingDay;
        }

        public WeekDay(bool isWorkingDay, List<WorkDayWorkingTime> workingTimes)
        {
            this.IsUndefined = false;
            IsWorkingDay = isWorkingDay;
            WorkingTimes = workingTimes;
        }

        public bool IsWorkingDay { get; protected set; }
        public List<WorkDayWorkingTime> WorkingTimes { get; protected set; }

        public WeekDay Clone()
        {
            WeekDay weekDay = new WeekDay(this.IsWorkingDay);
            foreach (var wt in this.WorkingTimes)
            {
                weekDay.WorkingTimes.Add(wt.Clone());
            }
            return weekDay;
        }

        public static WeekDay Undefined = new WeekDay() { IsUndefined = true, IsWorkingDay = true };

        public bool IsUndefined { get; private set; }
    }
}
