/*
 * Event data for ProvideCustomTimeIntervals. The view's start and end times are read-only inputs,
 * and handlers add the interval times they want into TimeIntervals.
 */
using System;
using System.Collections.Generic;

namespace MelleRa.Windows.Controls.Gantt
{
    public class ProvideCustomTimeIntervalsEventArgs : EventArgs
    {                
        private DateTime _viewStartTime;
        private DateTime _viewEndTime;
        private IList<DateTime> _timeIntervals;

        public DateTime ViewStartTime
        {
            get => _viewStartTime;
            private set => _viewStartTime = value;
        }
        public DateTime ViewEndTime
        {
            get => _viewEndTime;
            private set => _viewEndTime = value;
        }
        public IList<DateTime> TimeIntervals 
        {
            get => _timeIntervals;
            private set => _timeIntervals = value;
        }


        public ProvideCustomTimeIntervalsEventArgs( DateTime startTime, DateTime endTime )
        {
            ViewStartTime = startTime;
            ViewEndTime = endTime;
            // Starts as an empty list, so with no handler, or with a handler that adds nothing,
            // the caller gets zero intervals back.
            TimeIntervals = new List<DateTime>();
        }
    }
}
