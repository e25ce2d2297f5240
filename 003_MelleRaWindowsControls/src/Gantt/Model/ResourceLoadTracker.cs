/*
 * Computes a time-ordered list of load periods for each resource, where each period carries the
 * summed allocation percentage of the resource's activities that overlap it. ResourceLoadTracker
 * builds one ResourceLoadList per model resource at construction and exposes them in a lookup list
 * keyed by resource. Each list subscribes to the resource's activity collection and to each
 * activity's PropertyChanged. On a "Times" change or a collection change it rebuilds its LoadInfos
 * from scratch, debounced by a 200 ms timer and run on the dispatcher when one is given. A rebuild
 * splits each activity's effort into working-time periods and merges them into the ordered
 * collection, splitting overlaps and summing their percentages.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MelleRa.Windows.Controls.Gantt.Utils;
using System;
namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Tracks the scheduled load of all resources of a project's model.
    /// </summary>
    public class ResourceLoadTracker
    {
        IGanttModel _model;
        ResourceLoadLists _resourceLoadLists;
        System.Windows.Threading.Dispatcher _dispatcher;
        bool _enableRoundingToDays = true;

        /// <summary>
        /// Instantiates a <see cref="ResourceLoadTracker"/> for the resources of a model.
        /// </summary>
        /// <param name="model">Model whose resources are tracked.</param>
        /// <param name="dispatcher">Dispatcher used to refresh the load data when activities change.</param>
        /// <param name="enableRoundingToDays">Round off load information to nearest days.</param>
        public ResourceLoadTracker(IGanttModel model, System.Windows.Threading.Dispatcher dispatcher, bool enableRoundingToDays)
        {
            _enableRoundingToDays = enableRoundingToDays;
            _dispatcher = dispatcher;
            if (model == null)
                throw new ArgumentException("model cannot be null in ResourceLoadTracker constructor.");
            _model = model;
            _resourceLoadLists = new ResourceLoadLists();
            foreach (IGanttResource resource in _model.GanttResources)
            {
                // The list for each resource is created once here, and each list builds its load
                // data in its own constructor.
                _resourceLoadLists.Add(new ResourceLoadList(resource, _model, _dispatcher, _enableRoundingToDays));
            }
        }

        /// <summary>
        /// Instantiates a <see cref="ResourceLoadTracker"/> for the resources of a model, rounding load information to days.
        /// </summary>
        /// <param name="model">Model whose resources are tracked.</param>
        /// <param name="dispatcher">Dispatcher used to refresh the load data when activities change.</param>
        public ResourceLoadTracker(IGanttModel model, System.Windows.Threading.Dispatcher dispatcher)
            : this(model, dispatcher, true)
        {
        }

        /// <summary>
        /// Load lists of all resources of the model.
        /// </summary>
        public ResourceLoadLists ResourceLoadLists
        {
            get
            {
                return _resourceLoadLists;
            }
        }
    }

    /// <summary>
    /// Container for <see cref="ResourceLoadList"/>s for all resources of a project's model.
    /// </summary>
    public class ResourceLoadLists : LookUpList<IGanttResource, ResourceLoadList>
    {
        ///<inheritdoc/>
        protected override IGanttResource GetKeyFromValue(ResourceLoadList value)
        {
            // Each list is keyed by the resource it tracks.
            return value.Resource;
        }

    }

    /// <summary>
    /// Container for a resource's scheduled load, and its time periods.
    /// </summary>
    public class ResourceLoadList
    {
        /// <summary>
        /// Instanstiates a <see cref="ResourceLoadList"/> for a resource.
        /// </summary>
        /// <param name="resource">Resource for which to generate load information.</param>
        /// <param name="model">Model to which resource belongs.</param>
        /// <param name="dispatcher">When the resource's activities change, the load data can be refreshed using the dispatcher.</param>
        /// <param name="enableRoundTodays">Round off load information to nearest days. Default is true</param>
        public ResourceLoadList(IGanttResource resource, IGanttModel model, System.Windows.Threading.Dispatcher dispatcher, bool enableRoundTodays)
        {
            _roundLoadInfoToDays = enableRoundTodays;
            _model = model;
            _resource = resource;
         _orderedLoadInfos = new ObservableCollection<LoadInfo>();
            _dispatcher = dispatcher;
            // The model supplies the resource's activities as an observable list, so later
            // assignments and removals trigger a rebuild.
            _activities = model.GetResourceActivityList(resource);
            _activities.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(activities_CollectionChanged);
            foreach (IActivity activity in _activities)
            {
                // Activities already present are subscribed here; later ones are subscribed in
                // activities_CollectionChanged.
                activity.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(activity_PropertyChanged);
            }
         InitLoadInfo();
        }

        private void activity_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes reported as "Times" affect load periods; other property changes are
            // ignored.
            if (e.PropertyName == "Times")
            {
                DelayedRefresh();
            }
        }

        /// <summary>
        /// Load information of a specific resource, captured in the order of its start time.
        /// </summary>
        public ObservableCollection<LoadInfo> LoadInfos
        {
            get
            {
                return _orderedLoadInfos;
            }
        }

        /// <summary>
        /// Resource for which this information is tracked.
        /// </summary>
        public IGanttResource Resource
        {
            get
            {
                return _resource;
            }
        }

        ObservableCollection<IActivity> AssignedActivities
        {
            get
            {
                return _activities;
            }
        }

        bool _roundLoadInfoToDays = true;
        IGanttModel _model;
        ObservableCollection<LoadInfo> _orderedLoadInfos;
        IGanttResource _resource;
        System.Windows.Threading.Dispatcher _dispatcher;
        ObservableCollection<IActivity> _activities;

        void activities_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (IActivity activity in e.NewItems)
                {
                    activity.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(activity_PropertyChanged);
                }
            }
            if (e.OldItems != null)
            {
                foreach (IActivity activity in e.OldItems)
                {
                    // Removing a newly created delegate works because delegates with the same
                    // target and method compare equal.
                    activity.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(activity_PropertyChanged);
                }
            }
            DelayedRefresh();
        }

      
        /// <summary>
        /// Pending one-shot timer of DelayedRefresh, replaced by each new request.
        /// </summary>
        System.Threading.Timer refreshTimer = null;
        /// <summary>
        /// Debounces rebuilds. Each call disposes the pending timer and starts a new 200 ms
        /// one-shot timer whose callback posts Refresh to the dispatcher. A burst of changes less
        /// than 200 ms apart therefore normally yields one rebuild on the dispatcher thread.
        /// Without a dispatcher the rebuild runs at once on the calling thread.
        /// </summary>
        void DelayedRefresh()
        {
            if (_dispatcher != null)
            {
                if (refreshTimer != null)
                {
                    refreshTimer.Dispose();
                }

                System.Threading.TimerCallback callback = (state) =>
                    {
                        _dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new System.Action(
                                () =>
                                {
                                    Refresh();
                                }));
                    };
                refreshTimer = new System.Threading.Timer(callback, null, 200,  System.Threading.Timeout.Infinite);
            }
            else
            {
                Refresh();
            }
        }

        /// <summary>
        /// Rebuilds from scratch; the clear must come first because InitLoadInfo merges into the
        /// existing contents.
        /// </summary>
        void Refresh()
        {
            _orderedLoadInfos.Clear();
            InitLoadInfo();
        }

        /// <summary>
        /// Turns each assigned activity into one or more load periods at the resource's allocation
        /// percentage, collects them, then merges them all into the ordered collection.
        /// </summary>
        void InitLoadInfo()
        {
            List<LoadInfo> lil = new List<LoadInfo>();
            ResourceAssignment ra;
            double loadPerc;
            DateTime start;
            TimeSpan eff;
            foreach (IActivity activity in AssignedActivities)
            {
                // Each activity in the list is expected to carry an assignment for this resource;
                // its AllocationUnits becomes the load percentage.
                ra = activity.Assignments.GetAssignmentForResource(Resource);
                loadPerc = ra.AllocationUnits;
                 start = activity.StartTime;
                 eff = activity.Effort;
                 // When the model adjusts duration on assignment, this resource's share is effort
                 // / assignment count, stretched by 100 / AllocationUnits and computed in ticks.
                 // Example: 8 h effort, 2 assignments and 50 units give 4 h × 2 = 8 h.
                 if (_model.AdjustDurationOnAssignment &&
                     eff != TimeSpan.Zero)
                 {
                     double totalEffSeconds = (double)eff.Ticks;
                     totalEffSeconds = totalEffSeconds / (double)activity.Assignments.Count;
                     totalEffSeconds = totalEffSeconds * (((double)100 / ra.AllocationUnits));
                     eff = TimeSpan.FromTicks((long)totalEffSeconds);
                 }
                 // The resource's own schedule takes precedence over the model's.
                 WorkTimeSchedule schedule = Resource.Schedule != null ? Resource.Schedule : _model.WorkTimeSchedule;
                 if (schedule != null)
                 {
                     // Splits the effort, starting at the activity start, into the schedule's
                     // working-time periods.
                     System.Collections.ObjectModel.ReadOnlyCollection<TimePeriod> tps =
                         schedule.ConvertToNextWorkingTimeIntervals(start, eff);
                     foreach (TimePeriod tp in tps)
                     {
                         // Widens each period's start. If the schedule returns the minute before
                         // unchanged, the start is kept. If the returned time lies on an earlier
                         // date, the start snaps to midnight of its own day. Otherwise the
                         // returned same-day time becomes the start, so a gap within the day is
                         // covered.
                         DateTime loadStart = schedule.ConverToPreviousWorkingTime(tp.Start - TimeSpan.FromMinutes(1));
                         if (loadStart == tp.Start - TimeSpan.FromMinutes(1))
                             loadStart = tp.Start;
                         else if (loadStart.Date != tp.Start.Date)
                             loadStart = tp.Start.Date;
                         // The end follows the same rule. It is kept if the minute after comes
                         // back unchanged, moved to the next midnight if the returned time is on a
                         // later date, and otherwise extended to the returned same-day time.
                         DateTime loadEnd = schedule.ConvertToNextWorkingTime(tp.End + TimeSpan.FromMinutes(1));
                         if (loadEnd == tp.End + TimeSpan.FromMinutes(1))
                             loadEnd = tp.End;
                         else if (loadEnd.Date != tp.End.Date)
                             loadEnd = tp.End.Date + TimeSpan.FromDays(1);
                         lil.Add(new LoadInfo(loadStart, loadEnd, loadPerc));
                     }
                 }
                 else
                 {
                     // Without any schedule the load covers start to start + effort in one piece.
                     lil.Add(new LoadInfo(start, start + eff, loadPerc));
                 }
             }


            AddLoadInfos(lil);
        }

        void AddLoadInfos(List<LoadInfo> loadInfos)
        {
            foreach (LoadInfo loadInfo in loadInfos)
            {
                AddLoadInfo(loadInfo);
            }
        }

        /// <summary>
        /// Merges one period into _orderedLoadInfos, keeping it sorted by start with no overlaps.
        /// Overlapping parts become separate entries whose percentage is the sum of both, and
        /// neighbours that touch with equal percentage are joined. Entries are walked in order, li
        /// shrinks to its unprocessed remainder as overlaps are handled, and whatever remains after
        /// the last entry is appended.
        /// </summary>
        void AddLoadInfo(LoadInfo li)
        {
            List<LoadInfo> liList = new List<LoadInfo>();
            int orderedLoadInfoCount = _orderedLoadInfos.Count;
            if (orderedLoadInfoCount == 0)
            {
                _orderedLoadInfos.Add(li);
            }
            else
            {
                for (int i = 0; i <= _orderedLoadInfos.Count - 1; i++)
                {
                    LoadInfo ordli = _orderedLoadInfos[i];
                    // li lies wholly before this entry, touching allowed, so it goes in at i.
                    if (li.TimePeriod.End <= ordli.TimePeriod.Start) //append in middle or beginning
                    {
                        CombineOrInsert(i, li);
                        return;
                    }
                    // At the last entry, a period starting at or after its end is appended, and
                    // joined with it when the percentages are equal.
                    if (i == _orderedLoadInfos.Count - 1)
                    {
                        if (ordli.TimePeriod.End <= li.TimePeriod.Start)
                        {
                            CombineWithPrevOrInsert(i + 1, li);
                            return;
                        }
                    }

                    // Periods with no overlap, or one that only touches, fall through to the next
                    // entry.
                    TimePeriod? temp1 = ordli.TimePeriod.Intersect(li.TimePeriod);
                    if (temp1.HasValue && temp1.Value.Duration > TimeSpan.Zero)
                    {
                        // The entry lies wholly inside li. Its percentage grows in place, the part
                        // of li before it is inserted in front, and li continues as the part after
                        // it.
                        if (ordli.TimePeriod.Equals(temp1))
                        {
                            ordli.LoadPerc += li.LoadPerc;
                            if (li.TimePeriod.Start < temp1.Value.Start)
                            {
                                 int newIndex1 = CombineWithPrevOrInsert(i, new LoadInfo(li.TimePeriod.Start, temp1.Value.Start, li.LoadPerc));
                                 // The insert shifts the entry down by one unless it merged with
                                 // the previous entry, so this puts i back on the entry. Example:
                                 // i 3 with no merge (0) gives 4; with a merge (1) it gives 3.
                                 i = i + 1 - newIndex1;
                            }
                            if (temp1.Value.End < li.TimePeriod.End)
                                li = new LoadInfo(temp1.Value.End, li.TimePeriod.End, li.LoadPerc);
                            else
                                return;
                        }
                        else if (li.TimePeriod.Equals(temp1))
                        {
                            // li lies inside the entry and starts later, so the entry is split
                            // into a head, the summed overlap and, when the entry ends later, a
                            // tail. Example: entry 8–12 at 50 plus 9–10 at 30 gives 8–9 at 50,
                            // 9–10 at 80 and 10–12 at 50.
                            if (ordli.TimePeriod.Start < li.TimePeriod.Start)
                            {
                                _orderedLoadInfos.Insert(i, new LoadInfo(ordli.TimePeriod.Start, li.TimePeriod.Start, ordli.LoadPerc));
                                LoadInfo newLi = new LoadInfo(temp1.Value.Start, temp1.Value.End, ordli.LoadPerc + li.LoadPerc);
                                _orderedLoadInfos.RemoveAt(i + 1);
                                _orderedLoadInfos.Insert(i + 1, newLi);
                                if (ordli.TimePeriod.End > li.TimePeriod.End)
                                    _orderedLoadInfos.Insert(i + 2, new LoadInfo(temp1.Value.End, ordli.TimePeriod.End, ordli.LoadPerc)); //add new
                                return;
                            }
                            else if (ordli.TimePeriod.End > li.TimePeriod.End)
                            {
                                // Same start, and the entry ends later. The entry becomes the
                                // summed overlap and li becomes the entry's tail at the entry's
                                // percentage. The next pass inserts that tail before the following
                                // entry or appends it at the end.
                                LoadInfo newLi = new LoadInfo(temp1.Value.End, ordli.TimePeriod.End, ordli.LoadPerc);
                                ordli = new LoadInfo(temp1.Value.Start, temp1.Value.End, ordli.LoadPerc + li.LoadPerc);
                                _orderedLoadInfos.RemoveAt(i);
                                _orderedLoadInfos.Insert(i, ordli);
                                li = newLi;
                            }
                            else
                            {
                                // Identical periods: the percentages are summed in place.
                                ordli.LoadPerc += li.LoadPerc;
                                return;
                            }
                        }
                        else
                        {
                            // Partial overlap with li starting first. li's head goes in before the
                            // entry, then the summed overlap, and then the entry is replaced by
                            // its own tail. li ends inside the entry, so nothing remains.
                            if (li.TimePeriod.Start < temp1.Value.Start)
                            {
                                int newIndex = CombineWithPrevOrInsert(i, new LoadInfo(li.TimePeriod.Start, temp1.Value.Start, li.LoadPerc));
                                i = i + 1 - newIndex;
                                _orderedLoadInfos.Insert(i, new LoadInfo(temp1.Value.Start, temp1.Value.End, ordli.LoadPerc + li.LoadPerc));
                                i++;
                                _orderedLoadInfos.RemoveAt(i);
                                _orderedLoadInfos.Insert(i, new LoadInfo(temp1.Value.End, ordli.TimePeriod.End, ordli.LoadPerc));
                                return;
                            }
                            else
                            {
                                // Partial overlap with the entry starting first. The entry is
                                // replaced by its head and the summed overlap, and li continues
                                // from the overlap's end against the following entries.
                                _orderedLoadInfos.RemoveAt(i);
                                int newIndex = CombineWithPrevOrInsert(i, new LoadInfo(ordli.TimePeriod.Start, temp1.Value.Start, ordli.LoadPerc));
                                i = i + 1 - newIndex;
                                _orderedLoadInfos.Insert(i, new LoadInfo(temp1.Value.Start, temp1.Value.End, ordli.LoadPerc + li.LoadPerc));
                                    li = new LoadInfo(temp1.Value.End, li.TimePeriod.End, li.LoadPerc);
                            }
                        }
                    }
                }
                // Remainder of li beyond every existing entry.
                _orderedLoadInfos.Add(li);
            }
        }

        /// <returns>returns the no: of LoadInfos that are removed from the orderedList</returns>
        int CombineWithPrevOrInsert(int i, LoadInfo li)
        {
            // Inserts li at i, first joining it with the previous entry when that entry ends
            // exactly where li starts with the same percentage. Returns 1 when such a join removed
            // an entry, else 0.
            int retVal = 0;
            if (i > 0)
            {
                LoadInfo prevLi = _orderedLoadInfos[i - 1];
                if (prevLi.TimePeriod.End == li.TimePeriod.Start && prevLi.LoadPerc == li.LoadPerc)
                {
                    _orderedLoadInfos.RemoveAt(i - 1);
                    i--;
                    li = new LoadInfo(prevLi.TimePeriod.Start, li.TimePeriod.End, li.LoadPerc);
                    retVal++;
                }
            }
            _orderedLoadInfos.Insert(i, li);
            return retVal;
        }

        /// <summary>
        /// Works like CombineWithPrevOrInsert, and also joins li with the entry at i that follows
        /// it when i is below Count - 1 and they touch with equal percentage. Returns the number of
        /// entries removed.
        /// </summary>
        int CombineOrInsert(int i, LoadInfo li)
        {
            int retVal = 0;
            if (i > 0)
            {
                LoadInfo prevLi = _orderedLoadInfos[i - 1];
                if (prevLi.TimePeriod.End == li.TimePeriod.Start && prevLi.LoadPerc == li.LoadPerc)
                {
                    _orderedLoadInfos.RemoveAt(i - 1);
                    i--;
                    li = new LoadInfo(prevLi.TimePeriod.Start, li.TimePeriod.End, li.LoadPerc);
                    retVal++;
                }
            }

            if (i < _orderedLoadInfos.Count - 1)
            {
                // After a join with the previous entry, index i already names the following entry.
                LoadInfo nextLi = _orderedLoadInfos[i];
                if (li.TimePeriod.End == nextLi.TimePeriod.Start && li.LoadPerc == nextLi.LoadPerc)
                {
                    _orderedLoadInfos.RemoveAt(i);
                    li = new LoadInfo(li.TimePeriod.Start, nextLi.TimePeriod.End, li.LoadPerc);
                    retVal++;
                }
            }
            _orderedLoadInfos.Insert(i, li);
            return retVal;
        }

    }

    /// <summary>
    /// Helper class used by ResourceLoadList to track resource's load information.
    /// </summary>
    public class LoadInfo
    {
        /// <summary>
        /// Instantiates a <see cref="LoadInfo"/> for a specific time period, with its load percentage.
        /// </summary>
        /// <param name="start">Start time of the load info</param>
        /// <param name="end">End time of the load info</param>
        /// <param name="loadPer">Load percent specified for the period</param>
        public LoadInfo(DateTime start, DateTime end, double loadPer)
        {
            // The period is stored as start plus a duration of end - start.
            TimePeriod = new TimePeriod(start, end - start);
            LoadPerc = loadPer;
        }

        /// <summary>
        /// Time period of this load information, with start and end.
        /// </summary>
        public TimePeriod TimePeriod
        {
            get;
            private set;
        }

        /// <summary>
        /// Load percent for the given time period.
        /// </summary>
        public double LoadPerc
        {
            get;
            // AddLoadInfo sums percentages into existing entries through this setter.
            internal set;
        }

        /// <summary>
        /// String representation of the LoadInfo.
        /// </summary>
        /// <returns>String containing start, end and percentage information.</returns>
        public override string ToString()
        {
            return string.Format("Start: {0}, End: {1}, Load: {2}", TimePeriod.Start, TimePeriod.End, LoadPerc);
        }
    }
}
