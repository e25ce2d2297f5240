using System;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Encapsulates the event data used in <see cref="IGanttModel.BeforeActivityStartTimeChanging"/> event.
    /// </summary>
    public class BeforeStartTimeChangingEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of a <see cref="BeforeStartTimeChangingEventArgs"/> with the specified activity and new start time.
        /// </summary>
        /// <param name="activity">The activity whose start time is about to be changed.</param>
        /// <param name="newStartTime">The new start time for the activity.</param>
        public BeforeStartTimeChangingEventArgs(IActivity activity, DateTime newStartTime)
        {
            Activity = activity;
            NewStartTime = newStartTime;
        }

        /// <summary>
        /// Gets the activity whose start time is about to be changed.
        /// </summary>
        public IActivity Activity { get; private set; }

        /// <summary>
        /// Gets/sets the new start time for the activity.
        /// </summary>
        public DateTime NewStartTime { get; set; }
    }
}
