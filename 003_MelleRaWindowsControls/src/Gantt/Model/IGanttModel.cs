/*
 * Defines the Gantt model that a control binds to: activities, dependencies, resources and one
 * work-time schedule, plus the scheduling operations. Most methods convert between start, end,
 * effort and duration for an activity, so implementations can apply the calendar and dependency
 * rules. The flags decide which rules apply, and the events let the host veto or supply values:
 * whether to enforce constraints, default WBS ids, and added or removed activities. Activities and
 * per-resource lists are ObservableCollection, so bound views follow adds and removes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// The model behind a Gantt control: its activities, dependencies and resources, and the
    /// scheduling rules applied to them.
    /// </summary>
    public interface IGanttModel : IDisposable
    {
        /// <summary>
        /// The indexer takes an activity id, not a position in Activities.
        /// </summary>
        IActivity this[int id] { get; }

        ObservableCollection<IActivity> Activities { get; }

        /// <summary>
        /// A plain array, unlike Activities, so readers of it get no change notices.
        /// </summary>
        IActivity[] AllActivities { get; }

        DependenciesCollection Dependencies { get; }

        GanttResourcesCollection GanttResources { get; }

        WorkTimeSchedule WorkTimeSchedule { get; set; }

        /// <summary>
        /// Settable, unlike most flags here, which are read-only on this interface.
        /// </summary>
        bool EnforceDependencyConstraints { get; set; }

        bool ValidateDependencySetting { get; set; }

        bool AdjustDurationOnAssignment { get; }

        bool AutoCalculateSummaryTaskTimes { get; }

        bool CanShiftInProgressTasks { get; }

        bool RecordLatestPropertyChanges { get; }

        double LagStringUnitsInHours { get; }

        CustomProgressCalculationCallback CustomProgressCalculation { get; }

        event ActivityEventHandler ActivityRemoved;

        event NewActivityAddedEventHandler NewActivityAdded;

        event ProvideDefaultWBSIDHandler ProvideDefaultWBSID;

        event ShouldEnforceDependencyConstraintsHandler ShouldEnforceDependencyConstraintsOnActivity;

        /// <summary>
        /// Returns the effort to use, which may differ from newEffort.
        /// </summary>
        TimeSpan AdjustEffort(IActivity activity, TimeSpan newEffort);

        DateTime AdjustStartTime(IActivity activity, DateTime startTime);

        /// <summary>
        /// This overload needs no activity, only a start and the effort to fit.
        /// </summary>
        DateTime AdjustStartTime(DateTime startTime, TimeSpan effort);

        void ApplyPreferredStartTimeOnActivity(IActivity activity, DateTime limitTimeTo);

        TimeSpan ComputeDuration(IActivity activity);

        TimeSpan ComputeEffort(IActivity activity, DateTime suggestedEndTime);

        DateTime ComputeEndTime(IActivity activity);

        TimeSpan ConvertDurationToEffort(TimeSpan duration, IActivity activity);

        DateTime ConvertToValidStartTime(DateTime startTime, TimeSpan optionalLag, TimeSpan effort);

        /// <summary>
        /// Returns the start and end it computes through the two ref parameters.
        /// </summary>
        void ConvertToValidTimes(DateTime start, TimeSpan effort, WorkTimeSchedule schedule, ref DateTime adjustedStart, ref DateTime adjustedEnd);

        DateTime GetStart(DateTime endTime, TimeSpan effort);

        /// <summary>
        /// The scenario type lets the answer depend on how the dependency is being added.
        /// </summary>
        bool CanAddNewDependency(IActivity from, IActivity to, NewDependencyAddScenarioType addType);

        /// <summary>
        /// The two-argument form leaves the dependency type and lag to the implementation.
        /// </summary>
        IActivityDependency CreateNewDependency(IActivity from, IActivity to);

        IActivityDependency CreateNewDependency(IActivity from, IActivity to, DependencyType type, TimeSpan lag);

        /// <summary>
        /// addToBoundList says whether the new activity also goes into the list the control is
        /// bound to.
        /// </summary>
        IActivity CreateNewActivity(object optionalArg, bool addToBoundList);

        void PrepareParenting(IActivity newParent, IActivity newChild);

        void RemoveActivity(IActivity parent, IActivity activity);

        void UpdateSortOrderFrom(IActivity activity);

        void Filter(FilterActivitesCallback callback, FilterOptions options);

        /// <summary>
        /// timeBuffer is the slack allowed before an activity counts as critical.
        /// </summary>
        List<IActivity> GetCriticalActivities(TimeSpan timeBuffer);

        ObservableCollection<IActivity> GetResourceActivityList(IGanttResource resource);

        /// <summary>
        /// includeCompletingTasks says whether tasks already in progress may be moved too, from the
        /// given start.
        /// </summary>
        void LevelResources(bool includeCompletingTasks, DateTime start);
    }
}
