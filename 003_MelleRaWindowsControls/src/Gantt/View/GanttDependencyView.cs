/*
 * Represents one dependency link between two Gantt activities as a WPF element. The constructor
 * stores the dependency and its two activities and derives StartTime and EndTime from the
 * dependency type. It then subscribes to changes on the dependency and on both activities, and
 * binds both endpoint visibilities and the work time schedule to the element itself. Visibility is
 * recomputed from the user setting and both endpoints. Activity moves and some scroll positions
 * raise VerticalPositionChanged to subscribers. The scroll hook is attached in stages: the
 * control's template first, then the table's Loaded event, then the vertical scroll bar.
 */
namespace MelleRa.Windows.Controls.Gantt.View
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using MelleRa.Windows.Controls.Gantt.Model;
    using MelleRa.Windows.Controls.Gantt.Printing;
    using MelleRa.Windows.Controls.Gantt.Utils;
    using MelleRa.Windows.Controls.Gantt.ValueConverters;

    public class GanttDependencyView : FrameworkElement, IGanttControlDependencyView, IDependencyView, IDisposable, ISortableDependency
    {
        /// <summary>
        /// Backing delegate for the custom VerticalPositionChanged accessors, invoked only through
        /// OnVerticalPositionChanged.
        /// </summary>
        private EventHandler _verticalPositionChanged;
        /// <summary>
        /// While false, scrolling raises VerticalPositionChanged only when both endpoint rows are
        /// out of view and their sort orders span the visible rows.
        /// </summary>
        private bool _isShowingPartialLine = false;
        private GanttControl _ganttControl;

        /// <summary>
        /// Bound in the constructor to GanttControl.WorkTimeSchedule, so a schedule change on the
        /// control re-runs UpdateTimes through DepPropChanged.
        /// </summary>
        public static readonly DependencyProperty WorkTimeScheduleProperty = DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(GanttDependencyView), new PropertyMetadata(null, DepPropChanged));
        
        /// <summary>
        /// Fed by a binding on EndActivity.IsVisible; it shares VisibilityChangedCallback with
        /// FromVisibility, so a change at either end recomputes Visibility.
        /// </summary>
        internal static readonly DependencyProperty ToVisibilityProperty = DependencyProperty.Register(
            "ToVisibility",
            typeof(Visibility),
            typeof(GanttDependencyView),
            new PropertyMetadata(Visibility.Visible, VisibilityChangedCallback));
        /// <summary>
        /// Fed by a binding on StartActivity.IsVisible through BoolToVisibilityConverter.
        /// </summary>
        internal static readonly DependencyProperty FromVisibilityProperty = DependencyProperty.Register(
            "FromVisibility",
            typeof(Visibility),
            typeof(GanttDependencyView),
            new PropertyMetadata(Visibility.Visible, VisibilityChangedCallback));

        /// <summary>
        /// A change is forwarded to GanttControl.OnDependencyHighlighted with the new value.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty = 
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(GanttDependencyView),
                 new UIPropertyMetadata(false, new PropertyChangedCallback(IsHighlightedChanged)));

        /// <summary>
        /// Registered without a callback, so setting it only stores the value.
        /// </summary>
        public static readonly DependencyProperty IsRelatedItemHighlightedProperty =
            DependencyProperty.Register("IsRelatedItemHighlighted", typeof(bool), typeof(GanttDependencyView),
                 new UIPropertyMetadata(false));

        /// <summary>
        /// The default DateTime.UtcNow is evaluated once, when the static field is initialised, and
        /// shared by every instance; the constructor's UpdateTimes call replaces it.
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.Register("StartTime", typeof(DateTime), typeof(GanttDependencyView),
                 new PropertyMetadata(DateTime.UtcNow));

        public static readonly DependencyProperty EndTimeProperty =
            DependencyProperty.Register("EndTime", typeof(DateTime), typeof(GanttDependencyView),
                 new PropertyMetadata(DateTime.UtcNow));

        /// <summary>
        /// Order matters: Dependency must be set before UpdateTimes reads it, and GanttControl must
        /// be set before the bindings are created. A binding can fire VisibilityChangedCallback,
        /// and UpdateVisibility reads GanttControl.
        /// </summary>
        public GanttDependencyView(IActivityDependency dependency,
            GanttFlatActivitiesList viewsCollection,
            GanttControl chart)
        {
            this.Dependency = dependency;
            // The endpoint activities are captured once here and reused by the row index,
            // milestone and schedule members.
            this.StartActivity = dependency.FromActivity;
            this.EndActivity = dependency.ToActivity;
            this.ActivityViewsCollection = viewsCollection;
            this.UpdateTimes();

            // Any dependency property change recomputes the times, while the activity handler
            // filters for StartTime and EndTime only.
            dependency.PropertyChanged += dependency_PropertyChanged;
            dependency.FromActivity.PropertyChanged += Activity_PropertyChanged;
            dependency.ToActivity.PropertyChanged += Activity_PropertyChanged;


            // A vertical move of either activity is relayed to this view's own subscribers.
            this.StartActivity.VerticalPositionChanged += Activity_VerticalPositionChanged;
            this.EndActivity.VerticalPositionChanged += Activity_VerticalPositionChanged;

            this.GanttControl = chart;

            // With a Self relative source the path resolves against this element, so this reads
            // this.StartActivity.IsVisible. The converted result drives FromVisibility.
            Binding toBinding = new Binding("StartActivity.IsVisible");
            toBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            toBinding.Converter = new BoolToVisibilityConverter();
            this.SetBinding(FromVisibilityProperty, toBinding);

            Binding fromBinding = new Binding("EndActivity.IsVisible");
            fromBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            fromBinding.Converter = new BoolToVisibilityConverter();
            this.SetBinding(ToVisibilityProperty, fromBinding);

            // GanttControl is a plain property without change notification, which is why it is
            // assigned above before this binding is created.
            Binding workTimeBinding = new Binding("GanttControl.WorkTimeSchedule");
            workTimeBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            this.SetBinding(WorkTimeScheduleProperty, workTimeBinding);

            // The scroll bar is reached only after the template is applied and the table has
            // loaded; each step subscribes to the next.
            this.GanttControl.TemplateApplied += GanttControl_TemplateApplied;

            // Needed because bindings that produce Visible leave the defaults unchanged and fire
            // no callback, so without this call the user-specified visibility would never be
            // applied.
            this.UpdateVisibility();
        }

        void GanttControl_TemplateApplied(object sender, EventArgs e)
        {
            this.GanttControl.GanttTable.Loaded += GanttTable_Loaded;
        }

        void GanttTable_Loaded(object sender, RoutedEventArgs e)
        {
            this.GanttControl.GanttTable.VerticalScrollBar.ValueChanged += VerticalScrollBar_ValueChanged;
        }

        #region IDependencyView Members

        /// <summary>
        /// when true it lifts the restriction of the line appearing only when the
        /// "start row" or the "end row" is visible, and or when the top (or bottom visible row) is between
        /// the "start row" and the "end row".
        /// </summary>
        /// <value><c>true</c> if [is showing partial line]; otherwise, <c>false</c>.</value>
        public bool IsShowingPartialLine
        {
            get { return this._isShowingPartialLine; }
            set
            {
                this._isShowingPartialLine = value;
            }
        }

        /// <summary>
        /// Example: the start task has sort order 3, the end task 40, both display indexes are -1,
        /// and the visible rows run from order 10 to 25. Since 3 &lt; 10 and 40 &gt; 25, the event
        /// is raised. With 3 and 8 both above the view, it is not.
        /// </summary>
        void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (IsShowingPartialLine)
            {
                OnVerticalPositionChanged();
            }
            else
            {
                // When only one endpoint row is visible, nothing is raised from scrolling in this
                // branch.
                if (StartRowIndex == -1 && EndRowIndex == -1)
                {
                    //both rows are out of sight
                    int topRowOrder = TopRowSortOrder;
                    int bottomRowOrder = BottomRowSortOrder;
                    if ((StartTaskSortOrder < topRowOrder && EndTaskSortOrder > bottomRowOrder)
                        ||
                        (EndTaskSortOrder < topRowOrder && StartTaskSortOrder > bottomRowOrder))
                    {
                        //since order of tasks is not necessary equals to their index (because of collapse multilevels for example)
                        //we compare between their orders instead of their index
                        //in any of the above 2 cases, we want the partial line to be shown, therefor, we request from the control to draw the lines again.
                        OnVerticalPositionChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the activity view from the table's top row DataContext. It yields null when the
        /// table or its top row is missing, which makes TopRowSortOrder -1.
        /// </summary>
        private IActivityView TopRow
        {
            get
            {
                if (this.GanttControl.GanttTable != null && this.GanttControl.GanttTable.TopRow != null)
                    return this.GanttControl.GanttTable.TopRow.DataContext as IActivityView;
                else
                    return null;
            }
        }

        /// <summary>
        /// Unlike TopRow, this reads the row's Item from GetBottomRow rather than its DataContext;
        /// it is null when the table or row is missing.
        /// </summary>
        private IActivityView BottomRow
        {
            get
            {
                if (this.GanttControl.GanttTable != null)
                {
                    DataGridRow row = this.GanttControl.GanttTable.GetBottomRow();
                    if (row != null)
                        return row.Item as IActivityView;
                    else
                        return null;
                }
                else
                    return null;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// No subscriptions are removed here; handlers attached in the constructor remain
        /// registered.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region ISortableDependency Members

        /// <summary>
        /// Passes the default schedule through to the start activity, which picks the schedule to
        /// plot with.
        /// </summary>
        public WorkTimeSchedule GetStartItemScheduleToPlotWith(WorkTimeSchedule defaultSchedule)
        {
            return this.StartActivity.GetScheduleToPlotWith(defaultSchedule);
        }

        /// <summary>
        /// Same as the start variant, for the end activity.
        /// </summary>
        public WorkTimeSchedule GetEndItemScheduleToPlotWith(WorkTimeSchedule defaultSchedule)
        {
            return this.EndActivity.GetScheduleToPlotWith(defaultSchedule);
        }

        #endregion

        private void Activity_VerticalPositionChanged(object sender, EventArgs e)
        {
            OnVerticalPositionChanged();
        }

        /// <summary>
        /// Subscribers receive this view as sender, not the activity that moved or the scroll bar.
        /// </summary>
        private void OnVerticalPositionChanged()
        {
            if (this._verticalPositionChanged != null)
                this._verticalPositionChanged(this, EventArgs.Empty);
        }

        #region IDependancyView Members
        
        /// <summary>
        /// Explicit accessors store handlers in the private delegate so OnVerticalPositionChanged
        /// can invoke them.
        /// </summary>
        public event EventHandler VerticalPositionChanged
        {
            add
            {
                _verticalPositionChanged += value;
            }
            remove
            {
                _verticalPositionChanged -= value;
            }
        }
        #endregion

        /// <summary>
        /// Private wrapper; changes to the bound value reach UpdateTimes through DepPropChanged.
        /// </summary>
        private WorkTimeSchedule WorkTimeSchedule
        {
            get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
            set { SetValue(WorkTimeScheduleProperty, value); }
        }

        private Visibility ToVisibility
        {
            get { return (Visibility)GetValue(ToVisibilityProperty); }
            set { SetValue(ToVisibilityProperty, value); }
        }

        private Visibility FromVisibility
        {
            get { return (Visibility)GetValue(FromVisibilityProperty); }
            set { SetValue(FromVisibilityProperty, value); }
        }

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        public bool IsRelatedItemHighlighted
        {
            get { return (bool)GetValue(IsRelatedItemHighlightedProperty); }
            set { SetValue(IsRelatedItemHighlightedProperty, value); }
        }

        private static void VisibilityChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GanttDependencyView)d).UpdateVisibility();
        }

        /// <summary>
        /// All three must be Visible. Example: user setting Visible, start visible, end activity
        /// hidden → ToVisibility is not Visible → Collapsed. Hidden is never produced, so the
        /// element takes no layout space when off.
        /// </summary>
        private void UpdateVisibility()
        {
            if (UserSpecifiedVisibility == Visibility.Visible && ToVisibility == Visibility.Visible && FromVisibility == Visibility.Visible)
                this.Visibility = Visibility.Visible;
            else
                this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Evaluates DependencyLineVisibilityBinding against the dependency once through a
        /// temporary ValueBinder that is disposed after reading. Later changes in the bound data
        /// therefore reach Visibility only when UpdateVisibility runs again. A null binding means
        /// Visible.
        /// </summary>
        private Visibility UserSpecifiedVisibility
        {
            get
            {
                if (this.GanttControl.DependencyLineVisibilityBinding != null)
                {
                    using (var valueBinder = new ValueBinder<Visibility>(this.Dependency, this.GanttControl.DependencyLineVisibilityBinding, BindingMode.OneWay))
                    {
                        return valueBinder.Value;
                    }
                }
                else
                    return Visibility.Visible;
            }
        }

        private static void IsHighlightedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GanttDependencyView)d).OnIsHighlightedChanged();
        }

        /// <summary>
        /// Internal so it can be triggered outside the property callback to re-announce the current
        /// state.
        /// </summary>
        internal void OnIsHighlightedChanged()
        {
            this.GanttControl.OnDependencyHighlighted(this.Dependency, this.IsHighlighted);
        }

        private static void DepPropChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            ((GanttDependencyView)source).UpdateTimes();
        }

        /// <summary>
        /// Only StartTime and EndTime changes on either activity matter; other activity properties
        /// are ignored.
        /// </summary>
        private void Activity_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "StartTime" || e.PropertyName == "EndTime")
                UpdateTimes();
        }

        /// <summary>
        /// Any property change, including Type, recomputes both times.
        /// </summary>
        void dependency_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateTimes();
        }

        /// <summary>
        /// Picks which edge of each activity the line joins. Example for FinishToStart: From ends
        /// 10:00 and To starts 12:00, giving StartTime 10:00 and EndTime 12:00. Any unlisted type
        /// falls back to the FinishToStart mapping.
        /// </summary>
        private void UpdateTimes()
        {
            switch (this.Dependency.Type)
            {
                case DependencyType.FinishToFinish:
                    this.StartTime = this.Dependency.FromActivity.EndTime;
                    this.EndTime  = this.Dependency.ToActivity.EndTime;
                    break;
                case DependencyType.StartToFinish:
                    this.StartTime = this.Dependency.FromActivity.StartTime;
                    this.EndTime = this.Dependency.ToActivity.EndTime;
                    break;
                case DependencyType.StartToStart:
                    this.StartTime = this.Dependency.FromActivity.StartTime;
                    this.EndTime = this.Dependency.ToActivity.StartTime;
                    break;
                case DependencyType.FinishToStart:
                default:
                    this.StartTime = this.Dependency.FromActivity.EndTime;
                    this.EndTime = this.Dependency.ToActivity.StartTime;
                    break;
            }
        }


        public GanttControl GanttControl
        {
            get { return _ganttControl; }
            private set { _ganttControl = value; }
        }
        public DateTime StartTime
        {
            get { return (DateTime)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        public DateTime EndTime
        {
            get { return (DateTime)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }

        /// <summary>
        /// Plain storage for vertical offsets set through StartItemYPosAdjustment and
        /// EndItemYPosAdjustment, starting at 0.
        /// </summary>
        private double sYPosAdj = 0;
        private double eYPosAdj = 0;
        private IActivityDependency _dependency;
        private IActivity _startActivity;
        private IActivity _endActivity;
        private GanttFlatActivitiesList _activityViewsCollection;

        public IActivityDependency Dependency
        {
            get { return _dependency; }
            private set { _dependency = value; }
        }

        #region IDependancyView

        public object DataSource
        {
            get
            {
                return Dependency;
            }
        }

        public DependencyType DependencyType
        {
            get
            {
                return Dependency.Type;
            }
        }

        /// <summary>
        /// Milestone endpoints are reported as fixed shapes. As explicit interface members, they
        /// are reachable only through IDependencyView.
        /// </summary>
        bool IDependencyView.IsEndFixedShape
        {
            get { return EndActivity.IsMilestone; }
        }

        bool IDependencyView.IsStartFixedShape
        {
            get { return this.StartActivity.IsMilestone; }
        }

        /// <summary>
        /// No validation or notification; the value is simply stored for whoever reads it.
        /// </summary>
        public double StartItemYPosAdjustment
        {
            get
            {
                return sYPosAdj;

            }
            set
            {
                sYPosAdj = value;
            }
        }

        public double EndItemYPosAdjustment
        {
            get
            {
                return eYPosAdj;
            }
            set
            {
                eYPosAdj = value;
            }
        }

        /// <summary>
        /// The activity's DisplayIndex; the scroll handler treats -1 on both ends as both rows
        /// being out of sight.
        /// </summary>
        public int StartRowIndex
        {
            get { return this.StartActivity.DisplayIndex; }
        }

        public int EndRowIndex
        {
            get { return this.EndActivity.DisplayIndex; }
        }

        public IActivity StartActivity
        {
            get { return _startActivity; }
            private set { _startActivity = value; }
        }

        public IActivity EndActivity
        {
            get { return _endActivity; }
            private set { _endActivity = value; }
        }

        private GanttFlatActivitiesList ActivityViewsCollection
        {
            get { return _activityViewsCollection; }
            set { _activityViewsCollection = value; }
        }

        /// <summary>
        /// Relies on the dependency's own ToString for the description.
        /// </summary>
        public override string ToString()
        {
            return string.Format("View Of: {0}", this.Dependency);
        }

        /// <summary>
        /// Read through Dependency.FromActivity rather than the cached StartActivity; both refer to
        /// the same object captured at construction.
        /// </summary>
        public int StartTaskSortOrder
        {
            get
            {
                return this.Dependency.FromActivity.SortOrder;
            }
        }

        public int EndTaskSortOrder
        {
            get
            {
                return this.Dependency.ToActivity.SortOrder;
            }
        }

        /// <summary>
        /// -1 when no top row is found, so the comparisons in the scroll handler run against -1.
        /// </summary>
        public int TopRowSortOrder
        {
            get
            {
                return TopRow != null ? TopRow.Activity.SortOrder : -1;
            }
        }

        /// <summary>
        /// -1 when the table or bottom row is missing.
        /// </summary>
        public int BottomRowSortOrder
        {
            get
            {
                return BottomRow != null ? BottomRow.Activity.SortOrder : -1;
            }
        }

        #endregion
    }
}
