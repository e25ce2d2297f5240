/*
 * Holds the dependencies between activities and indexes them by activity for lookups. Each
 * activity maps to one list holding every dependency that starts or ends at it.
 * OnCollectionChanged keeps that index in step before change notifications go out. GetPredecessors
 * and GetSuccessors filter that list by direction, and the constraint queries build on
 * GetPredecessors, optionally following the whole chain. Dependencies that leave through removal,
 * replacement or clearing are disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class DependenciesCollection : ObservableCollection<IActivityDependency>
    {
        /// <summary>
        /// Each key's list holds dependencies in both directions, and keys whose list becomes empty
        /// are removed, so a key exists only while its activity has a dependency.
        /// </summary>
        private Dictionary<IActivity, List<IActivityDependency>> _depByActivities;
        /// <summary>
        /// True only while base.OnCollectionChanged is raising events, so code reached from change
        /// handlers can tell it is inside a notification.
        /// </summary>
        internal bool _inCollectionChanged = false;

        public DependenciesCollection()
            : base()
        {
            _depByActivities = new Dictionary<IActivity, List<IActivityDependency>>();
        }

        /// <summary>
        /// Clearing raises Reset with no OldItems, so the dependencies are disposed and the index
        /// emptied here instead of in OnCollectionChanged.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (var dependency in this)
                dependency.Dispose();

            base.ClearItems();
            _depByActivities.Clear();
        }

        /// <summary>
        /// True when some dependency ending at the activity is FinishToFinish or StartToFinish,
        /// that is, when its finish is tied to another activity.
        /// </summary>
        public bool IsActivityFinishDependentOnAnother(IActivity activity)
        {
            if (_depByActivities.ContainsKey(activity))
            {
                List<IActivityDependency> deps = _depByActivities[activity];
                foreach (var d in deps)
                {
                    if (d.ToActivity == activity && (d.Type == DependencyType.FinishToFinish || d.Type == DependencyType.StartToFinish))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check if a dependency exists between the specified 2 activities.
        /// </summary>
        /// <param name="task1"></param>
        /// <param name="task2"></param>
        /// <param name="onlyDirect">If true, it can only search for other constraints that are directly after this task.</param>
        /// <returns></returns>
        public bool DoesDependencyExist(IActivity task1, IActivity task2, bool onlyDirect)
        {
            if (DoesConstraintExist(task1, task2, onlyDirect) ||
                DoesConstraintExist(task2, task1, onlyDirect))
                return true;
            return false;
        }

        /// <summary>
        /// Check if a dependency exists in the specified direction.
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="onlyDirect">If true, it can only search for other constraints that are directly after this task.</param>
        /// <returns></returns>
        public bool DoesConstraintExist(IActivity from, IActivity to, bool onlyDirect)
        {
            return DoesConstraintExist(from, to, onlyDirect, new HashSet<IActivity>());
        }

        /// <summary>
        /// Checks whether from is a direct predecessor of to; unless onlyDirect, it then recurses
        /// into each predecessor. Example: A to B to C, asking from A to C: C's predecessor B is
        /// not A, so B is searched, and B's predecessor A matches.
        /// </summary>
        private bool DoesConstraintExist(IActivity from, IActivity to, bool onlyDirect, HashSet<IActivity> visited)
        {
            // Walks predecessors recursively when not direct; each activity is walked once, so a
            // cycle of links ends the walk.
            if (!visited.Add(to))
                return false;
            IList<IActivityDependency> list = GetPredecessors(to);
            foreach (var dependency in list)
            {
                if (dependency.FromActivity == from)
                    return true;
                if (!onlyDirect && DoesConstraintExist(from, dependency.FromActivity, onlyDirect, visited))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Remove all dependencies related to this task.
        /// </summary>
        /// <param name="to"></param>
        public void ClearDependencies(IActivity to)
        {
            // GetPredecessors returns a new list, so Remove does not alter the list being looped
            // over; only dependencies ending at the activity are removed.
            IList<IActivityDependency> list = GetPredecessors(to);
            foreach (var dependency in list)
            {
                this.Remove(dependency);
            }
        }

        /// <summary>
        /// Returns a new list, empty when the activity has no indexed dependencies.
        /// </summary>
        public IList<IActivityDependency> GetPredecessors(IActivity to)
        {
            IList<IActivityDependency> list = this[to];
            IList<IActivityDependency> result = new List<IActivityDependency>();
            if (list != null)
            {
                foreach (IActivityDependency dependency in list)
                {
                    if (dependency.ToActivity == to)
                        result.Add(dependency);
                }
            }
            return result;
        }

        public IList<IActivityDependency> GetSuccessors(IActivity from)
        {
            IList<IActivityDependency> list = this[from];
            IList<IActivityDependency> result = new List<IActivityDependency>();
            if (list != null)
            {
                foreach (IActivityDependency dependency in list)
                {
                    if (dependency.FromActivity == from)
                        result.Add(dependency);
                }
            }
            return result;
        }

        /// <summary>
        /// The index is updated before the base class raises events, so handlers see lookups that
        /// match the collection. Move is skipped because the same items remain.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Move && e.OldItems != null)
            {
                foreach (var oi in e.OldItems)
                {
                    var dependency = (IActivityDependency)oi;
                    UnsubscribeToChildEvents(dependency);
                    ClearDependencyCacheInfo(dependency);
                    dependency.Dispose();
                }
            }

            if (e.Action != NotifyCollectionChangedAction.Move && e.NewItems != null)
            {
                foreach (var ni in e.NewItems)
                {
                    var dependency = (IActivityDependency)ni;
                    CacheDependencyInfo(dependency);
                    SubscribeToChildEvents(dependency);
                }
            }

            // The finally resets the flag even if a handler throws.
            try
            {
                _inCollectionChanged = true;
                base.OnCollectionChanged(e);
            }
            finally
            {
                _inCollectionChanged = false;
            }
        }

        private void SubscribeToChildEvents(IActivityDependency dependency)
        {
        }

        private void UnsubscribeToChildEvents(IActivityDependency dependency)
        {
        }

        protected override void SetItem(int index, IActivityDependency item)
        {
            // the replaced and the new item are uncached, disposed and cached in OnCollectionChanged
            base.SetItem(index, item);
        }

        /// <summary>
        /// Adds the dependency under both endpoints; both must be non-null because they become
        /// dictionary keys.
        /// </summary>
        private void CacheDependencyInfo(IActivityDependency dependency)
        {
            IActivity fromActivity = dependency.FromActivity, toActivity = dependency.ToActivity;
            if (!_depByActivities.ContainsKey(fromActivity))
                _depByActivities[fromActivity] = new List<IActivityDependency>();
            List<IActivityDependency> list = _depByActivities[fromActivity];
            list.Add(dependency);

            if (!_depByActivities.ContainsKey(toActivity))
                _depByActivities[toActivity] = new List<IActivityDependency>();
            list = _depByActivities[toActivity];
            list.Add(dependency);
        }

        /// <summary>
        /// Expects the dependency to be indexed under both endpoints; a missing key throws
        /// KeyNotFoundException. Emptied lists are removed so the indexer returns null for them.
        /// </summary>
        private void ClearDependencyCacheInfo(IActivityDependency dependency)
        {
            IActivity fromActivity = dependency.FromActivity, toActivity = dependency.ToActivity;
            _depByActivities[fromActivity].Remove(dependency);
            if (_depByActivities[fromActivity].Count == 0)
                _depByActivities.Remove(fromActivity);

            _depByActivities[toActivity].Remove(dependency);
            if (_depByActivities[toActivity].Count == 0)
                _depByActivities.Remove(toActivity);
        }

        /// <summary>
        /// Returns a read-only view of the activity's list, or null when the activity has no
        /// dependencies.
        /// </summary>
        public IList<IActivityDependency> this[IActivity activity]
        {
            get
            {
                if (_depByActivities.ContainsKey(activity))
                    return _depByActivities[activity].AsReadOnly();
                else
                    return null;
            }
        }
    }
}
