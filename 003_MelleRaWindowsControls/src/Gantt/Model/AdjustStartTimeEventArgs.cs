using System;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Encapsulates the event data used in <see cref="IGanttModel.AdjustActivityStartTime" /> event.
    /// </summary>
    public class AdjustStartTimeEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the activity and a start time. Handlers may overwrite StartTime with an adjusted
        /// value.
        /// </summary>
        public AdjustStartTimeEventArgs(IActivity activity, DateTime startTime)
        {
            Activity = activity;
            StartTime = startTime;
        }

        /// <summary>
        /// Gets the activity whose start time is to be adjustment.
        /// </summary>
        public IActivity Activity { get; private set; }

        /// <summary>
        /// Gets/sets the newly computed start time for the activity.
        /// </summary>
        public DateTime StartTime { get; set; }
    }
}
