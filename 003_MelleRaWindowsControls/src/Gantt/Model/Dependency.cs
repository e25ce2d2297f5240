/*
 * Links two activities with a typed constraint plus a lag and keeps the second activity scheduled
 * against the first. It watches both activities' start and end times and its own Type and Lag. On
 * a change it queues a delayed update unless the model is being built, and that update ends in
 * EnsureActivityOrder, which shifts ToActivity forward or applies a preferred start time.
 * ComputeErrorTimeSpan and ComputeLatestToActivityStartTime turn the type into the times compared;
 * CanMoveActivityTo tests a proposed start without moving anything.
 */
using System;
using System.Linq;
using System.ComponentModel;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class Dependency : IActivityDependency, INotifyPropertyChanged, IDisposable, IUIUpdateable
    {
        private IActivity _fromActivity;
        private IActivity _toActivity;
        private DependencyType _type;
        private TimeSpan _lag;
        private object _tag;


        private IGanttModel Model { get; set; }

        internal Dependency(IGanttModel model, IActivity from, IActivity to) :
            this(model, from, to, DependencyType.FinishToStart)
        {
        }

        /// <summary>
        /// Set while EnsureActivityOrder runs, so moving ToActivity, whose StartTime change comes
        /// back here, cannot start a nested enforcement.
        /// </summary>
        bool ensuringActivityOrder = false;

        /// <summary>
        /// The endpoints are set before their events are hooked, and the first update is queued
        /// only once type and lag are in place.
        /// </summary>
        internal Dependency(IGanttModel model, IActivity from, IActivity to, DependencyType type)
        {
            this.Model = model;
            FromActivity = from;
            ToActivity = to;

            Type = type;
            Lag = TimeSpan.Zero;

            FromActivity.PropertyChanged += new PropertyChangedEventHandler(Activity_PropertyChanged);
            ToActivity.PropertyChanged += new PropertyChangedEventHandler(Activity_PropertyChanged);

            TryUpdate();
        }

        public void Dispose()
        {
            FromActivity.PropertyChanged -= new PropertyChangedEventHandler(Activity_PropertyChanged);
            ToActivity.PropertyChanged -= new PropertyChangedEventHandler(Activity_PropertyChanged);

            DelayUpdateUtil.RemoveUpdates(this);

            // by disposing the dependency, the "ToActivity" can move forward due to its preferred start time
            if (ToActivity is BaseActivity && ((BaseActivity)ToActivity).IsDisposed)
                return;

            this.Model.ApplyPreferredStartTimeOnActivity(ToActivity, ToActivity.PreferredStartTime);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every property change also passes through MonitorThisChanges, so edits to Type or Lag
        /// reschedule the constraint check.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));

            MonitorThisChanges(name);
        }

        private void TryUpdate()
        {
            if (!DataBoundGanttModel.IsBuildingModel)
                DelayUpdateUtil.TryDelayedUpdate(this, null);
        }

        private void MonitorThisChanges(string propertyName)
        {
            if (propertyName == "Type" ||
                propertyName == "Lag")
            {
                TryUpdate();
            }
        }

        /// <summary>
        /// The predecessor's SortOrder feeds the successor's PredecessorIndexString, so a SortOrder
        /// change is reported as a change on the successor.
        /// </summary>
        void Activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "StartTime" || e.PropertyName == "EndTime")
                TryUpdate();
            else if (sender == this.FromActivity && e.PropertyName == "SortOrder")
            {
                if (ToActivity is BaseActivity)
                    ((BaseActivity)ToActivity).OnPropertyChanged("PredecessorIndexString");
            }
        }

        #region IUIUpdateable Members

        /// <summary>
        /// A partial update is handled as a full one, since checking this constraint is a single
        /// step.
        /// </summary>
        void IUIUpdateable.PartialUpdate(object tag)
        {
            ((IUIUpdateable)this).TotalUpdate();
        }

        void IUIUpdateable.TotalUpdate()
        {
            EnsureActivityOrder();
        }

        #endregion

        public IActivity FromActivity
        {
            get { return _fromActivity; }
            private set
            {
                if (_fromActivity != value)
                {
                    _fromActivity = value;
                    OnPropertyChanged("FromActivity");
                }
            }
        }

        public IActivity ToActivity
        {
            get { return _toActivity; }
            private set
            {
                if (_toActivity != value)
                {
                    _toActivity = value;
                    OnPropertyChanged("ToActivity");
                }
            }
        }

        public DependencyType Type
        {
            get { return _type; }
            set
            {
                if (_type != value)
                {
                    _type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

        public TimeSpan Lag
        {
            get { return _lag; }
            set
            {
                if (_lag != value)
                {
                    _lag = value;
                    OnPropertyChanged("Lag");
                }
            }
        }

        /// <summary>
        /// This is a utility property if you want to keep some metadata info associated with this
        /// dependency.
        /// </summary>
        public object Tag
        {
            get { return _tag; }
            set
            {
                if (_tag != value)
                {
                    _tag = value;
                    OnPropertyChanged("Tag");
                }
            }
        }

        /// <summary>
        /// Check if the activity can be moved "to" to the specified start time and with the specified work time schedule. This
        /// considers the dependency constraint between this dependency's "from" activity and the given start time.
        /// </summary>
        /// <param name="startTime"></param>
        /// <returns></returns>
        public bool CanMoveActivityTo(IActivity activity, DateTime startTime, WorkTimeSchedule schedule)
        {
            // Only ToActivity is checked; any other activity passes. The proposed start is
            // converted to valid times, with the end in d. The move fails if the resulting gap is
            // negative, or if the converted start is earlier than a valid start computed from
            // startTime - error with Lag and the effort.
            if (activity == this._toActivity)
            {
                DateTime d = DateTime.MinValue;
                Model.ConvertToValidTimes(startTime, activity.Effort, schedule, ref startTime, ref d);

                TimeSpan error = ComputeErrorTimeSpan(FromActivity.StartTime, FromActivity.EndTime, startTime, d);
                if (error < TimeSpan.Zero)
                    return false;

                DateTime d2 = Model.ConvertToValidStartTime(startTime - error, this.Lag, activity.Effort);
                if (startTime < d2)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Gives the start that ToActivity is held to. StartToStart uses the predecessor's start.
        /// FinishToFinish and StartToFinish first get a start from GetStart on the predecessor's
        /// end or start with ToActivity's effort. FinishToStart, None and unknown types use the
        /// predecessor's end. Each case passes Lag and the effort through ConvertToValidStartTime.
        /// </summary>
        public DateTime ComputeLatestToActivityStartTime()
        {
            DateTime baseStartTime = DateTime.MinValue;

            switch (this.Type)
            {
                case DependencyType.FinishToStart:
                    break;
                case DependencyType.StartToStart:
                    return this.Model.ConvertToValidStartTime(FromActivity.StartTime, this.Lag, ToActivity.Effort);
                case DependencyType.FinishToFinish:
                    baseStartTime = this.Model.GetStart(FromActivity.EndTime, ToActivity.Effort);
                    return this.Model.ConvertToValidStartTime(baseStartTime, this.Lag, ToActivity.Effort);
                case DependencyType.StartToFinish:
                    baseStartTime = this.Model.GetStart(FromActivity.StartTime, ToActivity.Effort);
                    return this.Model.ConvertToValidStartTime(baseStartTime, this.Lag, ToActivity.Effort);
                case DependencyType.None:
                    break;
                default:
                    break;
            }
            return this.Model.ConvertToValidStartTime(FromActivity.EndTime, this.Lag, ToActivity.Effort);
        }

        /// <summary>
        /// Returns when the model does not enforce constraints, when already running, or when the
        /// model says ToActivity should not be enforced. A ToActivity starting earlier than the
        /// computed time is shifted forward to it. One starting later is given that time through
        /// ApplyPreferredStartTimeOnActivity, except while the model is being built.
        /// </summary>
        public void EnsureActivityOrder()
        {
            if (!Model.EnforceDependencyConstraints || ensuringActivityOrder)
            {
                return;
            }
            try
            {
                ensuringActivityOrder = true;

                // This return sits inside the try, so the finally still clears the guard.
                if (!BaseGanttModel.ShouldEnforceDependency(this.ToActivity, this.Model))
                    return;

                TimeSpan error = ComputeErrorTimeSpan(FromActivity.StartTime, FromActivity.EndTime, ToActivity.StartTime, ToActivity.EndTime);

                DateTime latestAllowedActivityStartTime = ComputeLatestToActivityStartTime();
                if (ToActivity.StartTime < latestAllowedActivityStartTime)
                {
                    error = -error;
                    //
                    // start later than "from" activity
                    //
                    if (error < TimeSpan.Zero)
                        error = TimeSpan.Zero;

                    ToActivity.ShiftForwardTo(latestAllowedActivityStartTime);
                }
                else if (ToActivity.StartTime > latestAllowedActivityStartTime &&
                    !DataBoundGanttModel.IsBuildingModel)
                {
                    Model.ApplyPreferredStartTimeOnActivity(ToActivity, latestAllowedActivityStartTime);
                }
            }
            finally
            {
                ensuringActivityOrder = false;
            }
        }

        /// <summary>
        /// Gap between the constrained points of the two activities for this type; a negative value
        /// means they overlap. Example: FinishToStart with the predecessor ending at 10:00 and the
        /// successor starting at 12:00 gives +2h, and a start at 9:00 gives -1h. None and unknown
        /// types use the FinishToStart rule.
        /// </summary>
        private TimeSpan ComputeErrorTimeSpan(DateTime fromStart, DateTime fromEnd, DateTime toStart, DateTime toEnd)
        {
            TimeSpan error = TimeSpan.Zero;
            switch (this.Type)
            {
                case DependencyType.FinishToFinish:
                    error = toEnd - fromEnd;
                    break;
                case DependencyType.StartToFinish:
                    error = toEnd - fromStart;
                    break;
                case DependencyType.StartToStart:
                    error = toStart - fromStart;
                    break;
                default:
                case DependencyType.FinishToStart:
                    error = toStart - fromEnd;
                    break;
            }
            return error;
        }

        /// <summary>
        /// Formats as predecessor name, slash, successor name, then the dependency type.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} / {1}; {2}", FromActivity.ActivityName, ToActivity.ActivityName, Type);
        }
    }
}
