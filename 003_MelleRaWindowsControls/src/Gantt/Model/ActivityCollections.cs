using System.Windows;
using System;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Arguments for the ProvideDefaultWBSID event of the GanttModel. Event is raised when an activity is added to the collection.
    /// </summary>
    public class ProvideDefaultWBSIDEventArgs : System.EventArgs
    {
        string newWbs;
        int childIndex;
        ActivitiesCollection _collection;

        /// <summary>
        /// The activity whose WBSID will be set after event is raised.
        /// </summary>
        public IActivity Activity
        {
            get;
            private set;
        }

        /// <summary>
        /// User updates this property with the value to be assigned to the activity.
        /// </summary>
        public string NewWBSID
        {
            get
            {
                return newWbs;
            }
            set
            {
                newWbs = value;
            }
        }

        /// <summary>
        /// Returns the poisition of activity within the containing collection. Usually is the same as the activity parent's ChildActivities.IndexOf(Activity), but varies during gantt redo operations.
        /// </summary>
        public int GetActivityChildIndex()
        {
            // A childIndex of -1 means the position is read from the collection. Otherwise the
            // value given at construction is used, for example during a redo before the activity
            // is in place.
            if (childIndex == -1)
            {
                return _collection.IndexOf(Activity);
            }
            else
            {
                return childIndex;
            }
        }

        internal ProvideDefaultWBSIDEventArgs(IActivity activity, string newWbs, int childIndex,
                                                ActivitiesCollection containingCollection)
        {
            Activity = activity;
            NewWBSID = newWbs;
            _collection = containingCollection;
            this.childIndex = childIndex;
        }
    }

    /// <summary>
    /// Arguments for the EnforceDependencyConstraints event of the GanttModel. Event is being raised in response to a manually entered change to the relationship between two (or more) linked activities.
    /// </summary>
    public class EnforceDependencyConstraintsEventArgs : System.EventArgs
    {
        IActivity activity;
        /// <summary>
        /// Constraints are enforced unless a handler sets Enforce to false.
        /// </summary>
        bool enforce = true;

        /// <summary>
        /// Activity used in initializing this class.
        /// </summary>
        public EnforceDependencyConstraintsEventArgs(IActivity activity)
        {
            this.activity = activity;
        }

        /// <summary>
        /// Gets the activity on which event was fired.
        /// </summary>
        public IActivity Activity
        {
            get
            {
                return activity;
            }
        }

        /// <summary>
        /// Set property to false to not enforce the date constraints specified by the dependencies's <see cref="ActivityDependencies"/>.
        /// </summary>
        public bool Enforce
        {
            get
            {
                return enforce;
            }
            set
            {
                enforce = value;
            }
        }
    }
}
