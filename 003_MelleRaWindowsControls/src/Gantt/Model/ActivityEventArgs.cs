/*
 * Event data naming a single activity, set once when constructed; used by ActivityRemoved.
 */
using System;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class ActivityEventArgs : EventArgs
    {
        public ActivityEventArgs(IActivity activity)
        {
            Activity = activity;
        }

        public IActivity Activity { get; private set; }
    }
}
