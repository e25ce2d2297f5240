using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// A collection of the latest properties modified on an activity.
    /// </summary>
    public class LatestPropertyChangesList : LookUpList<string, string>
    {
        IActivity _parentActivity;

        public LatestPropertyChangesList(IActivity activity)
        {
            _parentActivity = activity;
        }

        /// <summary>
        /// Gets the parent Activity.
        /// </summary>
        public IActivity ParentActivity { get { return _parentActivity; } }

        
        /// <summary>
        /// Each entry is its own key, so an entry is a property name.
        /// </summary>
        protected override string GetKeyFromValue(string value)
        {
            return value;
        }

        /// <summary>
        /// Gets/sets an object used by the control being populated by the activity's property changes.
        /// </summary>
        public object Tag { get; set; }

        protected override void ClearItems()
        {
            if (this.Count == 0) return;

            // Removes entries one at a time from the end, so each removal goes through RemoveAt.
            for(int i = this.Count-1; i>=0;i--)
            {
                this.RemoveAt(i);
            }
        }
    }
}
