/*
 * Holds one Gantt activity's data and keeps its scheduling values consistent with the model that
 * owns it. The start time and the effort are stored; the end time and duration are computed by the
 * model from them, and the end time is cached until a time-related notification clears it. Most
 * setters report through OnPropertyChanged, which raises the extra Times notification for time
 * changes, invalidates the cache, recomputes the milestone flag and records the change on the
 * model. Child activities sit in an ActivitiesCollection whose events bubble up here. Time changes
 * in children schedule a delayed update that ends in PartialUpdate or TotalUpdate, which rebuild a
 * summary task's times from its children.
 */
using System;
using System.Collections.Specialized;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.ComponentModel;
using System.Collections.Generic;
using MelleRa.Windows.Controls.Gantt.Interfaces;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
	/// This abstract class implements all the scheduling logic for any activity and all the data-access functionality of all the activity properties.
	/// It can be extended by developers to create custom IActivity implementations.
	/// </summary>
	public abstract class BaseActivity : IActivity, INotifyPropertyChanged, IDisposable, IUIUpdateable
    {
        #region IActivity Members

        public abstract IActivity CreateNewChildActivity(object optionalArg);

        /// <summary>
        /// Assigned first in the constructor, because the child collection, the default start time
        /// and nearly every scheduling member read it.
        /// </summary>
        IGanttModel model;
        public IGanttModel Model
        {
            get { return model; }
            set { this.model = value; }
        }

        #endregion

        #region Constructor and Property Changed notifiers
        DateTime _startTime = DateTime.MinValue;
        /// <summary>
        /// Null means the end time must be recomputed by the model on the next EndTime read;
        /// OnTimesChanged and UpdateEndTime reset it.
        /// </summary>
        DateTime? cachedEndTime = null;
        bool _isExpanded = true;
        bool _isVisible = true;
        bool _isFilteredOut = false;
        int _displayIndex = -2; // -2 is invalid.
        bool _isMilestone = false;
        /// <summary>
        /// -1 until a sort order is assigned; changes raise the SortOrder notification.
        /// </summary>
        int _sortOrder = -1;
        string _wbsID = string.Empty;
        /// <summary>
        /// Explicit and default WBS ids are kept apart; the WBSID getter picks one based on
        /// _isAutoWBSID.
        /// </summary>
        string _defWbsID = string.Empty;
        bool _isAutoWBSID = true;

        /// <summary>
        /// The order matters: the model is set before the child collection is created, because
        /// CreateChildActivitiesCollection passes this.Model to it. The initial start is today's
        /// midnight as UTC, passed through the model's start-time adjustment with a one-day span.
        /// Each new instance takes the next value of the shared IdCounter.
        /// </summary>
        internal BaseActivity(IGanttModel model)
        {
            this.Model = model;
            id = BaseGanttModel.IdCounter++;
            _assignments = new ResourceAssignmentCollection(this);

            this.propertiesDictionary = new Dictionary<String, Object>();
            this._latestPropertyChanges = new LatestPropertyChangesList(this);

            this._childActivities = CreateChildActivitiesCollection();
            _childActivities.PropertyChanged += new PropertyChangedEventHandler(childActivities_PropertyChanged);
            _childActivities.CollectionChanged += new NotifyCollectionChangedEventHandler(childActivities_CollectionChanged);
            _childActivities.ChildCollectionChanged += new NotifyCollectionChangedEventHandler(childActivities_ChildCollectionChanged);
            _childActivities.AdjustStartTimeForConstraints += new AdjustStartTimeForConstraintsEventHandler(_childActivities_AdjustStartTimeForConstraints);

            _assignments.CollectionChanged += new NotifyCollectionChangedEventHandler(_assignments_CollectionChanged);
            ((INotifyPropertyChanged)_assignments).PropertyChanged += new PropertyChangedEventHandler(Assignments_PropertyChanged);

            _startTime = model.AdjustStartTime(new DateTime(DateTime.Today.Ticks, DateTimeKind.Utc), TimeSpan.FromDays(1));
            _prefStartTime = GetDefaultStartTime();
        }

        /// <summary>
        /// Re-raises resource detail changes inside the assignments as an Assignments change, which
        /// OnPropertyChanged also treats as a time change.
        /// </summary>
        void Assignments_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == GanttModelProperties.ResourceInfo)
                OnPropertyChanged(GanttModelProperties.Assignments);
        }

        #region Disposal and Cleanup
        /// <summary>
        /// Disposal is tracked only through the child collection being null, so after Dispose both
        /// ChildActivities and Assignments return null.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return _childActivities == null;
            }
        }

        /// <summary>
        /// The null check makes repeated calls do nothing. Each handler attached in the constructor
        /// is detached before the collection is disposed, so the released collection no longer
        /// calls back into this activity.
        /// </summary>
        public virtual void Dispose()
        {
            if (_childActivities == null) return;

            _childActivities.PropertyChanged -= new PropertyChangedEventHandler(childActivities_PropertyChanged);
            _childActivities.CollectionChanged -= new NotifyCollectionChangedEventHandler(childActivities_CollectionChanged);
            _childActivities.ChildCollectionChanged -= new NotifyCollectionChangedEventHandler(childActivities_ChildCollectionChanged);
            _childActivities.AdjustStartTimeForConstraints -= new AdjustStartTimeForConstraintsEventHandler(_childActivities_AdjustStartTimeForConstraints);

            _childActivities.Dispose();
            _childActivities = null;

            _assignments.CollectionChanged -= new NotifyCollectionChangedEventHandler(_assignments_CollectionChanged);
            ((INotifyPropertyChanged)_assignments).PropertyChanged -= new PropertyChangedEventHandler(Assignments_PropertyChanged);
            _assignments = null;
        }
        #endregion

        /// <summary>
        /// Any add, remove or reset is deferred through DelayUpdateUtil with the tag
        /// "AssignmentsCollectionChanged"; PartialUpdate recognises that tag and raises only the
        /// assignment and time notifications instead of a full TotalUpdate.
        /// </summary>
        void _assignments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null || e.OldItems != null || e.Action == NotifyCollectionChangedAction.Reset)
            {
                DelayUpdateUtil.TryDelayedUpdate(this, "AssignmentsCollectionChanged");
            }
        }
        #endregion


        #region Resources
        private ResourceAssignmentCollection _assignments;
        public ResourceAssignmentCollection Assignments
        {
            get { return _assignments; }
        }

        /// <summary>
        /// Explicit interface entry that forwards to the internal method, which raises the
        /// ConvertResourceListFromResourceString event when it has subscribers.
        /// </summary>
        void IActivity.OnConvertResourceListFromResourceString(ConvertResourceListFromResourceStringEventArgs args)
        {
            OnConvertResourceListFromResourceString(args);
        }

        internal void OnConvertResourceListFromResourceString(ConvertResourceListFromResourceStringEventArgs args)
        {
            if (ConvertResourceListFromResourceString != null)
                ConvertResourceListFromResourceString(this, args);
        }

        internal event ConvertResourceListFromResourceStringHandler ConvertResourceListFromResourceString;
        #endregion

        #region Time Times
        /// <summary>
        /// Returns the activity itself so bindings to Times re-read all time values when the Times
        /// notification fires; the setter discards its value.
        /// </summary>
        public IActivity Times
        {
            get { return this; }
            set { }
        }
        #endregion

        #region Start & End Times

        public virtual DateTime StartTime
        {
            get { return _startTime; }
            set
            {
                // Skips the whole validation when the value already matches, so constraint
                // handlers and the model's adjustment run only for real changes.
                if (StartTime != value)
                {
                    ValidateAndSetStartTime(value);
                }
            }
        }

        /// <summary>
        /// The requested start goes through two stages: predecessor constraints and
        /// AdjustStartTimeForConstraints subscribers may push it later, then the model adjusts it
        /// further. The field changes only if the final value differs from the current start. Both
        /// notifications are raised inside a DelayUpdates scope, and each passes through
        /// OnPropertyChanged, clearing the cached end time.
        /// </summary>
        protected void ValidateAndSetStartTime(DateTime newSt)
        {
            AdjustStartTimeEventArgs args = new AdjustStartTimeEventArgs(this, newSt);
            OnAdjustStartTimeForConstraints(args);
            newSt = args.StartTime;


            newSt = this.Model.AdjustStartTime(this, newSt);

            if (StartTime != newSt)
            {
                _startTime = newSt;
                using (new DelayUpdates())
                {
                    OnPropertyChanged(GanttModelProperties.EndTime);
                    OnPropertyChanged(GanttModelProperties.StartTime);
                }
            }
        }
        #endregion

        #region Hierarchy
        /// <summary>
        /// Changing the parent recomputes visibility: the activity is shown only if the new parent
        /// is both expanded and visible, and a null parent counts as both.
        /// </summary>
        IActivity _parent;
        public IActivity Parent
        {
            get { return _parent; }
            set
            {
                if (_parent != value)
                {
                    _parent = value;
                    IsVisible = IsParentExpanded && IsParentVisible;
                    OnPropertyChanged(GanttModelProperties.Parent);
                }
            }
        }

        private bool IsParentExpanded
        {
            get { return (Parent == null || Parent.IsExpanded); }
        }

        private bool IsParentVisible
        {
            get { return (Parent == null || Parent.IsVisible); }
        }
        #endregion

        #region Start Time Constraints
        /// <summary>
        /// Reports the start time the dependency constraints would require for the current start,
        /// without storing it.
        /// </summary>
        internal DateTime ComputeConstrainedStartTime()
        {
            AdjustStartTimeEventArgs args = new AdjustStartTimeEventArgs(this, StartTime);
            OnAdjustStartTimeForConstraints(args);
            return args.StartTime;
        }

        /// <summary>
        /// Does nothing, and raises no event, when the model does not enforce dependencies or
        /// ShouldEnforceDependency rejects this activity. Otherwise the start only moves later: it
        /// becomes the latest of the current value and each predecessor's
        /// ComputeLatestToActivityStartTime. For example, a start of 9:00 with predecessors needing
        /// 8:00 and 10:00 ends at 10:00. Subscribers then see the already-constrained value and may
        /// change it again.
        /// </summary>
        protected void OnAdjustStartTimeForConstraints(AdjustStartTimeEventArgs args)
        {
            if (!this.Model.EnforceDependencyConstraints ||
                !BaseGanttModel.ShouldEnforceDependency(this, this.Model))
                return;

            DateTime start = args.StartTime;
            IList<IActivityDependency> preds = this.Model.Dependencies.GetPredecessors(this);
            foreach (IActivityDependency dep in preds)
            {
                DateTime toActivityStart = dep.ComputeLatestToActivityStartTime();
                if (toActivityStart > start)
                    start = toActivityStart;
            }
            args.StartTime = start;

            if (AdjustStartTimeForConstraints != null)
            {
                AdjustStartTimeForConstraints(this, args);
            }
        }
        
        public event AdjustStartTimeForConstraintsEventHandler AdjustStartTimeForConstraints;
        #endregion

        #region Preferred Start Time
        DateTime _prefStartTime;

        /// <summary>
        /// Virtual so derived activities can choose the initial preferred start; it is called from
        /// the base constructor.
        /// </summary>
        protected virtual DateTime GetDefaultStartTime()
        {
            return new DateTime(DateTime.Today.Ticks, DateTimeKind.Utc);
        }

        /// <summary>
        /// Stored and announced only; applying it to the schedule is left to the model, for example
        /// when the last child is removed.
        /// </summary>
        public virtual DateTime PreferredStartTime
        {
            get { return _prefStartTime; }
            set
            {
                if (PreferredStartTime != value)
                {
                    _prefStartTime = value;
                    OnPropertyChanged(GanttModelProperties.PreferredStartTime);
                }
            }
        }
        #endregion

        #region End Time
        /// <summary>
        /// Runs on every time-related notification, so the next EndTime read goes back to the
        /// model.
        /// </summary>
        protected virtual void OnTimesChanged()
        {
            cachedEndTime = null;
            UpdateIsMileStone();
        }

        /// <summary>
        /// Zero length marks a milestone. Setting IsMilestone raises a time notification that calls
        /// this method again, but the second pass finds the flag unchanged, so the recursion stops
        /// after one round.
        /// </summary>
        protected void UpdateIsMileStone()
        {
            if (StartTime == EndTime)
                IsMilestone = true;
            else IsMilestone = false;
        }

        /// <summary>
        /// Static, so turning caching off affects every activity in the process at once.
        /// </summary>
        static bool isEndTimeCachingEnabled = true;
        public static bool IsEndTimeCachingEnabled
        {
            get { return BaseActivity.isEndTimeCachingEnabled; }
            set { BaseActivity.isEndTimeCachingEnabled = value; }
        }

        public DateTime EndTime
        {
            get
            {
                // With caching on, the model computes the end at most once between invalidations;
                // with it off, every read calls Model.ComputeEndTime.
                if (IsEndTimeCachingEnabled)
                {
                    if (cachedEndTime == null)
                        cachedEndTime = this.Model.ComputeEndTime(this);

                    return cachedEndTime.Value;
                }
                else
                {
                    return this.Model.ComputeEndTime(this);
                }
            }

            set
            {
                // An end earlier than the start is silently ignored. Valid values are not stored
                // directly but turned into an effort through UpdateEndTime.
                if (EndTime != value)
                {
                    if (value >= StartTime)
                    {
                        UpdateEndTime(value);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the cache with an end time computed elsewhere, pushes it to the child collection
        /// and writes the effort field directly, raising no notifications; an OnPropertyChanged
        /// call for a time property would clear the cache again.
        /// </summary>
        protected void SetPreCalculatedEndTime(DateTime endTime, TimeSpan effort)
        {
            cachedEndTime = endTime;
            // Update the child activities & the effort.
            this.ChildActivities.EndTime = endTime;
            _effort = effort;
        }

        /// <summary>
        /// Turns the wanted end into the effort the model says is needed to reach it. When that
        /// effort equals the current one, the Effort setter would not notify, so EndTime is raised
        /// here to refresh listeners anyway.
        /// </summary>
        void UpdateEndTime(DateTime value)
        {
            cachedEndTime = null;
            TimeSpan newEffort = this.Model.ComputeEffort(this, value);
            if (Effort != newEffort)
                Effort = newEffort;
            else
                OnPropertyChanged(GanttModelProperties.EndTime);
        }

        #endregion

        #region Duration
        /// <summary>
        /// Never stored: read from the model and written by converting it to effort, so Duration,
        /// Effort and EndTime cannot drift apart.
        /// </summary>
        public TimeSpan Duration
        {
            get { return this.Model.ComputeDuration(this); }

            set
            {
                if (Duration != value)
                {
                    Effort = this.Model.ConvertDurationToEffort(value, this);
                }
            }
        }
        #endregion

        #region Effort
        TimeSpan _effort;
        public TimeSpan Effort
        {
            get
            {
                return _effort;
            }
            set
            {
                // The comparison uses the requested value, but the stored value is whatever
                // Model.AdjustEffort returns. Old effort and old cumulative effort are captured
                // first so the notifications can carry them; for a leaf the old cumulative effort
                // is the old effort, since the getter returns Effort. The Effort, Duration and
                // EndTime notifications each clear the end-time cache.
                if (Effort != value)
                {
                    TimeSpan oldEffort = _effort;
                    TimeSpan oldCumEffort = CumulativeEffort;

                    TimeSpan adjustedEffort = this.Model.AdjustEffort(this, value);

                    _effort = adjustedEffort;

                    OnPropertyChanged(GanttModelProperties.Effort, oldEffort);
                    OnPropertyChanged(GanttModelProperties.Duration);
                    OnPropertyChanged(GanttModelProperties.EndTime);
                    OnPropertyChanged(GanttModelProperties.CumulativeEffort, oldCumEffort);
                }
            }
        }

        #endregion

        #region Cumulative Effort & Progress
        TimeSpan _cumEffort;
        public TimeSpan CumulativeEffort
        {
            // A leaf's cumulative effort is its own effort; a summary reports the value copied
            // from its child collection in childActivities_PropertyChanged.
            get
            {
                if (ChildActivities.Count == 0) return Effort;
                else return _cumEffort;
            }
            private set
            {
                if (_cumEffort != value)
                {
                    TimeSpan oldValue = _cumEffort;
                    _cumEffort = value;

                    OnPropertyChanged(GanttModelProperties.CumulativeEffort, oldValue);
                }
            }
        }

        double _progressPercent = 0.0;
        public double ProgressPercent
        {
            get { return _progressPercent; }
            set
            {
                if (ProgressPercent != value)
                {
                    // Both 0 and 100 are accepted; anything outside that range throws
                    // ArgumentException before the field is touched.
                    if (value < 0.0 || value > 100.0)
                        throw new ArgumentException(String.Format("Specified value for ProgressPercent ({0}) is out of valid range, please specify a value between 0 and 100.", value));
                    _progressPercent = value;

                    OnPropertyChanged(GanttModelProperties.ProgressPercent);
                }
            }
        }

		/// <summary>
		/// The MinValue and MaxValue sentinels and zero or negative progress return StartTime
		/// unchanged. Otherwise the progress fraction of the working span is converted to minutes
		/// and laid onto the schedule from the start. For example, 50% of 16 working hours gives
		/// 480 minutes, so the result is StartTime plus 8 working hours under the activity's own
		/// schedule or, without one, the model's.
		/// </summary>
		public DateTime ProgressEndTime
		{
			get
			{
				if (StartTime == DateTime.MaxValue || StartTime == DateTime.MinValue)
					return StartTime;
				if (ProgressPercent <= 0.0)
					return StartTime;
                TimeSpan workingTimeSpan = GetWorkingHoursTimeSpan();
                TimeSpan progressTimeSpan = TimeSpan.FromMinutes(((ProgressPercent / 100.0) * workingTimeSpan.TotalMinutes));

                return BaseGanttModel.ComputeEndTime(StartTime, progressTimeSpan, (Schedule != null) ? Schedule : this.Model.WorkTimeSchedule);
            }
		}
		#endregion

        #region Schedule
        public WorkTimeSchedule Schedule
        {
            get { return _schedule; }
            set
            {
                // A new schedule can change which start times are valid, so the current start is
                // passed through ValidateAndSetStartTime again and the end time is announced as
                // changed even if the start stays put.
                if (_schedule != value)
                {
                    _schedule = value;

                    OnPropertyChanged(GanttModelProperties.Schedule);
                    ValidateAndSetStartTime(StartTime);
                    OnPropertyChanged(GanttModelProperties.EndTime);
                }
            }
        }
        WorkTimeSchedule _schedule;

        /// <summary>
        /// Exactly one assignment whose resource has a schedule uses that resource's schedule. With
        /// no assignments, several assignments, or a single resource without a schedule, the
        /// activity's own schedule is used, or defaultSchedule when it has none.
        /// </summary>
        public WorkTimeSchedule GetScheduleToPlotWith(WorkTimeSchedule defaultSchedule)
        {
            ResourceAssignmentCollection assignments = Assignments;
            WorkTimeSchedule schedule = Schedule != null ? Schedule : defaultSchedule;

            if (assignments == null || assignments.Count == 0 || assignments.Count > 1)
                return schedule;
            else if (assignments.Count == 1 && assignments[0].Resource.Schedule != null)
                return assignments[0].Resource.Schedule;
            else
                return schedule;
        }
        #endregion

        #region IsExpanded
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // Pushes visibility to direct children as expanded-and-visible; each child's
                // IsVisible setter repeats this for its own children whenever its value changes,
                // so collapsing hides the whole subtree.
                if (_isExpanded != value)
                {
                    _isExpanded = value;

                    foreach (IActivity child in ChildActivities)
                        child.IsVisible = IsExpanded && IsVisible;

                    OnPropertyChanged(GanttModelProperties.IsExpanded);
                }
            }
        }

        #endregion

        #region IsVisible
        public bool IsVisible
        {
            // The getter combines the stored flag with the filter, while the setter compares only
            // the stored flag, so a filtered-out activity still reports false whatever is set.
            get { return _isVisible && !_isFilteredOut; }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    // Children receive the combined value, so a filtered-out parent also hides its
                    // children when its stored visibility changes.
                    foreach (IActivity child in ChildActivities)
                        child.IsVisible = IsExpanded && IsVisible;
                    OnPropertyChanged(GanttModelProperties.IsVisible);
                }
            }
        }

        /// <summary>
        /// Changing the filter also raises IsVisible, because the IsVisible getter depends on it;
        /// children's flags are not touched here.
        /// </summary>
        public bool IsFilteredOut
        {
            get { return _isFilteredOut; }
            set
            {
                if (_isFilteredOut != value)
                {
                    _isFilteredOut = value;
                    OnPropertyChanged(GanttModelProperties.IsFilteredOut);
                    OnPropertyChanged(GanttModelProperties.IsVisible);
                }
            }
        }
        #endregion

        #region Display Index & Vertical Position
        /// <summary>
        /// Changes raise VerticalPositionChanged rather than PropertyChanged.
        /// </summary>
        public int DisplayIndex
        {
            get { return _displayIndex; }
            set
            {
                if (_displayIndex != value)
                {
                    _displayIndex = value;
                    OnVerticalPositionChanged();
                }
            }
        }

        public event EventHandler VerticalPositionChanged;
        void OnVerticalPositionChanged()
        {
            if (VerticalPositionChanged != null)
                VerticalPositionChanged(this, EventArgs.Empty);
        }
        #endregion

        #region IsMilestone

        public bool IsMilestone
        {
            get { return _isMilestone; }
            private set
            {
                if (_isMilestone != value)
                {
                    _isMilestone = value;
                    OnPropertyChanged(GanttModelProperties.IsMilestone);
                }
            }
        }

        #endregion

        #region IsCritical
        /// <summary>
        /// The finish is EndTime plus the buffer, measured in working time when the model has a
        /// schedule. It is critical if that finish reaches the project constraint or this task's
        /// own entry in taskFinishConstraints. A leaf is also critical when this task or any
        /// ancestor is the source of a finish-to-start or start-to-start dependency whose successor
        /// starts no later than the lag-adjusted finish and is itself critical. A summary task is
        /// critical when any child is. Without a model the answer is false.
        /// </summary>
        public bool IsCritical(DateTime projectFinishConstraint, TimeSpan deadlineBuffer,
            IDictionary<IActivity, DateTime> taskFinishConstraints)
        {
            if (this.Model != null)
            {
                IActivity[] activities = this.Model.AllActivities;
                WorkTimeSchedule schedule = this.Model.WorkTimeSchedule;

                DateTime taskFinish = schedule == null ? EndTime + deadlineBuffer :
                    new TimePeriodCollection(schedule.ConvertToNextWorkingTimeIntervals(EndTime, deadlineBuffer)).Finish;

                if (taskFinish >= projectFinishConstraint)
                {
                    return true;
                }

                if (taskFinishConstraints != null && taskFinishConstraints.ContainsKey(this))
                {
                    DateTime taskFinishConstraint = taskFinishConstraints[this];
                    if (taskFinish >= taskFinishConstraint)
                    {
                        return true;
                    }
                }

                if (this.ChildActivities.Count == 0)
                {
                    // The walk upwards lets a dependency attached to a summary task count for its
                    // leaf descendants, while the finish compared is always this leaf's own, and
                    // each step scans every activity's predecessors in the model.
                    for (IActivity current = this; current != null; current = current.Parent)
                    {
                        foreach (IActivity activity in activities)
                        {
                            IList<IActivityDependency> dependencies = this.Model.Dependencies.GetPredecessors(activity);
                            foreach (IActivityDependency dep in dependencies)
                            {
                                if (dep.FromActivity == current && (dep.Type == DependencyType.FinishToStart ||
                                    dep.Type == DependencyType.StartToStart) &&
                                    (AdjustFinishForLag(taskFinish, dep.Lag, schedule) >= activity.StartTime && activity.IsCritical(
                                    projectFinishConstraint, deadlineBuffer, taskFinishConstraints)))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (IActivity child in this.ChildActivities)
                    {
                        if (child.IsCritical(projectFinishConstraint, deadlineBuffer, taskFinishConstraints))
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Without a schedule the lag is plain calendar time. A positive lag is counted forward in
        /// working time from the finish, a negative one backward, and either result is moved to the
        /// next working moment so it can be compared with a successor's start.
        /// </summary>
        private DateTime AdjustFinishForLag(DateTime finish, TimeSpan lag, WorkTimeSchedule schedule)
        {
            if (schedule == null) return finish + lag;
            DateTime newTime;

            if (lag >= TimeSpan.Zero)
            {
                newTime = new TimePeriodCollection(schedule.ConvertToNextWorkingTimeIntervals(finish, lag)).Finish;
                return schedule.ConvertToNextWorkingTime(newTime);
            }
            else
            {
                newTime = new TimePeriodCollection(schedule.ConvertToPreviousWorkingTimeIntervals(finish, -lag)).Start;
                return schedule.ConvertToNextWorkingTime(newTime);
            }
        }

        #endregion

        #region Child Activities

        /// <summary>
        /// Lets this activity's own constraints and subscribers act on start-time adjustments
        /// requested through the child collection.
        /// </summary>
        void _childActivities_AdjustStartTimeForConstraints(object sender, AdjustStartTimeEventArgs args)
        {
            OnAdjustStartTimeForConstraints(args);
        }

        /// <summary>
        /// Events from nested collections are re-raised with this activity as sender, so listeners
        /// see activities rather than collection objects as the source.
        /// </summary>
        void childActivities_ChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender is ActivitiesCollection)
                sender = this;
            OnChildCollectionChanged(sender, e);
        }

        /// <summary>
        /// When the last child is removed the activity becomes a leaf again, so the model reapplies
        /// the preferred start to it. When the first child is added, CumulativeEffort switches from
        /// Effort to the summary field, so a notification carrying Effort as the old value is
        /// raised.
        /// </summary>
        void childActivities_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnChildCollectionChanged(this, e);
            if (e.Action == NotifyCollectionChangedAction.Remove
                && ChildActivities.Count == 0)
                this.Model.ApplyPreferredStartTimeOnActivity(this, PreferredStartTime);
            if (e.Action == NotifyCollectionChangedAction.Add
                && ChildActivities.Count == 1)
            {
                OnPropertyChanged(GanttModelProperties.CumulativeEffort, Effort);
            }
        }

        private ActivitiesCollection _childActivities;
        public ActivitiesCollection ChildActivities
        {
            get { return _childActivities; }
        }

        /// <summary>
        /// Virtual and called from the base constructor, so an override runs before any derived
        /// constructor body has run.
        /// </summary>
        protected virtual ActivitiesCollection CreateChildActivitiesCollection()
        {
            return new ActivitiesCollection(this, this.Model);
        }

        #region ChildCollectionChanged
        public event NotifyCollectionChangedEventHandler ChildCollectionChanged;
        protected void OnChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (ChildCollectionChanged != null)
                ChildCollectionChanged(sender, args);
        }
        #endregion

        /// <summary>
        /// Child time changes only schedule a delayed update, and only when the model
        /// auto-calculates summary tasks; the null tag leads PartialUpdate to TotalUpdate. Progress
        /// and cumulative effort are copied straight from the collection's aggregate values.
        /// </summary>
        void childActivities_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == GanttModelProperties.StartTime
                || e.PropertyName == GanttModelProperties.EndTime
                || e.PropertyName == GanttModelProperties.PreferredStartTime
                || e.PropertyName == GanttModelProperties.Effort)
            {
                if (this.Model.AutoCalculateSummaryTaskTimes)
                    DelayUpdateUtil.TryDelayedUpdate(this, null);
            }
            else if (e.PropertyName == GanttModelProperties.ProgressPercent)
            {
                ProgressPercent = ChildActivities.ProgressPercent;
            }
            else if (e.PropertyName == GanttModelProperties.CumulativeEffort)
            {
                CumulativeEffort = ChildActivities.CumulativeEffort;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Free-form storage for values that have no dedicated property; no notifications are
        /// raised for it.
        /// </summary>
        private IDictionary<String, object> propertiesDictionary; //to be used by non-predefined properties.
        public IDictionary<String, object> Properties
        {
            get { return propertiesDictionary; }
        }
        #endregion

        #region ID
        int id;
        public int ID
        {
            get { return id; }
            set
            {
                if (id != value)
                {
                    id = value;
                    OnPropertyChanged(GanttModelProperties.ID);
                }
            }
        }
        #endregion

        #region Sort Order
        public int SortOrder
        {
            get { return _sortOrder; }
            set
            {
                if (_sortOrder != value)
                {
                    _sortOrder = value;
                    OnPropertyChanged(GanttModelProperties.SortOrder);
                }
            }
        }
        #endregion

        #region WBSID
        /// <summary>
        /// An explicit id wins only while IsAutoWBSID is false. Setting "1.2" turns auto mode off
        /// and returns "1.2"; setting null or an empty string turns it back on and returns the
        /// default id. The auto flag is updated before the equality check, so it changes even when
        /// the stored string does not.
        /// </summary>
        public string WBSID
        {
            get { return IsAutoWBSID ? _defWbsID : _wbsID; }
            set
            {
                IsAutoWBSID = String.IsNullOrEmpty(value);

                if (_wbsID != value)
                {
                    _wbsID = value;
                    OnPropertyChanged(GanttModelProperties.WBSID);
                }
            }
        }

        public string DefaultWBSID
        {
            get { return _defWbsID; }
            // In auto mode the visible WBSID is this value, so WBSID is announced as changed too.
            set
            {
                if (_defWbsID != value)
                {
                    _defWbsID = value;
                    OnPropertyChanged(GanttModelProperties.DefaultWBSID);
                    if (IsAutoWBSID)
                        OnPropertyChanged(GanttModelProperties.WBSID);
                }
            }
        }

        public bool IsAutoWBSID
        {
            get { return _isAutoWBSID; }
            internal set
            {
                if (_isAutoWBSID != value)
                {
                    _isAutoWBSID = value;
                    OnPropertyChanged(GanttModelProperties.IsAutoWBSID);
                }
            }
        }
        #endregion

        #region PredecessorIndexString
        string _predecssorIndexString;
        /// <summary>
        /// Has an internal setter; its value is rebuilt by UpdatePredecessorString from the model's
        /// dependencies.
        /// </summary>
        public string PredecessorIndexString
        {
            get { return _predecssorIndexString; }
            internal set
            {
                if (_predecssorIndexString != value)
                {
                    _predecssorIndexString = value;
                    OnPropertyChanged(GanttModelProperties.PredecessorIndexString);
                }
            }
        }
        #endregion

        #region Name
        string _name;
        public string ActivityName
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(GanttModelProperties.ActivityName);
                }
            }
        }
        #endregion

        #region Description
        string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged(GanttModelProperties.Description);
                }
            }
        }
        #endregion

        #region Accessor Methods

        /// <summary>
        /// Defaults to the stored effort; with at least one assignment and a schedule available, it
        /// measures the schedule's working time between StartTime and EndTime instead.
        /// </summary>
        public TimeSpan GetWorkingHoursTimeSpan()
        {
            TimeSpan workingHoursTimeSpan = Effort;
            WorkTimeSchedule sched = Schedule != null ? Schedule : this.Model.WorkTimeSchedule;

            if (Assignments.Count > 0 && sched != null)
                workingHoursTimeSpan = sched.GetEffort(StartTime, EndTime);

            return workingHoursTimeSpan;
        }

        #endregion

        #region PropertyChangedNotifiers

        public event PropertyChangedEventHandler PropertyChanged;

        #region OnPropertyChanged
        //calls all the standard notifications.
        protected internal void OnPropertyChanged(string name)
        {
            // Forwards with no old value.
            OnPropertyChanged(name, null);
        }

        //...ditto...
        protected virtual void OnPropertyChanged(string name, object oldValue)
        {
            // Time-related names clear the end-time cache, update the milestone flag and raise
            // Times before the named property itself, so Times listeners never read a stale end.
            // An Assignments change also raises EndTime, which runs the same time handling again.
            // Listeners receive PropertyChangedWithOldValueEventArgs, and the change is recorded
            // afterwards.
            if (name == GanttModelProperties.EndTime
                || name == GanttModelProperties.StartTime
                || name == GanttModelProperties.Effort
                || name == GanttModelProperties.Duration
                || name == GanttModelProperties.Assignments
                || name == GanttModelProperties.IsMilestone)
            {
                OnTimesChanged();
                OnPropertyChanged(GanttModelProperties.Times, oldValue);
            }
            if (name == GanttModelProperties.Assignments)
                OnPropertyChanged(GanttModelProperties.EndTime);

            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedWithOldValueEventArgs(name, oldValue));

            RecordLatestPropertyChange(name);
        }
        #endregion

        #region RecordLatestPropertyChange
        /// <summary>
        /// Recording is skipped when the model disables it and for Times, IsVisible and IsExpanded.
        /// The model is cast to BaseGanttModel and told before each recording, so this path
        /// requires a model of that type. Each name is stored once.
        /// </summary>
        private void RecordLatestPropertyChange(string propName)
        {
            if (!this.Model.RecordLatestPropertyChanges || propName == "Times" || propName == GanttModelProperties.IsVisible || propName == GanttModelProperties.IsExpanded)
                return;

            ((BaseGanttModel)this.Model).OnBeforeRecordingPropChange(this);

            if (!LatestPropertyChanges.Contains(propName))
                LatestPropertyChanges.Add(propName);
        }

        LatestPropertyChangesList _latestPropertyChanges;
        public LatestPropertyChangesList LatestPropertyChanges
        {
            get { return _latestPropertyChanges; }
        }
        #endregion

        #region OnAdded/RemovedPredecessorDependency

        /// <summary>
        /// Only the successor side subscribes to the dependency's changes, so the predecessor
        /// string is rebuilt whenever that dependency is edited.
        /// </summary>
        public virtual void OnAddedPredecessorDependency(IActivityDependency dependency)
        {
            //if this is the successor activity, then update the string to match the new dependency and hook up to property change events top update the string as needed when the dependnecy changes.
            if (dependency.ToActivity == this)
            {
                dependency.PropertyChanged += new PropertyChangedEventHandler(dependency_PropertyChanged);
                UpdatePredecessorString();
            }
        }

        /// <summary>
        /// Unsubscribes unconditionally; removing a handler that was never attached leaves the
        /// event unchanged, and the string is rebuilt in either case.
        /// </summary>
        public virtual void OnRemovedPredecessorDependency(IActivityDependency dependency)
        {
            dependency.PropertyChanged -= new PropertyChangedEventHandler(dependency_PropertyChanged);
            UpdatePredecessorString();
        }

        void dependency_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdatePredecessorString();
        }

        /// <summary>
        /// The processingPredString flag, set from elsewhere in the assembly, suppresses rebuilding
        /// while it is true. Otherwise the string is built from all predecessors with the model's
        /// lag-unit setting.
        /// </summary>
        internal void UpdatePredecessorString()
        {
            if (this.processingPredString)
                return;

            IList<IActivityDependency> dependencies = this.Model.Dependencies.GetPredecessors(this);
            string predString = DataBoundGanttModel.ConstructPredecessorString(dependencies, this.Model.LagStringUnitsInHours);
            PredecessorIndexString = predString;
        }
        internal bool processingPredString = false;
        #endregion

        #region ShiftForward
        /// <summary>
        /// A summary whose times are auto-calculated moves by shifting each child inside one
        /// DelayUpdates scope, leaving its own times to the delayed summary update. Any other
        /// activity only moves later: a start of Wednesday shifted to Monday is left alone, while a
        /// shift to Friday stores the model's valid start time for that target and the current
        /// effort.
        /// </summary>
        public void ShiftForwardTo(DateTime startTime)
        {
            if (this.ChildActivities.Count > 0 && this.Model.AutoCalculateSummaryTaskTimes)
            {
                using (DelayUpdates delay = new DelayUpdates())
                {
                    //since the parent is autocalculated, the children have to be changed.
                    foreach (IActivity child in this.ChildActivities)
                    {
                        child.ShiftForwardTo(startTime);
                    }

                }
            }
            else
            {
                if (this.StartTime < startTime)
                {
                    DateTime newStartTime = this.Model.ConvertToValidStartTime(startTime, TimeSpan.Zero, Effort);
                    StartTime = newStartTime;
                }
            }
        }

        #endregion

        #region ToString
        /// <summary>
        /// For example, "Design; 3/4/2024/16hrs; ChildCount: 2 " for a two-child task with 16 hours
        /// of effort; the date part follows the current culture.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}; {1}/{2}hrs; ChildCount: {3} ", ActivityName, StartTime.ToShortDateString(), Effort.TotalHours, ChildActivities.Count);
        }
        #endregion

        #endregion


        #region PartialUpdate and TotalUpdate
        /// <summary>
        /// The tag comes from DelayUpdateUtil.TryDelayedUpdate. The assignments tag raises only the
        /// assignment and time notifications; any other string or null falls through to
        /// TotalUpdate.
        /// </summary>
        public virtual void PartialUpdate(object tag)
        {
            if ((string)tag == "AssignmentsCollectionChanged")
            {
                OnPropertyChanged(GanttModelProperties.Assignments);
                OnPropertyChanged(GanttModelProperties.EndTime);
                OnPropertyChanged(GanttModelProperties.Duration);
            }
            else TotalUpdate();
        }

        public virtual void TotalUpdate()
        {
            // Leaves and summaries that are not auto-calculated are untouched. A summary takes its
            // start from the children and their preferred start unless that is MinValue. If the
            // collection is recalculating, the start moved and the end already equals the
            // children's end, the EndTime setter would skip the equal value, so UpdateEndTime is
            // called directly to recompute the effort from the new start; otherwise the children's
            // end is assigned normally.
            if (ChildActivities.Count > 0 && this.Model.AutoCalculateSummaryTaskTimes)
            {
                DateTime oldST = StartTime;
                StartTime = ChildActivities.StartTime;

                if (ChildActivities.PreferredStartTime != DateTime.MinValue)
                    PreferredStartTime = ChildActivities.PreferredStartTime;

                if (ChildActivities.isRecalculatingTimes
                    && oldST != ChildActivities.StartTime
                    && EndTime != DateTime.MinValue
                    && EndTime == ChildActivities.EndTime)
                    UpdateEndTime(EndTime);
                else
                    EndTime = ChildActivities.EndTime;
            }
        }

        #endregion
    }
}
