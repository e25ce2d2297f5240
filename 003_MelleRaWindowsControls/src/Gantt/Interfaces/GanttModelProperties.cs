/*
 * Holds the property names passed in PropertyChanged for activity changes, so listeners compare
 * strings against constants instead of literals. Each value equals its constant's name, so nameof
 * on a constant gives the same text.
 */
namespace MelleRa.Windows.Controls.Gantt.Interfaces
{
    /// <summary>
    /// Names of the activity properties raised in PropertyChanged; each value is its own name.
    /// </summary>
    public static class GanttModelProperties
    {
        /// <summary>
        /// Listeners compare PropertyChangedEventArgs.PropertyName with these; a null or empty
        /// name, which INotifyPropertyChanged allows to mean every property, equals none of them.
        /// </summary>
        public const string ActivityName = "ActivityName";

        public const string Assignments = "Assignments";

        public const string CumulativeEffort = "CumulativeEffort";

        public const string DefaultWBSID = "DefaultWBSID";

        public const string Description = "Description";

        public const string Duration = "Duration";

        public const string Effort = "Effort";

        public const string EndTime = "EndTime";

        public const string ID = "ID";

        public const string IsAutoWBSID = "IsAutoWBSID";

        public const string IsExpanded = "IsExpanded";

        public const string IsFilteredOut = "IsFilteredOut";

        public const string IsMilestone = "IsMilestone";

        public const string IsVisible = "IsVisible";

        public const string Parent = "Parent";

        public const string PredecessorIndexString = "PredecessorIndexString";

        public const string PreferredStartTime = "PreferredStartTime";

        public const string ProgressPercent = "ProgressPercent";

        public const string ResourceInfo = "ResourceInfo";

        public const string Schedule = "Schedule";

        public const string SortOrder = "SortOrder";

        public const string StartTime = "StartTime";

        /// <summary>
        /// Times matches no single property of IActivity.
        /// </summary>
        public const string Times = "Times";

        public const string WBSID = "WBSID";
    }
}
