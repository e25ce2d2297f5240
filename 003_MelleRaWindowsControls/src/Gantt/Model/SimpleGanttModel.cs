using System;
using MelleRa.Windows.Controls.Gantt;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// A very simple implementation of an IGanttModel.
    /// <para>This gantt model contains a single list (Activities) which is always returned by Model.Activities and 
    /// Model.RootActivity.ChildActivities.  Resources are generated on-the-fly as their name is set on assigned activities;
    /// querying model.Resources adds them to the list and ensures that there's a single resource instance per name identified.
    /// </para>
    /// </summary>
    public class SimpleGanttModel : BaseGanttModel
    {
        /// <summary>
        /// Delegates to the schedule overload with the stock 8x5 work-time schedule, so both
        /// constructors end in the same base call.
        /// </summary>
        public SimpleGanttModel()
            : this(WorkTimeSchedule.Schedule8X5)
        { }

        /// <summary>
        /// The two nulls go to the base model unchanged; what they stand for is set by the base
        /// class.
        /// </summary>
        public SimpleGanttModel(WorkTimeSchedule schedule)
            : base(schedule, null, null)
        { }

        public override IActivity CreateNewActivity(object optionalArg)
        {
            // Defaults to adding the new activity to the bound Activities list.
            return CreateNewActivity(optionalArg, true);
        }

        /// <summary>
        /// A supplied argument must be a SimpleActivity and is reused as is rather than copied; any
        /// other non-null type throws NotSupportedException.
        /// </summary>
        public override IActivity CreateNewActivity(object optionalArg, bool addToBoundList)
        {
            IActivity newActivity = null;

            if (optionalArg != null)
            {
                if (optionalArg is SimpleActivity)
                {
                    // The caller's instance becomes the model's activity; it is only added to
                    // Activities when addToBoundList is true.
                    newActivity = (SimpleActivity)optionalArg;
                    if (addToBoundList)
                        Activities.Add(newActivity);
                }
                else
                    throw new NotSupportedException(string.Format("Expected type SimpleActivity but encountered type {0} in SimpleGanttModel.CreateNewActivity", optionalArg.GetType()));
            }
            else
            {
                // With no argument a fresh activity is created; it is only added to Activities
                // when addToBoundList is true.
                var act = new SimpleActivity(this);
                if (addToBoundList)
                    Activities.Add(act);
                newActivity = act;
            }

            // The event fires on both paths, including a passed-in activity that was not added to
            // the list.
            OnNewActivityAdded(new NewActivityAddedEventArgs(newActivity, null, -1));
            return newActivity;
        }
    }

    /// <summary>
    /// A public implementation of BaseActivity, the default implementations of IActivity
    /// </summary>
    public class SimpleActivity : BaseActivity
    {
        public SimpleActivity(IGanttModel model)
            : base(model)
        { }

        /// <summary>
        /// The argument is ignored; the child always shares this activity's model and is appended
        /// to ChildActivities.
        /// </summary>
        public override IActivity CreateNewChildActivity(object optionalArg)
        {
            var act = new SimpleActivity(this.Model);
            ChildActivities.Add(act);
            return act;
        }
    }

    public class SimpleGanttResource : BaseGanttResource
    {
        #region ResourceName
        private string _name;

        /// <summary>
        /// The user-visible (diplay) name of this resource.
        /// </summary>
        public override string ResourceName
        {
            get
            {
                return _name;
            }

            set
            {
                // Raises ResourceName only on a real change, so assigning the same name twice
                // notifies once.
                if (value != _name)
                {
                    _name = value;
                    OnPropertyChanged("ResourceName");
                }
            }
        }
        #endregion ResourceName

        #region ResourceID
        string _id;

        /// <summary>
        /// The unique identifier for this resource. Returns ResourceName unless it was explicitly set.  
        /// This allows you to create resources with friendlier names and not worry about multiple resource instances mapping to the same name.
        /// </summary>
        public override string ResourceID
        {
            get
            {
                // A null or empty id falls back to the name, so resources without an explicit id
                // are keyed by name and two with the same name share one id.
                if (string.IsNullOrEmpty(_id))
                    return _name;
                return _id;
            }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    OnPropertyChanged("ResourceID");
                }
            }
        }
        #endregion ResourceID

        #region Schedule
        WorkTimeSchedule _schedule;

        public override WorkTimeSchedule Schedule
        {
            get { return _schedule; }
            // Unlike the other properties this setter raises no change notification.
            set { _schedule = value; }
        }
        #endregion 

        public override string ToString()
        {
            // May return null when no name has been set.
            return ResourceName;
        }
    }
}
