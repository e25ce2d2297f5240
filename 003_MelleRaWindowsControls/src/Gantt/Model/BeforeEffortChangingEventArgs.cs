using System;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Encapsulates the event data used in <see cref="IGanttModel.BeforeActivityEffortChanging"/> event.
    /// </summary>
    public class BeforeEffortChangingEventArgs:EventArgs
    {
        /// <summary>
        /// Initializes a new instance of a <see cref="BeforeEffortChangingEventArgs"/> with the specified activity and new effort.
        /// </summary>
        /// <param name="activity">The activity whose effort is about to be changed.</param>
        /// <param name="newEffort">The new effort for the activity.</param>
        public BeforeEffortChangingEventArgs(IActivity activity, TimeSpan newEffort)
        {
            Activity = activity;
            NewEffort = newEffort;
        }

        /// <summary>
        /// Gets the activity whose effort is about to be changed.
        /// </summary>
        public IActivity Activity { get; private set; }

        /// <summary>
        /// Gets/sets the new effort for the activity.
        /// </summary>
        public TimeSpan NewEffort { get; set; }
    }
}
