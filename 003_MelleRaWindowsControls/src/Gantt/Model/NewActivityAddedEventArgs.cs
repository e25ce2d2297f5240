/*
 * Event data for a model's NewActivityAdded event: the new activity, its parent and its child
 * index, all fixed at construction.
 */
using System;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class NewActivityAddedEventArgs : EventArgs
    {
        public NewActivityAddedEventArgs(IActivity newActivity, IActivity parent, int childIndex)
        {
            NewActivity = newActivity;
            Parent = parent;
            ChildIndex = childIndex;
        }

        public IActivity NewActivity {get;private set;}

        public IActivity Parent { get; private set; }

        public int ChildIndex { get; private set; }
    }
}
