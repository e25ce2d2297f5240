namespace MelleRa.Windows.Controls.Gantt.Model {
	using MelleRa.Windows.Controls.Gantt.Utils;
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The BaseGanttProject defines an MVVM container for the Gantt configuration.
    /// </summary>
    public abstract class BaseGanttModel : IGanttModel, System.Collections.IEnumerable, IDisposable, INotifyPropertyChanged {
        private ActivitiesCollection _actitivites; 
        private DependenciesCollection _dependencies;
        private GanttResourcesCollection _resources;
        private Dictionary<int, IActivity> _dictActivityById;

        /// <summary>
        /// Allows the application (paren app ) using the Gantt
        /// to specify a new start time for an activity
        /// </summary>
        public EventHandler<BeforeStartTimeChangingEventArgs> BeforeStartTimeChanging;

        /// <summary>
        /// Allows the application (parent app) using the Gantt
        /// to specify a new effort for an activity
        /// </summary>
        public EventHandler<BeforeEffortChangingEventArgs> BeforeEffortChanging;

        Dictionary<string, bool> _depTestResults;
        Dictionary<string, bool> _depInParents;

		#region Events

        private Model.ShouldEnforceDependencyConstraintsHandler ShouldEnforceDependencyConstraints;
        private ProvideDefaultWBSIDHandler ProvideDefaultWBSIDHandler;
        private NewActivityAddedEventHandler NewActivityAddedEventHandler;
        private ActivityEventHandler ActivityRemovedEventHandler;

		WorkTimeSchedule _schedule;
        
		#endregion // Events

		#region PropertyChanged Event

        PropertyChangedEventHandler PropertyChangedEventHandler;
		#endregion

		#region Constructors
		/// <summary>
		/// Constructs a new Gantt Project
		/// </summary>
		/// <param name="schedule">The schedule used by the Gantt Project</param>
		/// <param name="handler">A handler that points to a user implemented method that specifies
        /// if the dependency should be enforced for a task or not</param>
        /// <param name="wbsIDHandler">A handled that provides a default WBS ID to be used when a new activity is added</param>
        public BaseGanttModel(WorkTimeSchedule schedule,
            ShouldEnforceDependencyConstraintsHandler handler,
            ProvideDefaultWBSIDHandler wbsIDHandler)
        {
            this.ValidateDependencySetting = true;
            this.EnforceDependencyConstraints = true;
            this.AutoCalculateSummaryTaskTimes = true;
            this.CanShiftInProgressTasks = true;
            this.AdjustDurationOnAssignment = true;
            LagStringUnitsInHours = 1;

			RecordLatestPropertyChanges = false;

            _dictActivityById = new Dictionary<int, IActivity>();

            _actitivites = CreateActivitiesCollection();
            _dependencies = new DependenciesCollection();
            _resources = new GanttResourcesCollection();
            _actitivites.ChildCollectionChanged +=
                new NotifyCollectionChangedEventHandler(actitivites_ChildCollectionChanged);
            _actitivites.CollectionChanged +=
                new NotifyCollectionChangedEventHandler(actitivites_ChildCollectionChanged);
            _dependencies.CollectionChanged +=
                new NotifyCollectionChangedEventHandler(_dependencies_CollectionChanged);
            this.WorkTimeSchedule = schedule;
            if (handler != null)
                this.ShouldEnforceDependencyConstraints += handler;
            if (wbsIDHandler != null)
                this.ProvideDefaultWBSID += wbsIDHandler;
        }

        public bool RecordLatestPropertyChanges {
            get { return _recording; }
            set { _recording = value; }
        }

		#endregion // Constructors

		#region Dispose

        /// <summary>
        /// Disposes all activities part of the model.
        /// </summary>
        public void Dispose() {
            foreach (IActivity activity in AllActivities) {
                activity.Dispose();
            }
            _dictActivityById = null;
            _actitivites.ChildCollectionChanged -= new NotifyCollectionChangedEventHandler(actitivites_ChildCollectionChanged);
            _actitivites.CollectionChanged -= new NotifyCollectionChangedEventHandler(actitivites_ChildCollectionChanged); 

            _actitivites = null;
            _dependencies = null;
            _resources = null;
        }

        #endregion // Dispose

        #region Dependency Collection Changed

        void _dependencies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.OldItems != null) {
                foreach (object item in e.OldItems) {
                    IActivityDependency dep = (IActivityDependency)item;
                    dep.ToActivity.OnRemovedPredecessorDependency(dep);
                }
            }
            if (e.NewItems != null) {
                foreach (object item in e.NewItems) {
                    IActivityDependency dep = (IActivityDependency)item;
                    dep.ToActivity.OnAddedPredecessorDependency(dep);
                }
            }
        }
        #endregion // Dependency Collection Changed

        #region Public Properties
        /// <summary>
        /// If individual task adjustment by resources is enabled
        /// this controls whether the appropriate adjustments are automatically
        /// made 
        /// </summary>
        public bool AdjustDurationOnAssignment {
            get;
            set;
        }

        /// <summary>
        /// Determines if summary task's start and end times are automatically
        /// calculated.
        /// </summary>
        public bool AutoCalculateSummaryTaskTimes {
            get;
            set;
        }

        /// <summary>
        /// Determines if in progress tasks should be allowed to be shifted
        /// when their predecessors are shifted.
        /// </summary>
        public bool CanShiftInProgressTasks {
            get;
            set;
        }

        /// <summary>
        /// Determines if dependency constraints should be enforced when 
        /// a predecessor task's start and end times cause the
        /// successor task's start and end times to violate the dependency type.
        /// </summary>
        /// <remarks>
        /// Dependency constraints are always enforced when task's start and 
        /// end times are set on the UI. In custom apps (a client of this class), 
        /// this flag controls whether to enforce dependency-related adjustments 
        /// on a successor task when its predecessor task is changed and the 
        /// predecessor task's new start and end times affect the task 
        /// adversely enough to violate the dependency type.
        /// </remarks>
        public bool EnforceDependencyConstraints {
            get;
            set;
        }

        /// <summary>
        /// Determines if newly added dependencues and those that have
        /// changed should be validated to make sure they are valid
        /// dependency settings without causing circular references
        /// </summary>
        public bool ValidateDependencySetting {
            get;
            set;
        }

        /// <summary>
        /// Diagram does not have an explicit 'Lag' string - it is a part of the dependency strings, 
        /// like FS+2d. In this case, the margin for error introduced can be high. To prevent too much
        /// error, dependency strings, if they have lag strings, should always specify the time
        /// unit, like h.
        /// </summary>
        public double LagStringUnitsInHours { get; set; }

        #endregion // PublicProperties

        #region Public Methods
        /// <summary>
        /// Gets the activity by the specified ID.
        /// </summary>
        /// <value></value>
        public IActivity this[int id] {
            get {
                // This returns null for an unknown ID instead of throwing.
                return (_dictActivityById.ContainsKey(id)) ? _dictActivityById[id] : null;
            }
        }

        /// <summary>
        /// List of all activities.
        /// </summary>
        /// <value>The all activities.</value>
        public IActivity[] AllActivities {
            get {
                IActivity[] all = new IActivity[ActivitiesCount];
                _dictActivityById.Values.CopyTo(all, 0);
                return all;
            }
        }

        /// <summary>
        /// Gets the activities count.
        /// </summary>
        /// <value>The activities count.</value>
        public int ActivitiesCount {
            get {
                return _dictActivityById.Count;
            }
        }

        /// <summary>
        /// Creates the activities collection.
        /// </summary>
        /// <returns></returns>
        protected virtual ActivitiesCollection CreateActivitiesCollection() {
            return new ActivitiesCollection(null, this);
        }

		/// <summary>
		/// Returns the list of critical activities.
		/// </summary>
		/// <param name="timeBuffer">Buffer time.</param>
		/// <returns></returns>
        public List<IActivity> GetCriticalActivities(TimeSpan timeBuffer) {
            DateTime end = DateTime.MinValue;
            IActivity[] all = AllActivities;
            foreach (IActivity activity in all) {
                if (activity.EndTime > end) {
                    end = activity.EndTime;
                }
            }
			List<IActivity> activities = new List<IActivity>();
            foreach (IActivity activity in all) {
                // All tasks are measured against the latest end time found in the model.
                if (activity.IsCritical(end, timeBuffer, null)) {
                    activities.Add(activity);
                }
            }
            return activities;
        }

        /// <summary>
        /// Gets the list of predecessors of an activity.
        /// </summary>
        /// <param name="activity">The activity.</param>
        /// <returns></returns>
        protected List<IActivity> GetPredecessorsHierarchy(IActivity activity)
        {
	        List<IActivity> list = new List<IActivity>();
	        foreach (IActivityDependency dCurrent in Dependencies.GetPredecessors(activity))
	        {
		        AddActivityHierarchyToList(list, dCurrent.FromActivity);
	        }
	        return list;
        }

        private static void AddActivityHierarchyToList(List<IActivity> list, IActivity activity)
        {
	        if (activity.ChildActivities.Count == 0)
	        {
		        if (list.Contains(activity) == false)
		        {
        			list.Add(activity);
		        }
	        }
	        else
	        {
		        foreach (IActivity child in activity.ChildActivities)
		        {
			        AddActivityHierarchyToList(list, child);
		        }
	        }
        }

        /// <summary>
        /// Gets the resources dictionary.
		/// Resoruce-AllocationUnits dictionary.
        /// </summary>
        /// <param name="activity">The activity.</param>
        /// <returns></returns>
        protected static Dictionary<IGanttResource, double> GetResourcesDictionary(IActivity activity)
        {
	        Dictionary<IGanttResource, double> dictionary = new Dictionary<IGanttResource, double>();
	        foreach (ResourceAssignment at in activity.Assignments)
	        {
		        dictionary.Add(at.Resource, at.AllocationUnits);
	        }
	        return dictionary;
        }

		/// <summary>
		/// Levels all resources.
		/// </summary>
		/// <param name="includeCompletingTasks">Determines if in-progress or completed tasks can be shifted.</param>
		/// <param name="start">Start time for the leveling process.</param>
		public virtual void LevelResources(bool includeCompletingTasks, DateTime start) {
			// Leveling works in rounds. In each round only leaf tasks with assignments whose leaf
			// predecessors have already been leveled in that same round get placed. Tasks placed
			// in a round are dropped from the pending set. The loop stops when a round places
			// nothing, so tasks caught in a predecessor loop keep their times.
			if (AllActivities.Length > 0) {

				Dictionary<IActivity, List<IActivity>> listPreds = new Dictionary<IActivity, List<IActivity>>();
				Dictionary<IActivity, Dictionary<IGanttResource, double>> dictResources = new Dictionary<IActivity, Dictionary<IGanttResource, double>>();
				foreach (IActivity activity in AllActivities) {
					if ((activity.ChildActivities.Count == 0)
						&& ((activity.Assignments != null) && (activity.Assignments.Count != 0))) {
						listPreds.Add(activity, GetPredecessorsHierarchy(activity));
						dictResources.Add(activity, GetResourcesDictionary(activity));
					}
				}
				// Per resource, this maps a combined allocation level, in percent, to the latest
				// time that level stays in use. For example, {50: 10:00, 80: 12:00} means 80 units
				// are busy until 12:00.
				Dictionary<object, Dictionary<double, DateTime>> resourceUsage = new Dictionary<object, Dictionary<double, DateTime>>();
				int pendingCount = listPreds.Count;
				while (pendingCount > 0) {
					List<IActivity> leveled = new List<IActivity>();
					foreach (IActivity activity in listPreds.Keys) {
						bool canLevel = true;
						foreach (IActivity predecessor in listPreds[activity]) {
							// A predecessor holds back this task only while it is still pending
							// and was not leveled earlier in this same pass. Predecessors without
							// assignments are never in listPreds, so they never block.
							if (listPreds.ContainsKey(predecessor) && (leveled.Contains(predecessor) == false)) {
								canLevel = false;
								break;
							}
						}
						if (canLevel) {
							DateTime newStart = start;
							Dictionary<IGanttResource, double> resources = dictResources[activity];
							foreach (IGanttResource resource in resources.Keys) {
								double units = resources[resource];
								if (resourceUsage.ContainsKey(resource)) {
									double resourceCapacity = this.GetResourceCapacity(resource);
									Dictionary<double, DateTime> usage = resourceUsage[resource];
									// Every usage level that would push the resource past its
									// capacity when this task's units are added moves the start to
									// that level's end time. For example, with capacity 100,
									// existing {60: 14:00} and 50 new units, 110 > 100, so the
									// start moves to 14:00.
									foreach (double usedUnits in usage.Keys) {
										if ((usedUnits + units) > resourceCapacity) {
											DateTime usedUntil = usage[usedUnits];
											if (usedUntil > newStart) {
												newStart = usedUntil;
											}
										}
									}
								}
							}
							// Tasks with progress are moved only when includeCompletingTasks is
							// set. PreferredStartTime is set first so later preferred-start passes
							// keep the leveled time.
							if ((includeCompletingTasks || (activity.ProgressPercent == 0.0))
								&& (newStart != activity.StartTime)) {
								activity.PreferredStartTime = newStart;
								activity.StartTime = newStart;
							}
							foreach (IGanttResource resource in resources.Keys) {
								double units = resources[resource];
								if (resourceUsage.ContainsKey(resource) == false) {
									resourceUsage.Add(resource, new Dictionary<double, DateTime>());
								}
								Dictionary<double, DateTime> usage = resourceUsage[resource];
								Dictionary<double, DateTime> newUsage = new Dictionary<double, DateTime>();
								// With AdjustDurationOnAssignment, the usage end comes from this
								// resource's own share of the effort and its schedule. Otherwise
								// it is the task's end time.
								DateTime assignmentEnd = AdjustDurationOnAssignment ?
									GetEndTimeForAssignmentInActivity(activity, activity.Effort, activity.Assignments.GetAssignmentForResource(resource), WorkTimeSchedule) :
									activity.EndTime;
								newUsage.Add(units, assignmentEnd);
								// Each earlier level still active after newStart gets stacked with
								// this task's units, up to whichever ends first. For example,
								// existing {60: 14:00} and this task with 30 units ending at 12:00
								// gives {90: 12:00}.
								foreach (double usedUnits in usage.Keys) {
									DateTime usedUntil = usage[usedUnits];
									if (usedUntil > newStart) {
										if (usedUntil < assignmentEnd) {
											// Dictionary.Add throws if two existing levels plus
											// units land on the same key, or if a sum equals the
											// task's own units key. This happens when existing
											// levels include 0.
											newUsage.Add(usedUnits + units, usedUntil);
										} else {
											newUsage.Add(usedUnits + units, assignmentEnd);
										}
									}
								}
								foreach (double combinedUnits in newUsage.Keys) {
									DateTime usedUntil = newUsage[combinedUnits];
									// A level already present is only ever extended, never
									// shortened.
									if (usage.ContainsKey(combinedUnits) == false) {
										usage.Add(combinedUnits, usedUntil);
									} else if (usedUntil > usage[combinedUnits]) {
										usage[combinedUnits] = usedUntil;
									}
								}
							}
							leveled.Add(activity);
						}
					}
					foreach (IActivity activity in leveled) {
						listPreds.Remove(activity);
					}
					// If nothing was leveled this round, the remaining tasks depend on each other
					// or on something that can never clear, so another round would loop forever.
					if (listPreds.Count == pendingCount) {
						break;
					}
					pendingCount = listPreds.Count;
				}
			}
		}

        private double GetResourceCapacity(IGanttResource resource) {
            if (ResourceCapacityProvider != null)
                return ResourceCapacityProvider(resource);
            return 100;
        }

        /// <summary>
        /// This delegate method is called when the LevelResources needs to calculate the
        /// maximum capacity of a given resource.
        /// </summary>
        public ResourceCapacityProviderDelegate ResourceCapacityProvider { get; set; }

        /// <summary>
        /// This method attempts to look for activities that have resources that are 
        /// assigned to multiple activities in the same time period. If there exist
        /// activities that are assigned to the same resource for some period, this
        /// method returns those activities. 
        /// The model could have more than one set of activities with conflicting assignments. Only
        /// the last set may not be returned by this method because resource capacity is not
        /// accounted for by this method - the method simply identifies resource usages
        /// that look conflicting becaause different activities (even summary tasks) use 
        /// that resource during some interval. 
        /// </summary>
        /// <remarks>
        /// Note that capacity is not taken into account when figuring out if resources in
        /// activities are used in conflicting intervals. 
        /// </remarks>
        public virtual List<IActivity> GetActivitiesWithConflictingAssignments() {
            List<IActivity> activities = new List<IActivity>();
            if (AllActivities.Length > 0) {

                Dictionary<IGanttResource, List<IActivity>> dictResourceActivities = new Dictionary<IGanttResource, List<IActivity>>();
                // process all activities that have resource assignments
                // put resource assignment data into a simpler data strucutre dictionary
                foreach (IActivity activity in AllActivities) {
                    bool acceptActivity = (activity.ChildActivities.Count == 0)
                                            && ((activity.Assignments != null) && (activity.Assignments.Count != 0));
                    if (acceptActivity) {
                        foreach (ResourceAssignment assignment in activity.Assignments) {
                            if (!dictResourceActivities.ContainsKey(assignment.Resource))
                                dictResourceActivities[assignment.Resource] = new List<IActivity>();
                            dictResourceActivities[assignment.Resource].Add(activity);
                        }
                    }
                }

                foreach (IGanttResource resource in dictResourceActivities.Keys) {
                    List<IActivity> acts = dictResourceActivities[resource];

                    int i = 0;
                    while (i < acts.Count - 1) {
                        bool duplicatesFound = false;
                        IActivity activity = acts[i];
                        TimePeriod time = new TimePeriod(activity.StartTime, activity.EndTime);
                        for (int j = i + 1; j < acts.Count; ) {
                            IActivity nextActivity = acts[j];
                            TimePeriod nextTime = new TimePeriod(nextActivity.StartTime, nextActivity.EndTime);
                            TimePeriod? intersection = time.Intersect(nextTime);
                            if (intersection.HasValue && intersection.Value.Duration > TimeSpan.Zero) {
                                duplicatesFound = true;
                                activities.Add(nextActivity);
                                acts.RemoveAt(j);
                            } else
                                ++j;
                        }

                        // if duplicates found, add the current activity to the list above and remove it so
                        // we can continue.
                        if (duplicatesFound) {
                            activities.Add(activity);
                            acts.RemoveAt(i);
                        } else
                            ++i;
                    }
                }
            }

            return activities;
        }

        #region Time Unit Conversions and Task-Resource Specific COnversions

		/// <summary>
		/// Converts the given start and end times to valid times.
		/// </summary>
		/// <param name="start">The start.</param>
		/// <param name="effort">The effort.</param>
		/// <param name="schedule">Schedule.</param>
		/// <param name="adjustedStart">The adjusted start.</param>
		/// <param name="adjustedEnd">The adjusted end.</param>
		public void ConvertToValidTimes(DateTime start, TimeSpan effort, WorkTimeSchedule schedule, ref DateTime adjustedStart, ref DateTime adjustedEnd) {
			adjustedStart = start;
			adjustedStart = AdjustStartTime(adjustedStart, effort);
			adjustedEnd = ComputeEndTime(adjustedStart, effort, (schedule != null) ? schedule : WorkTimeSchedule);
		}

		/// <summary>
		/// Converts the start time to a valid time.
		/// </summary>
		/// <param name="startTime">The start time.</param>
		/// <param name="optionalLag">The optional lag.</param>
		/// <param name="effort">Effort.</param>
		/// <returns></returns>
        public DateTime ConvertToValidStartTime(DateTime startTime, TimeSpan optionalLag,
            TimeSpan effort) {
            // A lag always runs through the lag-adding path, even for milestones.
            if ((optionalLag == TimeSpan.Zero) && (ApplyMilestoneExceptionToStartTime(startTime, effort, WorkTimeSchedule)))
                return startTime;
            return TimeComputingUtils.AddLagToStartTime(startTime, optionalLag, WorkTimeSchedule);
        }

		/// <summary>
		/// Applies the "milestone" exceptions to the given start time.
		/// </summary>
		/// <param name="startTime">The start time.</param>
		/// <param name="effort">The effort.</param>
		/// <param name="schedule">The schedule.</param>
		/// <returns></returns>
        internal static bool ApplyMilestoneExceptionToStartTime(DateTime startTime, TimeSpan effort, WorkTimeSchedule schedule) {
            // A zero-effort task that already falls on working time under the schedule keeps its
            // exact time instead of being moved to the next working time. With no schedule, every
            // milestone qualifies.
            if (effort == TimeSpan.Zero) { // milestone!
                // compute the actual start time following the start time - this should be
                // on a working day. If so, no need to adjust it
                DateTime proposedStart = (schedule == null) ? startTime : schedule.GetStart(startTime, TimeSpan.Zero);
                if (proposedStart == startTime)
                    return true;
            }
            return false;
        }

		/// <summary>
		/// Computes the end time.
		/// </summary>
		/// <param name="start">The start.</param>
		/// <param name="effort">The effort.</param>
		/// <param name="schedule">The schedule.</param>
		/// <returns></returns>
        public static DateTime ComputeEndTime(DateTime start, TimeSpan effort,
            WorkTimeSchedule schedule) {
            if ((effort == TimeSpan.Zero) && (ApplyMilestoneExceptionToStartTime(start, TimeSpan.Zero, schedule)))
                return start;
            if (schedule == null)
                return start + effort;
            return schedule.GetEnd(start, effort);
        }

		/// <summary>
		/// Computes the start time.
		/// </summary>
		/// <param name="end">The end.</param>
		/// <param name="effort">The effort.</param>
		/// <param name="schedule">The schedule.</param>
		/// <returns></returns>
        public static DateTime ComputeStartTime(DateTime end, TimeSpan effort,
            WorkTimeSchedule schedule) {
            if (schedule == null)
                return end - effort;
            return schedule.GetStart(end, effort);
        }

        /// <summary>
        /// Calculates the new end time, after setting the Time values of the task. 
        /// In a scenario where the resource influences the duration, the calculation
        /// of end time is the time when all the assigned resources would have completed
        /// their assignments.
        /// 
        /// If the resources are using a specific schedule, the calculation is based on this 
        /// additional resource specific schedule when determining the number of 
        /// working days from the start date/time to compute the end date/time. If
        /// task does not have any resource assignments, the default schedule
        /// from the Model if used.
        /// </summary>
        /// <param name="activity">The IActivity object</param>
        /// <returns></returns>
        public DateTime ComputeEndTime(IActivity activity) {
            return ComputeEndTime(activity, WorkTimeSchedule, AdjustDurationOnAssignment, AutoCalculateSummaryTaskTimes);
		}

		/// <summary>
		/// Computes the end time.
		/// </summary>
		/// <param name="activity">The activity.</param>
		/// <param name="schedule">The schedule.</param>
		/// <param name="adjustDurationOnAssignment">if set to <c>true</c> [adjust duration on assignment].</param>
		/// <param name="autoCalculateSummaryTaskTimes">if set to <c>true</c> [auto calculate summary task times].</param>
		/// <returns></returns>
        internal static DateTime ComputeEndTime(IActivity activity, WorkTimeSchedule schedule,
			bool adjustDurationOnAssignment, bool autoCalculateSummaryTaskTimes) {
			return ComputeEndTime(activity, activity.Effort, schedule, adjustDurationOnAssignment, autoCalculateSummaryTaskTimes);
        }

		/// <summary>
		/// Computes the end time.
		/// </summary>
		/// <param name="activity">The activity.</param>
		/// <param name="forEffort">For effort.</param>
		/// <param name="schedule">The schedule.</param>
		/// <param name="adjustDurationOnAssignment">if set to <c>true</c> [adjust duration on assignment].</param>
		/// <param name="autoCalculateSummaryTaskTimes">if set to <c>true</c> [auto calculate summary task times].</param>
		/// <returns></returns>
        internal static DateTime ComputeEndTime(IActivity activity, TimeSpan forEffort,
            WorkTimeSchedule schedule, bool adjustDurationOnAssignment, bool autoCalculateSummaryTaskTimes) {
            // With auto-calculation on, a summary's end is its children's end, and its own effort
            // is ignored.
            if ((activity.ChildActivities.Count > 0) && (autoCalculateSummaryTaskTimes))
                return activity.ChildActivities.EndTime;
            else if (!adjustDurationOnAssignment || (activity.Assignments.Count == 0))
                return ComputeEndTime(activity.StartTime, forEffort,
                      (activity.Schedule == null) ? schedule : activity.Schedule);
            else {
                // With several assignments, the task ends when the last resource finishes.
                DateTime endTime = DateTime.MinValue;
                foreach (ResourceAssignment assignment in activity.Assignments) {
                    DateTime end = GetEndTimeForAssignmentInActivity(activity, forEffort, assignment, 
                        (activity.Schedule == null) ? schedule : activity.Schedule);
                    if (end > endTime)
                        endTime = end;
                }

                return endTime;
            }
        }

		/// <summary>
		/// Gets the end time for the specified assignment in the activity.
		/// </summary>
		/// <param name="activity">The activity.</param>
		/// <param name="forEffort">For effort.</param>
		/// <param name="assgn">The assgn.</param>
		/// <param name="prjSchedule">The schedule.</param>
		/// <returns></returns>
        public static DateTime GetEndTimeForAssignmentInActivity(IActivity activity, TimeSpan forEffort, ResourceAssignment assgn, 
            WorkTimeSchedule prjSchedule) {
            if (forEffort == TimeSpan.Zero)
                return activity.StartTime;

            // The effort is split evenly across assignments, then stretched by the inverse of the
            // allocation. For example, 8h effort, 2 assignments and 50% units gives 4h * (100/50)
            // = 8h of working time for this resource. AllocationUnits of 0 gives an infinite
            // value.
            double assgnMillis = forEffort.Ticks / (double)activity.Assignments.Count;
            assgnMillis *= (100 / assgn.AllocationUnits);

			// The resource's own schedule takes precedence over the passed schedule. With neither,
			// plain elapsed time is added.
			WorkTimeSchedule schedule = (assgn.Resource.Schedule == null) ? prjSchedule : assgn.Resource.Schedule;
            if (schedule != null) 
                return schedule.GetEnd(activity.StartTime, 
                    TimeSpan.FromTicks((long)assgnMillis));
            else
                return activity.StartTime + TimeSpan.FromTicks((long)assgnMillis);
        }

		/// <summary>
		/// Computes the effort.
		/// This method is used to figure out what to set 
		/// Effort based on the number of work days required to complete the task?
		/// StartDate and WorkDays
		/// </summary>
		/// <param name="activity">The activity.</param>
		/// <param name="suggestedEndTime">S end time.</param>
		/// <returns></returns>
        public TimeSpan ComputeEffort(IActivity activity, DateTime suggestedEndTime) {
            DateTime start = activity.StartTime;
            if ((start == DateTime.MinValue) || (start == DateTime.MaxValue))
                return TimeSpan.Zero;

            WorkTimeSchedule schedule = activity.Schedule != null ? activity.Schedule : WorkTimeSchedule;
            // Summary tasks, tasks without assignments, and the non-adjusting mode all use the
            // single schedule's working time between start and suggested end.
            if (!AdjustDurationOnAssignment || (activity.Assignments.Count == 0) || (activity.ChildActivities.Count > 0)) {
                return (schedule == null) ? suggestedEndTime - start :
                        schedule.GetEffort(start, suggestedEndTime);
            }

            // Each resource's available effort is its working time scaled by its allocation. The
            // smallest of these, times the assignment count, is returned, so the slowest resource
            // limits the effort. For example, 8h and 8h at 100% and 50% gives min(8h, 4h) * 2 =
            // 8h.
            TimeSpan maxEffort = TimeSpan.MaxValue;
            
            foreach (ResourceAssignment assignment in activity.Assignments) {
                WorkTimeSchedule resourceSchedule = assignment.Resource.Schedule == null ? schedule : assignment.Resource.Schedule;
                TimeSpan resEffort = TimeSpan.MinValue;
                if (resourceSchedule != null) {
                    resEffort = resourceSchedule.GetEffort(start, suggestedEndTime);
                    resEffort = TimeSpan.FromTicks((long)(resEffort.Ticks * (assignment.AllocationUnits / 100)));
                }
                else
                    resEffort = suggestedEndTime - start;

                if (resEffort < maxEffort)
                    maxEffort = resEffort;
            }

            return TimeSpan.FromTicks(maxEffort.Ticks * activity.Assignments.Count);
        }

		/// <summary>
		/// Adjusts the effort that's about to be set on the given activity.
		/// </summary>
		/// <param name="activity">The activity.</param>
		/// <param name="newEffort">The new effort.</param>
		/// <returns></returns>
        public TimeSpan AdjustEffort(IActivity activity, TimeSpan newEffort) {
			return OnBeforeEffortChanging(activity, newEffort);
        }

		/// <summary>
		/// Called when [before effort changing].
		/// </summary>
		/// <param name="activity">The activity.</param>
		/// <param name="newEffort">The new effort.</param>
		/// <returns></returns>
		protected virtual TimeSpan OnBeforeEffortChanging(IActivity activity, TimeSpan newEffort) {
			if (BeforeEffortChanging != null) {
				BeforeEffortChangingEventArgs e = new BeforeEffortChangingEventArgs(activity, newEffort);
				BeforeEffortChanging.Invoke(this, e);
				return e.NewEffort;
			} else
				return newEffort;
		}

		/// <summary>
		/// Converts the duration to effort.
		/// </summary>
		/// <param name="duration">The duration.</param>
		/// <param name="activity">The activity.</param>
		/// <returns></returns>
        public TimeSpan ConvertDurationToEffort(TimeSpan duration, IActivity activity) {
            if (!AdjustDurationOnAssignment || (activity.Assignments.Count == 0))
                return duration;

            double assignmentUnit = 0;

            foreach (ResourceAssignment item in activity.Assignments)
                assignmentUnit += item.AllocationUnits;

            // Duration becomes effort scaled by the total allocation. For example, 4h with 100% +
            // 50% gives ceil(4h * 1.5) = 6h. This is the inverse of ConvertEffortToDuration.
            long durationTicks = (long)Math.Ceiling(duration.Ticks * (assignmentUnit / 100));
            return TimeSpan.FromTicks(durationTicks);
        }

		/// <summary>
		/// Computes the duration.
		/// </summary>
		/// <param name="activity">The activity.</param>
		/// <returns></returns>
        public TimeSpan ComputeDuration(IActivity activity) {
            return ComputeDuration(activity, activity.Effort, AdjustDurationOnAssignment);
        }

		/// <summary>
		/// Computes the duration.
		/// </summary>
		/// <param name="activity">The activity.</param>
		/// <param name="forEffort">For effort.</param>
		/// <param name="adjustDurationOnAssignment">if set to <c>true</c> [adjust duration on assignment].</param>
		/// <returns></returns>
        internal static TimeSpan ComputeDuration(IActivity activity, TimeSpan forEffort, bool adjustDurationOnAssignment) {
            if (!adjustDurationOnAssignment || (activity.Assignments.Count == 0))
                return forEffort;

            bool hasCustomResSchedules = false;
            return ConvertEffortToDuration(activity, forEffort, adjustDurationOnAssignment,
                        ref hasCustomResSchedules);
        }

		/// <summary>
		/// Converts the effort to duration.
		/// </summary>
		/// <param name="activity">The activity.</param>
		/// <param name="effort">The effort.</param>
		/// <param name="adjustDurationOnAssignment">if set to <c>true</c> [adjust duration on assignment].</param>
		/// <returns></returns>
        protected TimeSpan ConvertEffortToDuration(IActivity activity, TimeSpan effort, 
            bool adjustDurationOnAssignment) {
            bool hasCustomResSchedules = false;
            return ConvertEffortToDuration(activity, effort, adjustDurationOnAssignment,
                        ref hasCustomResSchedules);
        }

		/// <summary>
		/// Converts the effort to duration.
		/// </summary>
		/// <param name="activity">The activity.</param>
		/// <param name="effort">The effort.</param>
		/// <param name="adjustDurationOnAssignment">if set to <c>true</c> [adjust duration on assignment].</param>
		/// <param name="hasCustomResSchedules">if set to <c>true</c> [has custom res schedules].</param>
		/// <returns></returns>
        internal static TimeSpan ConvertEffortToDuration(IActivity activity, TimeSpan effort, 
            bool adjustDurationOnAssignment, ref bool hasCustomResSchedules) {
            if (!adjustDurationOnAssignment || (activity.Assignments.Count == 0))
                return effort;

            double assignmentUnit = 0;

            foreach (ResourceAssignment item in activity.Assignments) {
                assignmentUnit += item.AllocationUnits;
                if (item.Resource.Schedule != null)
                    hasCustomResSchedules = true;
            }

            double ticks = effort.Ticks;
            // Effort is divided by the total allocation fraction. For example, 6h at a combined
            // 150% gives 4h. Rounding is up to whole ticks. A total of 0 units divides by zero and
            // gives an infinite double before the cast.
            long durationTicks = (long)Math.Ceiling(ticks / (assignmentUnit / 100));
            return TimeSpan.FromTicks(durationTicks);
        }

		/// <summary>
		/// Gets the start time assuming the duration is 0 and end time is the given end time.
		/// </summary>
		/// <param name="endTime">The end time.</param>
		/// <param name="effort">The effort.</param>
		/// <returns></returns>
        public DateTime GetStart(DateTime endTime, TimeSpan effort) {
            if (WorkTimeSchedule == null)
                return endTime - effort;

            return WorkTimeSchedule.GetStart(endTime, effort);
        }

		/// <summary>
		/// Adjusts the start time.
		/// </summary>
		/// <param name="activity">The activity.</param>
		/// <param name="startTime">The suggested start time.</param>
		/// <returns></returns>
        public DateTime AdjustStartTime(IActivity activity, DateTime startTime) {
			bool handledCustomResourceScheduling = false;
            // Only assignments whose resource has its own schedule take part. The earliest start
            // any of them allows wins.
            if (AdjustDurationOnAssignment && (activity.Assignments.Count > 0)) {
                DateTime earliestStart = DateTime.MaxValue;

                foreach (ResourceAssignment assignment in activity.Assignments) {
					if (assignment.Resource.Schedule == null)
						continue;
		            DateTime newStart = AdjustStartTime(startTime, activity.Effort, assignment.Resource.Schedule);
                    // ask each resource what the new start time is and pick the earliest time
                    // as the final start time.
					if (earliestStart > newStart)
						earliestStart = newStart;
					handledCustomResourceScheduling = true; // atleast one resource has a schedule
                }
				if (handledCustomResourceScheduling)
					startTime = earliestStart;
            }

			// When no resource schedule applied, the activity schedule, then the model schedule,
			// decides. Summary tasks are skipped when their times come from their children.
			if (!handledCustomResourceScheduling && ((activity.ChildActivities.Count == 0) || (!AutoCalculateSummaryTaskTimes))) {
				if (activity.Schedule != null) // activity-specific schedule overrides all
					startTime = AdjustStartTime(startTime, activity.Effort, activity.Schedule);
				else
					startTime = AdjustStartTime(startTime, activity.Effort);
			}

			// The host application gets the final say through BeforeStartTimeChanging, even after
			// schedule adjustment.
			return OnBeforeStartTimeChanging(activity, startTime);
        }

		/// <summary>
		/// Called when [before start time changing].
		/// </summary>
		/// <param name="activity">The activity.</param>
		/// <param name="startTime">The start time.</param>
		/// <returns></returns>
		protected virtual DateTime OnBeforeStartTimeChanging(IActivity activity, DateTime startTime) {
			if (BeforeStartTimeChanging != null) {
				BeforeStartTimeChangingEventArgs e = new BeforeStartTimeChangingEventArgs(activity, startTime);
				BeforeStartTimeChanging.Invoke(this, e);
				return e.NewStartTime;
			} else
				return startTime;
		}

		/// <summary>
		/// Adjusts the start time time to model's default schedule.
		/// </summary>
		/// <param name="startTime">The suggested start time.</param>
		/// <param name="effort">The effort.</param>
		/// <returns></returns>
        public DateTime AdjustStartTime(DateTime startTime, TimeSpan effort) {
            return AdjustStartTime(startTime, effort, WorkTimeSchedule);
        }

		/// <summary>
		/// Adjusts the start time to next working time based on the schedule.
		/// </summary>
		/// <param name="startTime">The suggested start time.</param>
		/// <param name="effort">The effort.</param>
		/// <param name="schedule">The schedule.</param>
		/// <returns></returns>
        public static DateTime AdjustStartTime(DateTime startTime, TimeSpan effort, WorkTimeSchedule schedule) {
            // MinValue and MaxValue act as "not set" and are passed through unchanged, so the
            // schedule never sees out-of-range values.
            if ((startTime == DateTime.MinValue) || (startTime == DateTime.MaxValue)) {
                return startTime;
            } else if (ApplyMilestoneExceptionToStartTime(startTime, effort, schedule))
                return startTime;

            return (schedule == null) ? startTime :
                    schedule.ConvertToNextWorkingTime(startTime);
        }

		/// <summary>
		/// Adjusts the end time to the given schedule's previous working time.
		/// </summary>
		/// <param name="endTime">The end time.</param>
		/// <param name="schedule">The schedule.</param>
		/// <returns></returns>
        public static DateTime AdjustEndTime(DateTime endTime, WorkTimeSchedule schedule) {
            if ((endTime == DateTime.MinValue) || (endTime == DateTime.MaxValue)) {
                return endTime;                
            }

			return (schedule == null) ? endTime :
					schedule.ConverToPreviousWorkingTime(endTime);
        }

    	#endregion // Time Unit COnversions and Task-Resource Specific COnversions


		#endregion // PublicMethods

		#region Event Handlers 

        /// <summary>
        /// This handles both root collection changes and child collection changes. The sender is
        /// the parent activity only for child changes.
        /// </summary>
        private void actitivites_ChildCollectionChanged(object sender, 
            NotifyCollectionChangedEventArgs e) {
            IActivity parent = sender as IActivity;
            if (e.OldItems != null) {
                foreach (object item in e.OldItems) {
                    IActivity activity = (IActivity)item;
                    RecursivelyUnRegisterActivities(activity);
                }
            }
            if (e.NewItems != null) {
                foreach (object item in e.NewItems) {
                    IActivity activity = (IActivity)item;
                    if (parent != null) {
                        // A task that becomes a child may not keep a link to its new parent. Such
                        // links are removed before the task and its subtree are indexed by ID.
                        RemoveAnyParentChildDependencies(parent, activity);
                    }
                    RecursivelyRegisterActivities(activity);
                }
            }
        }


        /// <summary>
        /// Removes a given activity and all its cuncurrent child activities from the mode.
        /// </summary>
        /// <param name="parent">The parent of the activity being removed</param>
        /// <param name="activity">The IActivity object to remove.</param>
        public void RemoveActivity(IActivity parent, IActivity activity) {
            // Links are cleared for the whole subtree before it leaves the collection, so no link
            // points at a task that is no longer in the model.
            RecursivelyClearDependencies(activity);
            if (parent != null)
                parent.ChildActivities.Remove(activity);
            else
                Activities.Remove(activity);

			OnActivityRemoved(new ActivityEventArgs(activity));
        }

        private void RecursivelyClearDependencies(IActivity activity) {
            IList<IActivityDependency> lstDependencies =
                        _dependencies[activity];
            if (lstDependencies != null) {
                for (int i = lstDependencies.Count - 1; i >= 0; i--) {
                    Dependency dep = lstDependencies[i] as Dependency;
                    Dependencies.Remove(dep);
                }
            }
            foreach (IActivity aChild in activity.ChildActivities)
                RecursivelyClearDependencies(aChild);

        }

		#endregion // Event Handlers

        #region Sort Order Related Properties and Methods
        /// <summary>
        /// Gets the next unique ID for an activity in the model.
        /// </summary>
        /// <returns></returns>
        public int GetNewID() {
            return (topID + 1);
        }

		/// <summary>
		/// Gets the next available sort order.
		/// </summary>
		/// <returns></returns>
        public int GetNewSortOrder() {
            return ActivitiesCount + 1;
        }

        /// <summary>
        /// Updates the sort orders for all activities.
        /// </summary>
        public void UpdateSortOrders() {
            UpdateSortOrderFrom(null);
        }

        /// <summary>
		/// Updates the sort orders from the given activity.
        /// </summary>
        /// <param name="activity">The IActivity object.</param>
		public void UpdateSortOrderFrom(IActivity activity) {
			if (Activities.Count > 0) {
				int nextSortOrder = 1;
				UpdateSortOrderFrom(Activities[0], ref nextSortOrder);
			}
        }
        
		/// <summary>
		/// Updates the sort orders to begin from the given sort order.
		/// </summary>
		/// <param name="sortOrder">The sort order.</param>
        public void UpdateSortOrdersToBeginFrom(int sortOrder) {
			int nextSortOrder = sortOrder;
			UpdateSortOrderFrom(Activities[0], ref nextSortOrder);
        }

        private void UpdateSortOrderFrom(IActivity activity, ref int index) {
            // Numbering runs depth-first in pre-order from this task through its later siblings.
            // Each child's subtree is numbered before the next sibling.
            IList<IActivity> activities = (activity.Parent != null) ? activity.Parent.ChildActivities : Activities;
            int activityIndex = activities.IndexOf(activity);
            for (int i = activityIndex; i < activities.Count; i++) {
                activities[i].SortOrder = index;
                ++index;
                if (activities[i].ChildActivities.Count > 0)
                    UpdateSortOrderFrom(activities[i].ChildActivities[0], ref index);
            }

        }
        #endregion // Sort Order Related Properties and Methods

        #region Member Methods

        private void RecursivelyRegisterActivities(IActivity activity) {
            IActivity existing = null;

            if (_dictActivityById.ContainsKey(activity.ID))
                    existing=_dictActivityById[activity.ID];

            // IDs must be unique across the whole tree. Re-adding the same instance, as when it
            // moves, is allowed.
            if (existing!=null && (object)existing!=(object)activity)
                throw new Exception(
                    string.Format("A new activity ({0}) with the ID ({2}) same as another activity ({1}) was added. This is not supported.",
                            activity.ActivityName, existing.ActivityName, activity.ID));

            _dictActivityById[activity.ID] = activity;

            // topID only grows. GetNewID stays above any ID ever registered, even after removals.
            if (topID < activity.ID)
                topID = activity.ID;

            foreach (IActivity newActivity in activity.ChildActivities)
                RecursivelyRegisterActivities(newActivity);
        }

        private void RecursivelyUnRegisterActivities(IActivity activity) {
            IActivity existing = null;

            if (_dictActivityById.ContainsKey(activity.ID))
                    existing=_dictActivityById[activity.ID];

            // The ID is unregistered only when it maps to this exact instance, so removing a stale
            // object cannot drop a different task that shares its ID.
            if (existing != null && (object)existing == (object)activity)
            	_dictActivityById.Remove(activity.ID);

            foreach (IActivity newActivity in activity.ChildActivities)
                RecursivelyUnRegisterActivities(newActivity);
        }

        private void RemoveAnyParentChildDependencies(IActivity parent, IActivity child) {
            IList<IActivityDependency> lstDependencies =
                _dependencies[child];
            if (lstDependencies != null) {
                for (int i = lstDependencies.Count - 1; i >= 0; i--) {
                    IActivityDependency dep = lstDependencies[i];
                    if ((object)dep.FromActivity == (object)parent ||
                        (object)dep.ToActivity == (object)parent) {
                        Dependencies.Remove(dep);
                    }
                }
            }
            foreach (IActivity aChild in child.ChildActivities)
                RemoveAnyParentChildDependencies(parent, aChild);
        }

        /// <summary>
        /// Returns a boolean indicating if the specified activity is an ancestor
        /// of the given parent.
        /// </summary>
        /// <param name="parent">The parent to check against</param>
        /// <param name="activity">The child to check for</param>
        /// <returns>True if the child is an ancestor of the parent.</returns>
        public bool IsAncestor(IActivity parent, IActivity activity) {

            // This returns true when the activity lies anywhere below parent, so it finds
            // descendants despite its name.
            foreach (IActivity child in parent.ChildActivities) {
                if ((object)child == (object)activity) return true;
                if (IsAncestor(child, activity)) return true;
            }
            return false;
        }
        #endregion // Member Methods

        #region IGantt Implementation
        /// <summary>
        /// Creates a new instance of an activity using the given optional argument.
        /// </summary>
        /// <param name="optionalArg">The optionalArgument</param>
        /// <returns>An implementation of the IActivity interface</returns>
        public abstract IActivity CreateNewActivity(object optionalArg);

        /// <summary>
        /// Creates a new activity property for the given optional argument
        /// and determines if the activity should be added to the Activities collection.
        /// </summary>
        /// <param name="optionalArg">The optionalArgument</param>
        /// <param name="addToBoundList">Boolean flag to control adding the
        /// new activity to the Activities collection</param>
        /// <returns>An implementation of the IActivity interface</returns>
        public abstract IActivity CreateNewActivity(object optionalArg, 
                    bool addToBoundList);

        /// <summary>
        /// Convenience method to create a new Dependency between the from and to activities,
        /// recording them within this structure.
        /// </summary>
        /// <param name="from">From Activity</param>
        /// <param name="to">To Activity</param>
        /// <returns>The newly created dependency</returns>
        public IActivityDependency CreateNewDependency(IActivity from, IActivity to) {
            return CreateNewDependency(from, to, DependencyType.FinishToStart, TimeSpan.Zero);
        }

        /// <summary>
        /// Convenience method to create a new Dependency between the from and to activities,
        /// recording them within this structure and setting the dependency type and lag values.
        /// </summary>
        /// <param name="from">from activity</param>
        /// <param name="to">to activity</param>
        /// <param name="type">dependency type</param>
        /// <param name="lag">lag value</param>
        /// <returns>the newly created dependency</returns>
        public virtual IActivityDependency CreateNewDependency(IActivity from, IActivity to, DependencyType type, TimeSpan lag) {
            return CreateNewDependencyInternal(from, to, type, lag, false);
        }

        /// <summary>
		/// Creates the new dependency internal.
        /// </summary>
        /// <param name="from">The from.</param>
        /// <param name="to">The to.</param>
        /// <param name="type">The type.</param>
        /// <param name="lag">The lag.</param>
        /// <param name="canAddVerified">if set to <c>true</c> [can add verified].</param>
        /// <returns></returns>
        protected Dependency CreateNewDependencyInternal(IActivity from, IActivity to, DependencyType type, 
            TimeSpan lag, bool canAddVerified) {
            // canAddVerified skips the loop and hierarchy check for callers that have already
            // validated.
            if (!canAddVerified && !CanAddNewDependency(from, to))
                throw new Exception(
                    string.Format("Cannot add a dependency between activities {0} and {1}. "
                    + "They are either already directly or indirectly dependent or one of them is, directly or indirectly, "
                    + "a summary task of another. Use the Model.CanAddNewDependency method to determine if dependencies can be added between two tasks, before adding a new dependency.",
                    from.ActivityName, to.ActivityName));

            // Adding the link raises collection events that notify the successor task.
            // DelayUpdates wraps this.
            using (new DelayUpdates()) {
                Dependency dependency = new Dependency(this, from,to,type) { Lag = lag };
                Dependencies.Add(dependency);
                return dependency;
            }
        }

        /// <summary>
		/// Prepares the model to have a new child in the given parent.
        /// </summary>
        /// <param name="newParent">The new parent.</param>
        /// <param name="newChild">The new child.</param>
        public void PrepareParenting(IActivity newParent, IActivity newChild) {
            // RemoveAnyParentChildDependencies() removes the dependency between chosen parent & chosen child
            RemoveAnyParentChildDependencies(newParent, newChild);
            // After parenting, the child's tree and the parent's tree may not reach each other
            // through successor chains. Any link on a path from one to the other is removed.
            foreach (IActivityDependency dep in Dependencies.GetSuccessors(newParent)) {
                RemoveDependenciesLeadingTo(dep, newChild);
            }
            foreach (IActivityDependency dep in Dependencies.GetSuccessors(newChild)) {
                RemoveDependenciesLeadingTo(dep, newParent);
            }

            foreach (IActivity child in newChild.ChildActivities) {
                PrepareParenting(newParent, child);
            }

            // Links between the child and every higher ancestor are removed as well.
            while ((newParent = newParent.Parent) != null) {
                // RemoveAnyParentChildDependencies() removes the dependency between chosen parent & chosen child
                RemoveAnyParentChildDependencies(newParent, newChild);
            }

        }

        private void RemoveDependenciesLeadingTo(IActivityDependency dep, IActivity to) {
            if ((object)dep.ToActivity == (object)to) {
                Dependencies.Remove(dep);
            }
            else {
                foreach (IActivityDependency theDep in Dependencies.GetSuccessors(dep.ToActivity)) {
                    RemoveDependenciesLeadingTo(theDep, to);
                }
                foreach (IActivity child in dep.ToActivity.ChildActivities) {
                    if (IsAncestor(child, to)) {
                        Dependencies.Remove(dep);
                        break;
                    }
                    foreach (IActivityDependency d in Dependencies.GetSuccessors(child))
                        RemoveDependenciesLeadingTo(d, to);
                }
            }
        }

        /// <summary>
        /// Determines if the dependency between the two given activities 
        /// can be recorded in this model.
        /// </summary>
        /// <param name="from">from activity</param>
        /// <param name="to">to the activity</param>
        /// <returns>boolean representing whether the dependency can be added or not</returns>
        public bool CanAddNewDependency(IActivity from, IActivity to) {
            return CanAddNewDependency(from, to, NewDependencyAddScenarioType.None);
        }

        /// <summary>
        /// Determines if the dependency between the given activities can be 
        /// recorded within this model, when the scenario for addition determined by
        /// <paramref name="addType"/>
        /// </summary>
        /// 
        /// <param name="from">from activity</param>
        /// <param name="to">to the acttivity</param>
        /// <param name="addType">The <seealso cref="NewDependencyAddScenarioType"/> reflecting the scenario,
        /// where the new dependency has to be added.</param>
        /// <returns></returns>
        public bool CanAddNewDependency(IActivity from, IActivity to,
                NewDependencyAddScenarioType addType) {
            if (!ValidateDependencySetting)
                return true;

            // These checks reject self-links, an existing link in either direction and any loop
            // through the hierarchy. The host validator runs only after they pass.
            if ((object)from == (object)to || 
                    Dependencies.DoesConstraintExist(from, to, true) ||
                    Dependencies.DoesConstraintExist(to, from, false) ||
                    !CanAddNewDependencyRecursive(from, to, 0))
                return false;

            if (NewDependencyValidator != null)
                return NewDependencyValidator(from, to, addType);
            else return true;
        }


        /// <summary>
        /// This delegate is invoked whenever a new dependency is about to be added after the 
        /// generic validation checks are performed. This callback allows the user application
        /// to perform its own validations and boolean flag to <b>True</b>, the validation is
        /// complete and the dependency can be added. If the flag is set to <b>False</b> when
        /// the method returns, the new dependency is not allowed to be added. 
        /// </summary>
        public NewDependencyValidatorDelegate NewDependencyValidator { get; set; }

        private void InitDepResultsCache() {
            _depTestResults = new Dictionary<string, bool>();
        }

        private void ClearDepResultsCache() {
            _depTestResults.Clear();
            _depTestResults = null;
        }

        private void AddToDepResultsCache(IActivity from, IActivity to) {
            _depTestResults[from.ID.ToString() + "+" + to.ID.ToString()] = true;
        }

        private bool IsInDepResultsCache(IActivity from, IActivity to) {
            if (_depTestResults.ContainsKey(from.ID.ToString() + "+" + to.ID.ToString()))
                return true;
            return false;
        }

        private void InitDepInParentsResultsCache() {
            _depInParents = new Dictionary<string, bool>();
        }

        private void ClearDepInParentsResultsCache() {
            _depInParents.Clear();
            _depInParents = null;
        }

        private void AddToDepInParentsResultsCache(IActivity from, IActivity to) {
            _depInParents[from.ID.ToString() + "+" + to.ID.ToString()] = true;
        }

        private bool IsInDepInParentsResultsCache(IActivity from, IActivity to) {
            if (_depInParents.ContainsKey(from.ID.ToString() + "+" + to.ID.ToString()))
                return true;
            return false;
        }

        private bool CanAddNewDependencyRecursive(IActivity from, IActivity to, int level) {

            if (!ValidateDependencySetting)
                return true;

            // The results cache lives for one top-level call. The top call creates it, and nested
            // calls reuse pairs already proven fine so shared paths are not walked again.
            if (level == 0)
                InitDepResultsCache();
            else {
                if (IsInDepResultsCache(from, to))
                    return true;
            }
            // A link between a task and its own summary or sub-task is never allowed.
            if (IsAncestor(from, to) || IsAncestor(to, from))
                return false;

            foreach (IActivity child in to.ChildActivities) {
                if (!CanAddNewDependencyRecursive(from, child, level + 1))
                    return false;
            }

            // The new link must stay valid toward every task already downstream of the target, and
            // from every task upstream of the source, including children. Any failure means a
            // loop.
            foreach (IActivityDependency dep in Dependencies.GetSuccessors(to)) {
                if (!CanAddNewDependencyRecursive(from, dep.ToActivity, level + 1))
                    return false;
            }
            foreach (IActivity child in from.ChildActivities) {
                if (!CanAddNewDependencyRecursive(child, to, level + 1))
                    return false;
            }
            foreach (IActivityDependency dep in Dependencies.GetPredecessors(from)) {
                if (!CanAddNewDependencyRecursive(dep.FromActivity, to, level + 1))
                    return false;
            }

            // From the IDepedency.ToActivity's parent , check if there is a dependency
            // between IDependency.FromActivity and any of the parents of 
            // the ToActivity
            if (HasDependencyInParentsRecursive(from, to, level == 0 ? true : false, 0))
                return false;

            AddToDepResultsCache(from, to);
            if (level == 0)
                ClearDepResultsCache();
            return true;
        }

        private bool HasDependencyInParentsRecursive(IActivity from, IActivity to, bool checkSelf, int level) {
            if (level == 0)
                InitDepInParentsResultsCache();
            else {
                // A pair already known to have no link in the parent chain is not searched again.
                if (IsInDepInParentsResultsCache(from, to))
                    return false;

            }

            if (checkSelf && Dependencies.DoesDependencyExist(from, to, true))
                return true;

            // This walks up the target's parents. A link from the source to any ancestor of the
            // target rejects the new link.
            if (to.Parent != null && HasDependencyInParentsRecursive(from, to.Parent, true, level + 1))
                return true;

            AddToDepInParentsResultsCache(from, to);
            return false;
        }
        #endregion // IGantt Implementation


        #region Schedule Calculations
        /// <summary>
        /// Applies the specified preferred start time 
        /// to the task, taking into account the given limitTime.
        /// </summary>
        /// <param name="activity">The IActivity object.</param>
        /// <param name="limitTimeTo">The time to limit the preferred
        /// time to.</param>
        public void ApplyPreferredStartTimeOnActivity(IActivity activity, DateTime limitTimeTo) {
            if ((activity.ChildActivities.Count > 0) && (AutoCalculateSummaryTaskTimes)) {
                foreach (IActivity child in activity.ChildActivities) {
                    ApplyPreferredStartTimeOnActivity(child, limitTimeTo);
                }
            }
            else {
                // A leaf starts at the later of its preferred start and the limit. Summaries pass
                // the limit down when their times are computed.
                if (activity.PreferredStartTime > limitTimeTo)
                    limitTimeTo = activity.PreferredStartTime;
                activity.StartTime = limitTimeTo;
            }
        }
        #endregion


        #region Events Raising Methods
        /// <summary>
        /// An event listener to be notified when a given task's dependency
        /// relationship is evaluated to see if it should be enforced or not.
        /// </summary>
        public event ShouldEnforceDependencyConstraintsHandler ShouldEnforceDependencyConstraintsOnActivity {
            add {
                ShouldEnforceDependencyConstraints += value;
            }
            remove {
                ShouldEnforceDependencyConstraints -= value;
            }
        }

        /// <summary>
        /// Event raising method of the ShouldEnforceDependencyConstraints
        /// </summary>
        /// <param name="args">Arguments to the event</param>
        protected virtual void OnShouldEnforceDependencyConstraints(EnforceDependencyConstraintsEventArgs args) {
            if (ShouldEnforceDependencyConstraints != null) {
                ShouldEnforceDependencyConstraints(this, args);
            }
        }

        /// <summary>
        /// Allows the consuming app to query the gantt model if a given activity
        /// has dependency constraints set and if they should be enforced
        /// </summary>
        /// <param name="activity">The IActivity object to check for</param>
        /// <param name="model">The model containing the activity to be checked</param>
        /// <returns>A boolean indicating that the dependency constraints should be enforced</returns>
        internal static bool ShouldEnforceDependency(IActivity activity, IGanttModel model) {
            // Tasks already in progress are never shifted when that is turned off. Otherwise the
            // subscribed handler decides, and the result defaults to the event args' value.
            if (!model.CanShiftInProgressTasks && activity.ProgressPercent > 0)
                return false;

            EnforceDependencyConstraintsEventArgs args = new EnforceDependencyConstraintsEventArgs(activity);
            if (model is BaseGanttModel) {
                ((BaseGanttModel)model).OnShouldEnforceDependencyConstraints(args);
                return args.Enforce;
            }
            return true;
        }


        /// <summary>
        /// An event listener to be notified when a new work id
        /// needs to be added to ahe activity that's newly added
        /// to the model.
        /// </summary>
        public event ProvideDefaultWBSIDHandler ProvideDefaultWBSID {
            add {
                ProvideDefaultWBSIDHandler += value;
            }
            remove {
                ProvideDefaultWBSIDHandler -= value;
            }
        }

        /// <summary>
        /// Checks if the calling app has subscribed and handling WBS ID
        /// provider requests or not.
        /// </summary>
        /// <returns></returns>
        internal bool CanProvideWBSID() {
            return (this.ProvideDefaultWBSIDHandler != null);
        }

        /// <summary>
        /// Raises the WBS ID Provider event
        /// </summary>
        /// <param name="args">The evengArgs</param>
        internal void RaiseProvideWBSID(ProvideDefaultWBSIDEventArgs args) {
            if (ProvideDefaultWBSIDHandler != null) {
                ProvideDefaultWBSIDHandler(this, args);
            }
        }
        #endregion

        /// <summary>
        /// Event raised when a new activity is added to the model. Note that if the
        /// WBS ID is not set, this event is forwarded from the Activity object, since
        /// there's no access to the containing model from within the Activity class.
        /// </summary>
        public event NewActivityAddedEventHandler NewActivityAdded {
            add {
                NewActivityAddedEventHandler += value;
            }
            remove {
                NewActivityAddedEventHandler -= value;
            }
        }

        /// <summary>
        /// Raises the NewActivityAdded event.
        /// </summary>
        protected virtual void OnNewActivityAdded(NewActivityAddedEventArgs args) {
            if (NewActivityAddedEventHandler != null)
                NewActivityAddedEventHandler(this, args);
        }


        /// <summary>
        /// An event listener subscribing to a notification of activity being removed from the model.
        /// </summary>
        public event ActivityEventHandler ActivityRemoved {
            add {
                ActivityRemovedEventHandler += value;
            }
            remove {
                ActivityRemovedEventHandler -= value;
            }
        }

		/// <summary>
		/// Raises the <see cref="E:ActivityRemoved"/> event.
		/// </summary>
		/// <param name="args">The args.</param>
        protected virtual void OnActivityRemoved(ActivityEventArgs args) {
            if (ActivityRemovedEventHandler != null)
                ActivityRemovedEventHandler(this, args);
            // Removal disposes the activity after listeners run, so handlers may still read it but
            // must not keep it.
            args.Activity.Dispose();
        }

        #region Public Properties
        /// <summary>
        /// Gets or sets the current Work Time Schedule for this instance.
        /// </summary>
        public WorkTimeSchedule WorkTimeSchedule {
            get {
                return _schedule;
            }
            set {
                if ((object)_schedule != (object)value) {
                    _schedule = value;
                    OnPropertyChanged("WorkTimeSchedule");
                }
            }
        }

        /// <summary>
        /// List of all root level activities.
        /// </summary>
        public ObservableCollection<IActivity> Activities {
            get {
                return _actitivites;
            }
        }

        /// <summary>
        /// Dictionary of all activities keyed by their ID.
        /// </summary>
        public Dictionary<int, IActivity> ActivityById {
            get {
                return _dictActivityById;
            }
        }

        /// <summary>
        /// Collection of all Dependencies.
        /// </summary>
        DependenciesCollection IGanttModel.Dependencies {
            get {
                return Dependencies;
            }
        }

        /// <summary>
        /// Collection of all Dependencies.
        /// </summary>
        public DependenciesCollection Dependencies {
            get {
                return _dependencies;
            }
        }

        GanttResourcesCollection IGanttModel.GanttResources {
            get {
                return GanttResources;
            }
        }
        /// <summary>
        /// Collection of all Resources.
        /// </summary>
        public GanttResourcesCollection GanttResources {
            get {
                return _resources;
            }
        }

        /// <summary>
        /// An event listener to subscribe to to be notified when a
        /// the start and end times are specified for a task
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged {
            add {
                PropertyChangedEventHandler += value;
            }
            remove {
                PropertyChangedEventHandler -= value;
            }
        }
        protected void OnPropertyChanged(string propertyName) {
            if (PropertyChangedEventHandler != null)
                PropertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region ICollection Implementation
        /// <summary>
        /// Returns the enumerator object for the Activities collection.
	    /// </summary>
		/// <returns></returns>
        public System.Collections.IEnumerator GetEnumerator() {
            if (_actitivites != null)
                return _actitivites.GetEnumerator();
            return null;
        }


        #endregion


        #region Public Properties

        ResourceAssignmentTracker ResourceAssignmentTracker {
            get {
                if (_resourceAssignmentTracker == null)
                    _resourceAssignmentTracker = this.CreateResourceAssignmentTracker();
                return _resourceAssignmentTracker;
            }
        }

        /// <summary>
        /// THe vlaue for the ResourceAssignmentTracker field
        /// </summary>
        ResourceAssignmentTracker _resourceAssignmentTracker;

        /// <summary>
        /// Creates the resource assignment tracker.
        /// </summary>
        /// <returns></returns>
        protected virtual ResourceAssignmentTracker CreateResourceAssignmentTracker() {
            return new ResourceAssignmentTracker(this);
        }

        /// <summary>
		/// Gets the resource activity list.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <returns></returns>
        public ObservableCollection<IActivity> GetResourceActivityList(IGanttResource resource) {
            return ResourceAssignmentTracker.GetResourceActivityList(resource);
        }
        #endregion // Public Properties

        #region CustomProgressCalculation
        /// <summary>
        /// The <seealso cref="CustomProgressCalculationCallback"/> delegate allows applications
        /// to provide a custom percent-progress calculation.
        /// </summary>
        public CustomProgressCalculationCallback CustomProgressCalculation { get; internal set; }
        #endregion


        public delegate bool NewDependencyValidatorDelegate(IActivity from, IActivity to, NewDependencyAddScenarioType addType);
        public delegate double ResourceCapacityProviderDelegate(IGanttResource resource);

        #region Filtering Activities
        /// <summary>
        /// Allows an app to apply a filter expression to test the activities in the Gantt and
        /// filter out activities that don't not pass the test.
        /// </summary>
        /// <param name="callback">The filter callback, evaluated on every activity in the model.</param>
        /// <param name="options"></param>
        public void Filter(FilterActivitesCallback callback, FilterOptions options) {
            if (options == null)
                options = new FilterOptions();

            foreach (IActivity activity in Activities)
                ApplyFilterOnActivity(activity, callback, options);
        }

        /// <summary>
        /// Applies a filter callback on a given activity. If the activity is a child activity with no children,
        /// the callback is applied directly on it. If the activity is a summary, the test is applied on 
        /// the children, and if one of the children pass any test, the parent summary
        /// is not filtered out. It is displayed as a summary summary of the shown children, but
        /// the state of the parent activity (sumary) is not affected. The filter onlyl affects
        /// whether the child activities are displayed.
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="callback"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        private bool ApplyFilterOnActivity(IActivity activity, FilterActivitesCallback callback, FilterOptions options) {
            if (activity.ChildActivities.Count > 0) {
                bool showSummaryTask = false;
                foreach (IActivity child in activity.ChildActivities) {
                    bool isShown = !ApplyFilterOnActivity(child, callback, options);
                    showSummaryTask |= isShown;
                }

                // This logic allows a summary to remain visible if at least one of
                // its children is shown, but activity.IsFilteredOut gets his set only if options.AlwaysShowSummaryTask
                // has not been specified to true (in that case, the summary takes on the filter state
                // of its children)
                if (!options.AlwaysShowSummaryTask)
                    activity.IsFilteredOut = !(showSummaryTask);
            } else {
                if (callback != null) {
                    bool result=!callback(activity);
                    activity.IsFilteredOut = result;
                } else
                    activity.IsFilteredOut = false;
            }
            // The return value is true when the task is hidden. A summary shows if any child
            // shows. With AlwaysShowSummaryTask, the summary's flag is left unchanged.
            return activity.IsFilteredOut;
        }

        #endregion // Filtering Activities

        #region Recording property changes

        internal static int IdCounter = 1;

        /// <summary>
        /// Called when some property on an activity has changed so that
        /// its change information is recorded in case the
        /// "RecordLatestPropertyChanges" facility is turned on.
        /// </summary>
        /// <remarks>
        /// When GanttModel.RecordLatestPropertyChanges is true, we track latest property changes since
        /// certain properties changed event. To do this, we need to know when to expire
        /// the recorded information and start a new round of recording. We do that by
        /// setting a timer and clearing the latest changes when the time elapses.
        /// </remarks>
        internal void OnBeforeRecordingPropChange(IActivity activity) {
            // Changes are grouped per dispatcher cycle. The first change clears the previous group
            // and starts a zero-interval timer. The recording window closes on the next dispatcher
            // tick.
            if (!this.recordingPropertyChange) {
                ClearPropertyChangesCache();

                recordingPropertyChange = true;
                _recTimer = new DispatcherTimer();
                _recTimer.Interval = TimeSpan.Zero;
                _recTimer.Tick += new EventHandler(_recTimer_Tick);
                _recTimer.Start();
            }
            if (!_changeLog.ContainsKey(activity.ID))
                _changeLog[activity.ID] = true;
        }

        /// <summary>
        /// Called when the user has indicated that the client recening the change
        /// and this model wants to clear the cache of latest property changes.
        /// </summary>
        public void ClearPropertyChangesCache() {
            // Removed activities may still be in the log. Lookup by ID returns null for them.
            foreach (int id in _changeLog.Keys) {
				IActivity actv = this[id];
				if (actv != null)
					this[id].LatestPropertyChanges.Clear();
            }
            _changeLog.Clear();
        }

        #region Private Block

        void _recTimer_Tick(object sender, EventArgs e) {
            recordingPropertyChange = false;
            _recTimer.Stop();
            _recTimer = null;
        }

        private Dictionary<int, bool> _changeLog = new Dictionary<int, bool>();
        private int topID = -1;
        private bool _recording;
        private bool recordingPropertyChange = false;
        private DispatcherTimer _recTimer;
        #endregion // Private Block
        #endregion // Recording property changes
    }
}
