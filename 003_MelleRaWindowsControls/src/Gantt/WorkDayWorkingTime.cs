/*
 * One working interval, stored as offsets from midnight; the constructor does not check their
 * order. ToString writes both TimeSpans in their constant format, for example "09:00:00 17:00:00"
 * or "00:00:00 1.00:00:00", which Calendar.GetWorkingTimes parses back.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    using System;

    public class WorkDayWorkingTime
    {
        protected WorkDayWorkingTime()
        {
        }

        public WorkDayWorkingTime(TimeSpan from, TimeSpan to)
        {
            this.From = from;
            this.To = to;
        }

        public TimeSpan From { get; protected set; }
        public TimeSpan To { get; protected set; }

        public WorkDayWorkingTime Clone()
        {
            return new WorkDayWorkingTime(this.From, this.To);
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", this.From.ToString(), this.To.ToString());
        }
    }
}
