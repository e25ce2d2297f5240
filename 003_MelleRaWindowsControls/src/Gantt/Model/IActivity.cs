/*
 * Defines one task of the Gantt model: its times, work, progress, place in the hierarchy and
 * resource assignments. It extends INotifyPropertyChanged, so views bind to it, and IDisposable,
 * so whoever owns an activity must dispose it. Events let other code adjust the start time, follow
 * child changes and react to row moves, while the model calls the On... methods when dependencies
 * or resource strings change.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// A task of the Gantt model: its times, progress, place in the hierarchy and assignments.
    /// </summary>
    public interface IActivity : INotifyPropertyChanged, IDisposable
    {
        int ID { get; }

        string ActivityName { get; }

        string WBSID { get; }

        /// <summary>
        /// WBSID is read-only while DefaultWBSID can be set.
        /// </summary>
        string DefaultWBSID { get; set; }

        string PredecessorIndexString { get; }

        DateTime StartTime { get; set; }

        DateTime PreferredStartTime { get; set; }

        /// <summary>
        /// StartTime, EndTime, Duration and Effort can each be set, so one set may change the
        /// others in an implementation.
        /// </summary>
        DateTime EndTime { get; set; }

        DateTime ProgressEndTime { get; }

        TimeSpan Duration { get; set; }

        TimeSpan Effort { get; set; }

        TimeSpan CumulativeEffort { get; }

        double ProgressPercent { get; set; }

        bool IsExpanded { get; set; }

        bool IsFilteredOut { get; set; }

        bool IsVisible { get; set; }

        bool IsMilestone { get; }

        int SortOrder { get; set; }

        /// <summary>
        /// Same shape as IHasDisplayIndexInfo.DisplayIndex, but IActivity does not extend that
        /// interface.
        /// </summary>
        int DisplayIndex { get; set; }

        /// <summary>
        /// Read-only here; the model's PrepareParenting takes a new parent and child.
        /// </summary>
        IActivity Parent { get; }

        ActivitiesCollection ChildActivities { get; }

        ResourceAssignmentCollection Assignments { get; }

        WorkTimeSchedule Schedule { get; }

        LatestPropertyChangesList LatestPropertyChanges { get; }

        event AdjustStartTimeForConstraintsEventHandler AdjustStartTimeForConstraints;

        event NotifyCollectionChangedEventHandler ChildCollectionChanged;

        event EventHandler VerticalPositionChanged;

        /// <summary>
        /// Takes the default schedule and returns the schedule to plot this activity with.
        /// </summary>
        WorkTimeSchedule GetScheduleToPlotWith(WorkTimeSchedule defaultSchedule);

        void ShiftForwardTo(DateTime startTime);

        void OnAddedPredecessorDependency(IActivityDependency dependency);

        void OnRemovedPredecessorDependency(IActivityDependency dependency);

        /// <summary>
        /// The finish limits come as a project-wide time plus a buffer and a dictionary of
        /// per-activity finish times keyed by activity.
        /// </summary>
        bool IsCritical(DateTime projectFinishConstraint, TimeSpan deadlineBuffer,
            IDictionary<IActivity, DateTime> taskFinishConstraints);

        void OnConvertResourceListFromResourceString(ConvertResourceListFromResourceStringEventArgs args);
    }
}
