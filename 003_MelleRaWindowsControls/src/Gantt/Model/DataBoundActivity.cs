/*
 * Keeps a Gantt activity and a bound data object in step, using one ValueBinder per activity
 * property. Data flows in through BoundData_ValueChanged, which copies a binder's value onto the
 * matching activity property. Data flows out through OnPropertyChanged, which writes activity
 * values back into the binders. Two flags guard each direction so a write is not echoed back:
 * IgnoreSelfUpdates is raised while values come in, and IgnoreBDUpdates while they go out.
 * CreateNewChildActivity reuses this activity's bindings for a child, transfers its ID and WBS,
 * adds it to ChildActivities and then transfers the remaining data in a fixed order.
 */
using MelleRa.Windows.Controls.FlexyGantt;
using MelleRa.Windows.Controls.Gantt.Utils;
using System;
using System.Linq;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// DataBound implementation of an activity. Interacts with an underlying data object
    /// and uses data binding mechanisms as facilitated by the ValueBinder class.
    /// </summary>
    public class DataBoundActivity : BaseActivity, ISupportsOverlapInfo
    {
        /// <summary>
        /// The data object that every binder reads from and writes to; it is exposed read-only as
        /// DataSource.
        /// </summary>
        object _boundObject;

        /// <summary>
        /// One binder per activity property, all created in the constructor on _boundObject. They
        /// share BoundData_ValueChanged as their change handler, which tells them apart by
        /// reference.
        /// </summary>
        ValueBinder<int> _idBinder;
        ValueBinder<int> _indentBinder;
        ValueBinder<int> _sortOrderBinder;
        ValueBinder<string> _nameBinder;
        ValueBinder<string> _descBinder;
        ValueBinder<string> _predIndexBinder;
        ValueBinder<string> _assignedResourcesBinder;
        ValueBinder<string> _wbsIdBinder;
        ValueBinder<DateTime> _startTimeBinder;
        ValueBinder<DateTime> _prefStartTimeBinder;
        ValueBinder<DateTime> _endTimeBinder;
        ValueBinder<TimeSpan> _effortBinder;
        ValueBinder<double> _progressPercentBinder;
        ValueBinder<WorkTimeSchedule> _scheduleBinder;
        /// <summary>
        /// Starts at -1, so the first assignment of any level, including 0, counts as a change and
        /// updates the child collection.
        /// </summary>
        int _indentLevel = -1;

        /// <summary>
        /// While true, BoundData_ValueChanged returns at once. OnPropertyChanged holds it true
        /// while writing to binders, so any ValueChanged raised by that write is not applied back
        /// to the activity.
        /// </summary>
        private bool _ignorebd = false;

        protected bool IgnoreBDUpdates
        {
            get { return _ignorebd; }
            set { _ignorebd = value; }
        }

        /// <summary>
        /// True while a bound value is being copied into the activity. During that time
        /// OnPropertyChanged skips writing back to the binders, and OnTimesChanged skips base
        /// processing if an end-time binding exists.
        /// </summary>
        private bool _ignoreself = false;

        /// <summary>
        /// By default while creating GanttActivityBinding, we create binding to update both ways i.e data holder and activity. 
        /// If you want only one way binding then set this to true. Data Source = GanttActivityBinding and Target = Activity
        /// </summary>
        public bool IgnoreSelfUpdates
        {
            get { return _ignoreself; }
            protected set { _ignoreself = value; }
        }

        /// <summary>
        /// Wraps each Binding in its own binder on boundObject and routes every binder's
        /// ValueChanged to one handler. No values are copied into the activity here; callers such
        /// as CreateNewChildActivity call the Transfer methods afterwards.
        /// </summary>
        public DataBoundActivity(IGanttModel model,
            object boundObject,
            Binding idBinding,
            Binding sortOrderBinding,
            Binding nameBinding,
            Binding indentLevelBinding,
            Binding startTimeBinding,
            Binding prefStartTimeBinding,
            Binding effortBinding,
            Binding endTimeBinding,
            Binding predecessorIndexBinding,
            Binding progressPercentBinding,
            Binding scheduleBinding,
            Binding descriptionBinding,
            Binding assignedResourcesBinding,
            Binding wbsIDBinding)
            : base(model)
        {
            _boundObject = boundObject;

            IgnoreBDUpdates           = false;
            IgnoreSelfUpdates         = false;

            _idBinder             = new ValueBinder<int>(_boundObject, idBinding);
            _nameBinder           = new ValueBinder<string>(_boundObject, nameBinding);
            _sortOrderBinder      = new ValueBinder<int>(_boundObject, sortOrderBinding);
            _indentBinder         = new ValueBinder<int>(_boundObject, indentLevelBinding);
            _startTimeBinder      = new ValueBinder<DateTime>(_boundObject, startTimeBinding);
            _prefStartTimeBinder  = new ValueBinder<DateTime>(_boundObject, prefStartTimeBinding);
            _effortBinder         = new ValueBinder<TimeSpan>(_boundObject, effortBinding);
            _endTimeBinder        = new ValueBinder<DateTime>(_boundObject, endTimeBinding);
            _predIndexBinder      = new ValueBinder<string>(_boundObject, predecessorIndexBinding);
            _progressPercentBinder = new ValueBinder<double>(_boundObject, progressPercentBinding);
            _scheduleBinder        = new ValueBinder<WorkTimeSchedule>(_boundObject, scheduleBinding);
            _descBinder           = new ValueBinder<string>(_boundObject, descriptionBinding);
            _assignedResourcesBinder = new ValueBinder<string>(_boundObject, assignedResourcesBinding);
            _wbsIdBinder             = new ValueBinder<string>(_boundObject, wbsIDBinding);

            _idBinder.ValueChanged            += new EventHandler(BoundData_ValueChanged);
            _nameBinder.ValueChanged          += new EventHandler(BoundData_ValueChanged);
            _sortOrderBinder.ValueChanged     += new EventHandler(BoundData_ValueChanged);
            _indentBinder.ValueChanged        += new EventHandler(BoundData_ValueChanged);
            _startTimeBinder.ValueChanged     += new EventHandler(BoundData_ValueChanged);
            _prefStartTimeBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
            _effortBinder.ValueChanged        += new EventHandler(BoundData_ValueChanged);
            _endTimeBinder.ValueChanged       += new EventHandler(BoundData_ValueChanged);
            _predIndexBinder.ValueChanged     += new EventHandler(BoundData_ValueChanged);
            _progressPercentBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
            _scheduleBinder.ValueChanged        += new EventHandler(BoundData_ValueChanged);
            _descBinder.ValueChanged          += new EventHandler(BoundData_ValueChanged);
            _assignedResourcesBinder.ValueChanged+=new EventHandler(BoundData_ValueChanged);
            _wbsIdBinder.ValueChanged        += new EventHandler(BoundData_ValueChanged);

            // To forward resource conversion data from user code to parent DataBoundGanttModel
            ((DataBoundActivitiesCollection)ChildActivities).ConvertResourceListFromResourceString 
                += ChildActivity_ConvertResourceListFromResourceString;

        }

        /// <summary>
        /// Base disposal runs first, then every binder is disposed and cleared. _idBinder serves as
        /// the marker, so a second call finds it null and skips the block.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if(_idBinder != null) 
            {
                _idBinder.Dispose();
                _idBinder = null;

                _nameBinder.Dispose();
                _nameBinder = null;

                _sortOrderBinder.Dispose();
                _sortOrderBinder = null;

                _indentBinder.Dispose();
                _indentBinder = null;

                _startTimeBinder.Dispose();
                _startTimeBinder = null;

                _prefStartTimeBinder.Dispose();
                _prefStartTimeBinder = null;

                _effortBinder.Dispose();
                _effortBinder = null;

                _endTimeBinder.Dispose();
                _endTimeBinder = null;

                _predIndexBinder.Dispose();
                _predIndexBinder = null;

                _progressPercentBinder.Dispose();
                _progressPercentBinder = null;

                _scheduleBinder.Dispose();
                _scheduleBinder = null;

                _descBinder.Dispose();
                _descBinder = null;

                _assignedResourcesBinder.Dispose();
                _assignedResourcesBinder = null;

                _wbsIdBinder.Dispose();
                _wbsIdBinder = null;
            }
        }

        /// <summary>
        /// Supplies the start time used when a bound start or preferred start is default(DateTime).
        /// Under ScheduleFrom.ProjectStartDate it is the model's project start; otherwise it is
        /// what the model's WorkTimeSchedule.GetStart returns for the project end date and this
        /// activity's Effort. The code casts Model to DataBoundGanttModel.
        /// </summary>
        protected override DateTime GetDefaultStartTime()
        {
            if (((DataBoundGanttModel)Model).ScheduleFrom == ScheduleFrom.ProjectStartDate)
                return ((DataBoundGanttModel)Model).ProjectStartDate;
            else
                return Model.WorkTimeSchedule.GetStart(((DataBoundGanttModel)Model).ProjectEndDate, Effort);
        }

        public object DataSource
        {
            get { return _boundObject; }
        }

        /// <summary>
        /// Passes a child collection's conversion request on through this activity's
        /// OnConvertResourceListFromResourceString. It reuses the same args instance, so anything a
        /// handler adds to Assignments is visible to the original sender.
        /// </summary>
        void ChildActivity_ConvertResourceListFromResourceString(object source, ConvertResourceListFromResourceStringEventArgs args)
        {
            OnConvertResourceListFromResourceString(args);
        }

        /// <summary>
        /// Transfers the ID from the binding to the object instance properties.
        /// </summary>
        /// <remarks>Internally used by the model.</remarks>
        internal void TransferIDFromBoundToSelf()
        {    
            // Copies only the ID. CreateNewChildActivity calls this before the child is added to
            // ChildActivities.
            if (_idBinder.IsBound)
                BoundData_ValueChanged(_idBinder, EventArgs.Empty);
        }

        /// <summary>
        /// Transfers the WBS from the binding to the object instance properties.
        /// </summary>
        /// <remarks>Internally used by the model.</remarks>
        internal void TransferWBSFromBoundToSelf()
        {
            // Copies only the WBS value, also before the child is added to ChildActivities.
            if (_wbsIdBinder.IsBound)
                BoundData_ValueChanged(_wbsIdBinder, EventArgs.Empty);
        }


        /// <summary>
        /// Re-reads values from the data object by re-applying each bound binder's own Binding
        /// through SetBinding, then pushes each value into the activity. Unlike
        /// TransferDataFromBoundToSelf, it leaves ID, sort order, description and indent untouched.
        /// </summary>
        public void RefreshFromData()
        {
            if (_nameBinder.IsBound)
            {
                _nameBinder.SetBinding(ValueBinder<string>.ValueProperty, _nameBinder.Binding);
                BoundData_ValueChanged(_nameBinder, EventArgs.Empty);
            }

            if (_scheduleBinder.IsBound)
            {
                _scheduleBinder.SetBinding(ValueBinder<WorkTimeSchedule>.ValueProperty, _scheduleBinder.Binding);
                BoundData_ValueChanged(_scheduleBinder, EventArgs.Empty);
            }

            // Effort, start and end come from the data only when summary times are not
            // auto-calculated or the activity has no children. For example, a summary task with
            // two children under AutoCalculateSummaryTaskTimes keeps its computed times. Effort is
            // applied before start, and start before end.
            if (Model.AutoCalculateSummaryTaskTimes == false || ChildActivities.Count == 0)
            {
                if (_effortBinder.IsBound)
                {
                    _effortBinder.SetBinding(ValueBinder<TimeSpan>.ValueProperty, _effortBinder.Binding);
                    BoundData_ValueChanged(_effortBinder, EventArgs.Empty);
                }

                if (_startTimeBinder.IsBound)
                {
                    _startTimeBinder.SetBinding(ValueBinder<DateTime>.ValueProperty, _startTimeBinder.Binding);
                    BoundData_ValueChanged(_startTimeBinder, EventArgs.Empty);
                }

                if (_endTimeBinder.IsBound)
                {
                    _endTimeBinder.SetBinding(ValueBinder<DateTime>.ValueProperty, _endTimeBinder.Binding);
                    BoundData_ValueChanged(_endTimeBinder, EventArgs.Empty);
                }
            }

            // Preferred start, progress, predecessors, resources and WBS are refreshed whatever
            // the summary state.
            if (_prefStartTimeBinder.IsBound)
            {
                _prefStartTimeBinder.SetBinding(ValueBinder<DateTime>.ValueProperty, _prefStartTimeBinder.Binding);
                BoundData_ValueChanged(_prefStartTimeBinder, EventArgs.Empty);
            }


            if (_progressPercentBinder.IsBound)
            {
                _progressPercentBinder.SetBinding(ValueBinder<double>.ValueProperty, _progressPercentBinder.Binding);
                BoundData_ValueChanged(_progressPercentBinder, EventArgs.Empty);
            }

            if (_predIndexBinder.IsBound)
            {
                _predIndexBinder.SetBinding(ValueBinder<string>.ValueProperty, _predIndexBinder.Binding);
                BoundData_ValueChanged(_predIndexBinder, EventArgs.Empty);
            }

            if (_assignedResourcesBinder.IsBound)
            {
                _assignedResourcesBinder.SetBinding(ValueBinder<string>.ValueProperty, _assignedResourcesBinder.Binding);
                BoundData_ValueChanged(_assignedResourcesBinder, EventArgs.Empty);
            }

            if (_wbsIdBinder.IsBound)
            {
                _wbsIdBinder.SetBinding(ValueBinder<string>.ValueProperty, _wbsIdBinder.Binding);
                BoundData_ValueChanged(_wbsIdBinder, EventArgs.Empty);
            }
        }



        /// <summary>
        /// Transfers the data from the data object that was bound.
        /// </summary>
        internal virtual void TransferDataFromBoundToSelf()
        {   
            // Order matters. Name, description, schedule and resources come first; then the end
            // time and effort, then the start, and only then the milestone flag; then preferred
            // start, indent, progress, predecessors and WBS. ID and WBS are also transferred
            // separately by CreateNewChildActivity.
            if (_sortOrderBinder.IsBound)
                BoundData_ValueChanged(_sortOrderBinder, EventArgs.Empty);


             if (_nameBinder.IsBound)
                BoundData_ValueChanged(_nameBinder, EventArgs.Empty);

             if (_descBinder.IsBound)
                BoundData_ValueChanged(_descBinder, EventArgs.Empty);

             if (_scheduleBinder.IsBound)
                 BoundData_ValueChanged(_scheduleBinder, EventArgs.Empty);

             if (_assignedResourcesBinder.IsBound)
                 BoundData_ValueChanged(_assignedResourcesBinder, EventArgs.Empty);


             // Becomes true only when a non-default end time was applied together with effort
             // through SetPreCalculatedEndTime; in that case effort is not applied again on its
             // own below.
             bool endTimeProcessed = false;
             if (_endTimeBinder.IsBound)
             {
                 // Set by hand because SetPreCalculatedEndTime is called directly rather than
                 // through BoundData_ValueChanged. This keeps resulting property changes from
                 // being written back to the binders, and OnTimesChanged, if reached meanwhile,
                 // returns early because the end binder is bound.
                 IgnoreSelfUpdates = true;
                 // Ensure EndTime is not before Start. Because the BeginUpdate internals will try to catch it up.
                 DateTime et = _endTimeBinder.Value;
                 // An end of DateTime.MinValue is skipped and leaves endTimeProcessed false, so
                 // effort then goes through the normal path.
                 if (et != DateTime.MinValue)
                 {
                     // Effort stays TimeSpan.Zero when no effort binding exists.
                     TimeSpan ef = TimeSpan.Zero;
                     if (_effortBinder.IsBound)
                             ef = _effortBinder.Value;

                         endTimeProcessed = true;
                     SetPreCalculatedEndTime(et, ef);
                 }
                 IgnoreSelfUpdates = false;
             }

            // Example: with a bound end and a bound effort, effort already went in with the end
            // time, so this line is skipped. With no bound end, or an end of MinValue, effort is
            // applied here.
            if(_effortBinder.IsBound && endTimeProcessed == false)
                 BoundData_ValueChanged(_effortBinder, EventArgs.Empty);

             if (_startTimeBinder.IsBound)
                 BoundData_ValueChanged(_startTimeBinder, EventArgs.Empty);

             // Runs after start, end and effort are in place.
             UpdateIsMileStone();

            if (_prefStartTimeBinder.IsBound)
                BoundData_ValueChanged(_prefStartTimeBinder, EventArgs.Empty);

            if (_indentBinder.IsBound)
                BoundData_ValueChanged(_indentBinder, EventArgs.Empty);




            if (_progressPercentBinder.IsBound)
                BoundData_ValueChanged(_progressPercentBinder, EventArgs.Empty);

            if (_scheduleBinder.IsBound)
                BoundData_ValueChanged(_scheduleBinder, EventArgs.Empty);




            if (_predIndexBinder.IsBound)
                BoundData_ValueChanged(_predIndexBinder, EventArgs.Empty);


            if (_wbsIdBinder.IsBound)
                BoundData_ValueChanged(_wbsIdBinder, EventArgs.Empty);
        }

        /// <summary>
        /// The child collection is data-bound; the constructor and the IndentLevel setter cast
        /// ChildActivities to this type.
        /// </summary>
        protected override ActivitiesCollection CreateChildActivitiesCollection()
        {
            return new DataBoundActivitiesCollection(this, Model);
        }

        /// <summary>
        /// Copies one binder's value into its activity property, with IgnoreSelfUpdates held true
        /// so OnPropertyChanged does not write the value straight back. The finally block clears
        /// the flag even if a property setter throws.
        /// </summary>
        void BoundData_ValueChanged(object sender, EventArgs e)
        {
            // Skipped while OnPropertyChanged is writing activity values out to the binders.
            if (IgnoreBDUpdates)
                return;

            try
            {
                IgnoreSelfUpdates            = true;

                // The sender is matched by reference against each binder field; an unknown sender
                // changes nothing.
                if (sender == _idBinder)
                    ID = _idBinder.Value;
                else if (sender == _sortOrderBinder)
                    SortOrder = _sortOrderBinder.Value;
                else if (sender == _nameBinder)
                    ActivityName = _nameBinder.Value;
                else if (sender == _startTimeBinder)
                {
                    //If the bound value is default, then set a default value for start time.
                    if (_startTimeBinder.Value == default(DateTime))
                        StartTime = GetDefaultStartTime();
                    else
                    {
                        // A bound start T with no preferred-start binding sets both StartTime and
                        // PreferredStartTime to T. A default(DateTime) start instead takes
                        // GetDefaultStartTime for StartTime only and leaves PreferredStartTime as
                        // it was.
                        StartTime = _startTimeBinder.Value;
                        
                        //If the data object does not bind to PreferredStartTime property, then 
                        //set the preferred start time as the default.
                        if (!_prefStartTimeBinder.IsBound)
                            PreferredStartTime = StartTime;
                    }
                }
                else if (sender == _prefStartTimeBinder)
                {
                    // A default preferred start is replaced by GetDefaultStartTime, the same rule
                    // used for the start time.
                    if (_prefStartTimeBinder.Value == default(DateTime))
                        PreferredStartTime = GetDefaultStartTime();
                    else
                        PreferredStartTime = _prefStartTimeBinder.Value;
                 
                }
                else if (sender == _indentBinder)
                    IndentLevel = _indentBinder.Value;
                else if (sender == _progressPercentBinder)
                    ProgressPercent = _progressPercentBinder.Value;
                else if (sender == _scheduleBinder)
                    Schedule = _scheduleBinder.Value;
                else if (sender == _effortBinder)
                    Effort = _effortBinder.Value;
                else if (sender == _endTimeBinder)
                    EndTime = _endTimeBinder.Value;
                else if (sender == _descBinder)
                    Description = _descBinder.Value;
                else if (sender == _predIndexBinder)
                    PredecessorIndexString = _predIndexBinder.Value;
                else if (sender == _assignedResourcesBinder)
                    UpdateResourcesCollection(_assignedResourcesBinder.Value);
                else if (sender == _wbsIdBinder)
                    ProcessWBSIDInData(_wbsIdBinder.Value);


            }
            finally
            {
                IgnoreSelfUpdates = false;
            }
        }

        /// <summary>
        /// A leading '*' with at least one character after it marks a fixed WBS ID: "*1.2" sets
        /// WBSID to "1.2" and IsAutoWBSID to false. Null, empty, a lone "*" or text without the
        /// prefix leaves WBSID unchanged and sets IsAutoWBSID to true. PersistWBSInData writes the
        /// same format back.
        /// </summary>
        private void ProcessWBSIDInData(string wbsInData)
        {
            var iswsdauto = true; 
            if (string.IsNullOrEmpty(wbsInData) == false)
            {
                if (wbsInData[0] == '*' && wbsInData.Length > 1)
                {
                    WBSID = wbsInData.Substring(1);
                    iswsdauto = false;
                }
            }

            IsAutoWBSID = iswsdauto;
        }

        /// <summary>
        /// Level of indenting for this activity (when visualized in WP display or other)
        /// </summary>
        protected internal int IndentLevel
        {
            get { return _indentLevel; }
            set
            {
                // Only a real change raises the notification and moves the children. Children sit
                // one level deeper, so setting 2 here sets the child collection's IndentLevel to
                // 3.
                if (_indentLevel != value)
                {
                    _indentLevel = value;
                    OnPropertyChanged("IndentLevel");

                    ((DataBoundActivitiesCollection)ChildActivities).IndentLevel = value + 1;
                }
            }
        }

        /// <summary>
        /// Writes Assignments.AsText into the resource binder; UpdateResourcesCollection goes the
        /// other way, assigning a bound string to the same AsText property.
        /// </summary>
        private void UpdateResourcesString()
        {
            _assignedResourcesBinder.Value = Assignments.AsText;
        }

        private void UpdateResourcesCollection(string resources)
        {
            Assignments.AsText = resources;
        }

        /// <summary>
        /// Pushes activity changes out to the data object, then lets the base handle the change.
        /// Writes happen only when the change did not come from the data, and IgnoreBDUpdates stays
        /// true during them so the binder's reaction is not read back in. Schedule and
        /// IsOverlapping have no case here.
        /// </summary>
        protected override void OnPropertyChanged(string name, object oldValue)
        {
            if (IgnoreSelfUpdates == false)
            {
                try
                {
                    IgnoreBDUpdates = true;

                    switch (name)
                    {
                        case "ActivityName":
                            _nameBinder.Value = ActivityName;
                            break;
                        case "IndentLevel":
                            _indentBinder.Value = IndentLevel;
                            break;
                        case "StartTime":
                            _startTimeBinder.Value = StartTime;
                            break;
                        case "PreferredStartTime":
                            _prefStartTimeBinder.Value = PreferredStartTime;
                            break;
                        case "Effort":
                            _effortBinder.Value = Effort;
                            break;
                        case "ProgressPercent":
                            _progressPercentBinder.Value = ProgressPercent;
                            break;
                        case "Description":
                            _descBinder.Value = Description;
                            break;
                        case "ID":
                            _idBinder.Value = ID;
                            break;
                        case "SortOrder":
                            _sortOrderBinder.Value = SortOrder;
                            break;
                        case "PredecessorIndexString":
                            _predIndexBinder.Value = PredecessorIndexString;
                            break;
                        // A change to Assignments is stored in the data as its text form.
                        case "Assignments":
                            UpdateResourcesString();
                            break;
                        
                        // A change to any of the three WBS properties rewrites the whole encoded
                        // WBS value.
                        case "DefaultWBSID":
                        case "WBSID":
                        case "IsAutoWBSID":
                            PersistWBSInData();
                            break;
                    }
                }
                finally
                {
                    IgnoreBDUpdates = false;
                }
            }

            base.OnPropertyChanged(name, oldValue);

            // EndTime is written out only after the base handler has run, unlike the properties
            // above, under the same two guards.
            if (IgnoreSelfUpdates == false)
            {
                try
                {
                    IgnoreBDUpdates = true;

                    switch (name)
                    {
                        case "EndTime":
                            _endTimeBinder.Value = EndTime;
                            break;
                    }
                }
                finally
                {
                    IgnoreBDUpdates = false;
                }
            }
        }

        /// <summary>
        /// Base time processing is skipped only while a bound value is being copied in and an
        /// end-time binding exists; in every other case it runs.
        /// </summary>
        protected override void OnTimesChanged()
        {
            //We run into owerflow in the case of databinding considering start and end binding on same local field of binding object. 
            //Binding EndTime to emergency start time does not go well with the current design and algorithm

            if (IgnoreSelfUpdates && _endTimeBinder.IsBound)
                return;

            base.OnTimesChanged();
        }

        /// <summary>
        /// Encodes the WBS ID for the data object. Auto IDs are stored as they are, and fixed ones
        /// get a '*' prefix: WBSID "1.2" with IsAutoWBSID false is stored as "*1.2", which
        /// ProcessWBSIDInData reads back as the same fixed ID.
        /// </summary>
        private void PersistWBSInData()
        {
           var wbsInData = WBSID;
            if (IsAutoWBSID == false)
                wbsInData = "*" + wbsInData;

            _wbsIdBinder.Value = wbsInData;
        }


        public override IActivity CreateNewChildActivity(object boundObject)
        {
            // The child gets this activity's original bindings, each cast to Binding; any other
            // binding type arrives as null. ID and WBS are set before Add, and the rest of the
            // data only once the child is in ChildActivities.
            var act = new DataBoundActivity(Model, boundObject,
                _idBinder.OriginalBinding as Binding,
                _sortOrderBinder.OriginalBinding as Binding,
                _nameBinder.OriginalBinding as Binding,
                _indentBinder.OriginalBinding as Binding,
                _startTimeBinder.OriginalBinding as Binding,
                _prefStartTimeBinder.OriginalBinding as Binding,
                _effortBinder.OriginalBinding as Binding,
                _endTimeBinder.OriginalBinding as Binding,
                _predIndexBinder.OriginalBinding as Binding,
                _progressPercentBinder.OriginalBinding as Binding,
                _scheduleBinder.OriginalBinding as Binding,
                _descBinder.OriginalBinding as Binding,
                _assignedResourcesBinder.OriginalBinding as Binding,
                _wbsIdBinder.OriginalBinding as Binding);

            act.TransferIDFromBoundToSelf();
            act.TransferWBSFromBoundToSelf();

            ChildActivities.Add(act);
            act.TransferDataFromBoundToSelf();
            return act;
        }

        /// <summary>
        /// Backs ISupportsOverlapInfo. A notification is raised only when the value actually
        /// changes, and no binder is attached to it.
        /// </summary>
        bool isOverlapping = false;
        public bool IsOverlapping
        {
            get
            {
                return isOverlapping;
            }
            set
            {
                if (isOverlapping != value)
                {
                    isOverlapping = value;
                    OnPropertyChanged("IsOverlapping");
                }
            }

        }

    }
}
