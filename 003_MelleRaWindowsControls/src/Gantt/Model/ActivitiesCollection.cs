/*
 * Keeps the child activities of one parent activity and derives summary values from them: start,
 * preferred start and end times, cumulative effort and progress. Adding or removing a child hooks
 * or unhooks its events and sets or clears its parent. It also renumbers WBS IDs from the first
 * changed index and adjusts effort and progress without rescanning. Child time changes are queued
 * through DelayUpdateUtil and reach the IUIUpdateable members, where an activity tag widens the
 * bounds and any other tag recomputes everything. Summary times and effort are only tracked when
 * the model's AutoCalculateSummaryTaskTimes is on, and derived values are published through
 * PropertyChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Collections.Specialized;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class ActivitiesCollection : ObservableCollection<IActivity>, IUIUpdateable, IDisposable
    {
        /// <summary>
        /// Activity that owns these children; may be null, in which case no parent events are
        /// hooked and UpdateProgressPercent returns without changing anything.
        /// </summary>
        private IActivity _parent;
        private IGanttModel _model;

        /// <summary>
        /// used to distinguish updates from the parent and updates from changes in the collection's model.
        /// </summary>
        internal bool isRecalculatingTimes;

        private bool _disposed = false;

        // these values are normally calculated based on the child activities
        private DateTime _startTime = DateTime.MaxValue;
        /// <summary>
        /// Starts at MinValue, as _startTime starts at MaxValue, so the first child's end and start
        /// win the comparisons in UpdateTimes.
        /// </summary>
        private DateTime _endTime = DateTime.MinValue;
        private DateTime _prefStartTime = DateTime.MinValue;
        private TimeSpan _cumEffort = TimeSpan.Zero;
        /// <summary>
        /// -1 marks progress as never computed; the ProgressPercent getter reports it as 0, and
        /// UpdateProgressPercentForChild reads the getter, so a first child averages from 0.
        /// </summary>
        private double _progressPercent = -1;

        /// <summary>
        /// Hooks the parent's PropertyChanged so that a new DefaultWBSID on the parent renumbers
        /// the children; Dispose unhooks the same handler.
        /// </summary>
        public ActivitiesCollection(IActivity parent, IGanttModel model)
        {
            _parent = parent;
            _model = model;
            _progressPercent = -1;

            if (_parent != null)
                _parent.PropertyChanged += new PropertyChangedEventHandler(_parent_PropertyChanged);
        }

        /// <summary>
        /// Disposes every child but leaves them in the collection; setting _disposed makes
        /// PartialUpdate and TotalUpdate ignore any update still queued for this collection.
        /// </summary>
        public void Dispose()
        {
            foreach (var activity in this)
                activity.Dispose();

            _disposed = true;

            if (_parent != null)
                _parent.PropertyChanged -= new PropertyChangedEventHandler(_parent_PropertyChanged);
        }


        void _parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DefaultWBSID")
            {
                UpdateChildWBSIDs();
            }
        }

        /// <summary>
        /// Asks the model for a WBS ID for each child in index order, and returns at once unless
        /// the model is a BaseGanttModel that can provide them.
        /// </summary>
        internal void UpdateChildWBSIDs()
        {
            if (!IsWBSCalcEnabled())
                return;

            for (int i = 0; i < this.Count; i++)
            {
                UpdateChildWBSID(i);
            }

        }

        /// <summary>
        /// The event args carry the child, its current WBSID, its index and this collection, and
        /// the handler's NewWBSID becomes the child's DefaultWBSID. The cast expects a
        /// BaseGanttModel, which callers confirm through IsWBSCalcEnabled first.
        /// </summary>
        private void UpdateChildWBSID(int childIndex)
        {
            IActivity child = this[childIndex];

            var args = new ProvideDefaultWBSIDEventArgs(child, child.WBSID, childIndex, this);
            ((BaseGanttModel)this.Model).RaiseProvideWBSID(args);
            child.DefaultWBSID = args.NewWBSID;
        }

        private bool IsWBSCalcEnabled()
        {
            var model = this.Model as BaseGanttModel;
            if (model == null || !model.CanProvideWBSID())
                return false;
            return true;
        }


        private IGanttModel Model
        {
            get { return _model; }
        }

        /// <summary>
        /// A Reset notification carries no OldItems, so OnCollectionChanged cannot unhook the
        /// children; it is done here, before the base class empties the list.
        /// </summary>
        protected override void ClearItems()
        {
            if (this.Model.AutoCalculateSummaryTaskTimes)
            {
                foreach (var activity in this)
                    UnsubscribeToChildEvents(activity);
            }

            base.ClearItems();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);

            // int.MaxValue means no index changed; otherwise it becomes the smaller of the old and
            // new starting indexes. Example: moving a child from index 5 to 1 gives 1, so children
            // from index 1 to the end are renumbered.
            int minStartChangingIndex = int.MaxValue;

            if (e.OldItems != null)
            {
                minStartChangingIndex = e.OldStartingIndex;
                foreach (var obj in e.OldItems)
                {
                    var activity = (IActivity)obj;
                    // A Move keeps the same children in the collection, so their subscriptions
                    // stay as they are.
                    if (e.Action != NotifyCollectionChangedAction.Move)
                        UnsubscribeToChildEvents(activity);
                }
            }

            if (e.NewItems != null)
            {
                minStartChangingIndex = minStartChangingIndex < e.NewStartingIndex ? minStartChangingIndex : e.NewStartingIndex;
                foreach (var obj in e.NewItems)
                {
                    var activity = (IActivity)obj;
                    if (e.Action != NotifyCollectionChangedAction.Move)
                        SubscribeToChildEvents(activity);
                }
            }

            if (minStartChangingIndex != int.MaxValue && IsWBSCalcEnabled())
            {
                // update WBSID for all its siblings, starting from the minStartChangeIndex, because it may shift a few entries
                for (int i = minStartChangingIndex; i < this.Count; i++)
                {
                    UpdateChildWBSID(i);
                }
            }

            // With no children left, the bounds return to their empty values so the next added
            // child sets them again through UpdateTimes.
            if ((e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Reset) &&
                this.Count == 0 /* means we just removed all items */ &&
                this.Model.AutoCalculateSummaryTaskTimes)
            {
                // reset values, since there is no more children
                StartTime = DateTime.MaxValue;
                EndTime = DateTime.MinValue;
                PreferredStartTime = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Hooks a newly added child. Its progress is folded into the average unless the model is
        /// being built, it receives this collection's parent, and its collection changes are
        /// forwarded. With summary times on, its property and constraint events are hooked, it is
        /// pushed to at least its constrained start, an update tagged with the child is queued and
        /// its cumulative effort is added. The cast to BaseActivity there requires children to
        /// derive from it.
        /// </summary>
        protected virtual void SubscribeToChildEvents(IActivity activity)
        {
            if (!DataBoundGanttModel.IsBuildingModel)
                UpdateProgressPercentForChild(activity, true);

            if (activity is BaseActivity)
                ((BaseActivity)activity).Parent = _parent;

            activity.ChildCollectionChanged +=
                new NotifyCollectionChangedEventHandler(activity_ChildCollectionChanged);

            if (!this.Model.AutoCalculateSummaryTaskTimes)
                return;

            activity.PropertyChanged += new PropertyChangedEventHandler(activity_PropertyChanged);
            activity.AdjustStartTimeForConstraints += new AdjustStartTimeForConstraintsEventHandler(activity_AdjustStartTimeForConstraints);

            //
            // ensure that our start time for this child is at least shifted to the constrained time
            //
            DateTime constraintTime = ((BaseActivity)activity).ComputeConstrainedStartTime();
            // The shift also applies when the start equals the constraint time, and it happens
            // before the update is queued so the bounds see the shifted start.
            if (activity.StartTime <= constraintTime)
            {
                activity.ShiftForwardTo(constraintTime);
            }

            DelayUpdateUtil.TryDelayedUpdate(this, activity);
            // !!! not computing for EndTime, etc, because they are usually calculated based on the start time anyway
            UpdateEffort(TimeSpan.Zero, activity.CumulativeEffort);
        }

        /// <summary>
        /// Reverses SubscribeToChildEvents and subtracts the child's effort. The null tag makes
        /// PartialUpdate fall back to a full TotalUpdate, since losing a child can shrink the
        /// bounds, which the incremental path cannot handle.
        /// </summary>
        protected virtual void UnsubscribeToChildEvents(IActivity activity)
        {
            if (activity is BaseActivity)
                ((BaseActivity)activity).Parent = null;

            activity.ChildCollectionChanged -=
                new NotifyCollectionChangedEventHandler(activity_ChildCollectionChanged);

            if (!this.Model.AutoCalculateSummaryTaskTimes)
                return;

            activity.PropertyChanged -= new PropertyChangedEventHandler(activity_PropertyChanged);
            activity.AdjustStartTimeForConstraints -= new AdjustStartTimeForConstraintsEventHandler(activity_AdjustStartTimeForConstraints);

            DelayUpdateUtil.TryDelayedUpdate(this, null); // clears "dirty" flag
            UpdateEffort(activity.CumulativeEffort, TimeSpan.Zero);
        }

        void activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnChildPropertyChanged(sender as IActivity, e);
        }

        /// <summary>
        /// This method is called because a BaseActivity has had one of its properties changed.
        /// </summary>
        /// <param name="child"></param>
        /// <param name="e"></param>
        protected virtual void OnChildPropertyChanged(IActivity child, PropertyChangedEventArgs e)
        {
            // Time changes are deferred and processed together; effort is adjusted at once from
            // the old and new values carried by the event.
            if (e.PropertyName == "StartTime" ||
                e.PropertyName == "EndTime" ||
                e.PropertyName == "PreferredStartTime")
                DelayUpdateUtil.TryDelayedUpdate(this, child);

            // CumulativeEffort notifications must use PropertyChangedWithOldValueEventArgs; any
            // other args type makes this cast throw InvalidCastException.
            if (e.PropertyName == "CumulativeEffort")
                UpdateEffort((TimeSpan)((PropertyChangedWithOldValueEventArgs)e).OldValue, child.CumulativeEffort);

            // Progress is recomputed over all children, but not while DelayUpdateUtil is running
            // updates; effort changes count only when a custom progress calculation may depend on
            // them.
            if (e.PropertyName == "ProgressPercent" ||
                (Model.CustomProgressCalculation != null && (e.PropertyName == "Effort" || e.PropertyName == "CumulativeEffort")))
                if (!DelayUpdateUtil.IsUpdating)
                    UpdateProgressPercent();
        }

        private void DelayUpdate(IActivity activity)
        {
            DelayUpdateUtil.TryDelayedUpdate(this, activity);
        }

        /// <summary>
        /// Swaps a child's old contribution for its new one. Example: total 10h, a child goes from
        /// 3h to 5h, giving 10 - 3 + 5 = 12h. Adding passes zero as the old value, removing passes
        /// zero as the new one.
        /// </summary>
        private void UpdateEffort(TimeSpan oldValue, TimeSpan newValue)
        {
            TimeSpan newCumEffort = CumulativeEffort;
            newCumEffort -= oldValue;
            newCumEffort += newValue;
            CumulativeEffort = newCumEffort;
        }

        /// <summary>
        /// Incremental path: a child at or before the current starts, and at or after the current
        /// end, can only widen the bounds. Any other case may mean the bounds shrank, so
        /// RecalculateTimes rescans all children. Example: bounds 1st to 10th, a child moves to 3rd
        /// to 12th; its start is after the 1st, so a full rescan runs.
        /// </summary>
        private void UpdateTimes(IActivity activity)
        {
            if (!this.Model.AutoCalculateSummaryTaskTimes)
                return;

            isRecalculatingTimes = true;

            // update the start time if it is lower
            bool needsTotalUpdate = false;
            if (activity.StartTime <= StartTime)
                StartTime = activity.StartTime;
            else
                needsTotalUpdate = true;

            if (activity.PreferredStartTime <= PreferredStartTime)
                PreferredStartTime = activity.PreferredStartTime;
            else
                needsTotalUpdate = true;

            // The end is only widened when both starts were widened; otherwise the rescan covers
            // the end as well.
            if (!needsTotalUpdate)
            {
                // update the end time if it is earlier
                if (activity.EndTime >= EndTime)
                    EndTime = activity.EndTime;
                else
                    needsTotalUpdate = true;
            }

            isRecalculatingTimes = false;

            if (needsTotalUpdate)
                RecalculateTimes();
        }

        /// <summary>
        /// Scans every child for the earliest start and preferred start and the latest end, then
        /// sets all three inside one DelayUpdates scope. With no children the current values are
        /// left unchanged.
        /// </summary>
        public void RecalculateTimes()
        {
            if (!this.Model.AutoCalculateSummaryTaskTimes)
                return;

            isRecalculatingTimes = true;

            if (this.Count > 0)
            {
                DateTime min = DateTime.MaxValue, max = DateTime.MinValue, minPref = DateTime.MaxValue;

                foreach (var activity in this)
                {
                    if (activity.StartTime < min)
                        min = activity.StartTime;
                    if (activity.PreferredStartTime < minPref)
                        minPref = activity.PreferredStartTime;
                    if (activity.EndTime > max)
                        max = activity.EndTime;
                }

                using (new DelayUpdates())
                {
                    StartTime = min;
                    EndTime = max;
                    PreferredStartTime = minPref;
                }
            }

            isRecalculatingTimes = false;
        }

        /// <summary>
        /// Gives 0 with no children or with summary times off. Otherwise it uses the model's custom
        /// calculation for the parent, or the plain average of child progress. Example: children at
        /// 20, 50 and 80 give 150 / 3 = 50.
        /// </summary>
        private void UpdateProgressPercent()
        {
            if (_parent == null)
                return;

            if (this.Count == 0 || !this.Model.AutoCalculateSummaryTaskTimes)
            {
                ProgressPercent = 0;
            }
            else if (this.Model.CustomProgressCalculation != null)
            {
                ProgressPercent = this.Model.CustomProgressCalculation(_parent);
            }
            else
            {
                double progr = 0;

                foreach (var activity in this)
                {
                    progr += activity.ProgressPercent;
                }

                ProgressPercent = progr / this.Count;
            }
        }

        /// <summary>
        /// Updates the average without a rescan. When adding, Count already includes the child, so
        /// the old average is weighted by Count - 1. Example: average 50 over two children, a child
        /// at 80 is added: (50 * 2 + 80) / 3 = 60. The remove branch undoes this with Count + 1.
        /// </summary>
        private void UpdateProgressPercentForChild(IActivity child, bool added)
        {
            if (this.Model.CustomProgressCalculation != null && _parent != null)
            {
                ProgressPercent = this.Model.CustomProgressCalculation(_parent);
            }
            else
            {
                double progr;

                if (added)
                {
                    progr = ProgressPercent * (this.Count - 1);
                    progr += child.ProgressPercent;
                    ProgressPercent = progr / this.Count;
                }
                else
                {
                    if (this.Count == 0)
                        ProgressPercent = 0;
                    else
                    {
                        progr = ProgressPercent * (this.Count + 1);
                        progr -= child.ProgressPercent;
                        ProgressPercent = progr / this.Count;
                    }
                }
            }
        }

        #region IUIUpdateable Members

        /// <summary>
        /// An activity tag means one child changed and takes the incremental path; any other tag
        /// recomputes both times and progress.
        /// </summary>
        void IUIUpdateable.PartialUpdate(object tag)
        {
            if (_disposed)
                return;

            if (tag is IActivity)
                UpdateTimes(tag as IActivity);
            else
                ((IUIUpdateable)this).TotalUpdate();
        }

        void IUIUpdateable.TotalUpdate()
        {
            if (_disposed)
                return;

            RecalculateTimes();
            UpdateProgressPercent();
        }

        #endregion



        void activity_AdjustStartTimeForConstraints(object sender, AdjustStartTimeEventArgs args)
        {
            OnAdjustStartTimeForConstraints(args);
        }


        /// <summary>
        /// Passes the grandchild collection change on with the child as sender, so subscribers can
        /// tell which child's collection changed.
        /// </summary>
        void activity_ChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnChildCollectionChanged(sender, e);
        }

        #region properties

        /// <summary>
        /// Like the other setters below, PropertyChanged is raised only when the value differs, so
        /// repeated equal assignments in UpdateTimes and RecalculateTimes stay silent.
        /// </summary>
        public DateTime StartTime
        {
            get { return _startTime; }
            internal set
            {
                if (_startTime != value)
                {
                    _startTime = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("StartTime"));
                }
            }
        }

        public DateTime PreferredStartTime
        {
            get { return _prefStartTime; }
            internal set
            {
                if (_prefStartTime != value)
                {
                    _prefStartTime = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("PreferredStartTime"));
                }
            }
        }

        public DateTime EndTime
        {
            get { return _endTime; }
            internal set
            {
                if (_endTime != value)
                {
                    _endTime = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("EndTime"));
                }
            }
        }

        public TimeSpan CumulativeEffort
        {
            get { return _cumEffort; }
            internal set
            {
                if (_cumEffort != value)
                {
                    _cumEffort = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("CumulativeEffort"));
                }
            }
        }

        public double ProgressPercent
        {
            // Reads the -1 "never computed" sentinel as 0.
            get { return _progressPercent == -1 ? 0 : _progressPercent; }
            internal set
            {
                if (_progressPercent != value)
                {
                    _progressPercent = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ProgressPercent"));
                }
            }
        }

        #endregion properties

        #region events

        protected void OnAdjustStartTimeForConstraints(AdjustStartTimeEventArgs args)
        {
            if (AdjustStartTimeForConstraints != null)
                AdjustStartTimeForConstraints(this, args);
        }


        /// <summary>
        /// Handle this event to adjust the computed time for constraints.
        /// </summary>
        public event AdjustStartTimeForConstraintsEventHandler AdjustStartTimeForConstraints;

        /// <summary>
        /// This event is fired when the children collection is changed. This doesn't mean the individual
        /// child activities are changed.
        /// </summary>
        public event NotifyCollectionChangedEventHandler ChildCollectionChanged;


        protected void OnChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (ChildCollectionChanged != null)
                ChildCollectionChanged(sender, args);
        }


        /// <summary>
        /// This event is fired when one of the activities in the child collection is changed.
        /// The child's start/end time can change due to constraints, or duration changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this class's own PropertyChanged first, then the base notification, with the same
        /// event args.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);

            base.OnPropertyChanged(e);
        }

        #endregion events
    }
}
