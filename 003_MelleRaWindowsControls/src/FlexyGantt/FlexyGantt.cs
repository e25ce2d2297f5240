/*
 * Drives a Gantt chart whose rows follow a tree and table taken from the control's template.
 * OnApplyTemplate binds FlatTreeItemsSource to the tree's flat list of visible items, and each
 * change to that list refreshes row display indexes. The table registers itself later through
 * NotifyFlexyTableLoad or NotifyFlexyTableTemplateApplied, which raises FlexyTableCreated and
 * hooks the vertical scroll bar. DependencyListSource is turned into DependencyViews through a
 * converter binding, and the old view list is disposed whenever it is replaced. Task drags and
 * resizes go through ConvertToValidTimes and the TaskTimeChanging and TaskTimeChanged events, and
 * weekend days get a shaded chart background.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;

using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// A High performance Gantt Chart control
    /// </summary>
    public class FlexyGantt : GanttBase
    {
        static FlexyGantt()
        {
            // Makes WPF look up a style keyed to FlexyGantt rather than to GanttBase, so the
            // control gets its own default template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexyGantt), new FrameworkPropertyMetadata(typeof(FlexyGantt)));
        }

        private FlexyTable _flexyTable = null;

        /// <summary>
        /// Sets up defaults before any template is applied; the dependency view binding and the
        /// weekend ranges both have to exist before data or headers arrive.
        /// </summary>
        public FlexyGantt()
        {
            // Stores the instance in a dependency property so bindings can reach the control
            // through SelfProperty.
            Self = this;
            ForceParentTemplateEvenIfChildless = true;

            // With no schedule, ConvertToValidTimes falls back to plain addition and subtraction
            // of the duration.
            WorkTimeSchedule = null;
            UpdateEndTimeOnMove = true;

            // Binds DependencyViews to DependencyListSource now, so a dependency list set later is
            // converted at once.
            SetUpFGDepdencyViewBinding();
            CustomChartBackgroundRanges = GetWeekendChartBackgroundRanges();

            UseTimeRangeFilteredTasksInRows = false;
        }

        /// <summary>
        /// Parsed XAML template shared by every weekend range; it stays null until first read.
        /// </summary>
        private DataTemplate weekendBGTemplate;
        private DataTemplate WeekendBGTemplate
        {
            get
            {
                // The template is parsed only on first use and then reused for every weekend range
                // the chart asks for.
                if (weekendBGTemplate == null)
                {
                    const string xaml = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" >
                                            <Grid Background=""#AAEAEFF4"" HorizontalAlignment=""Stretch"" VerticalAlignment=""Stretch"" Width=""{Binding Width}""/>              
                                        </DataTemplate>";

                    weekendBGTemplate = XamlReader.Load(new XmlTextReader(new StringReader(xaml))) as DataTemplate;
                }

                return weekendBGTemplate;
            }
        }

        /// <summary>
        /// Builds a range provider that the chart calls with its visible time window; each Saturday
        /// and Sunday in that window becomes one full-day range drawn with WeekendBGTemplate.
        /// </summary>
        private CustomRangesInfos GetWeekendChartBackgroundRanges()
        {
            CustomRangesInfos result = new CustomRangesInfos();

            result.ProvideRepeatingCustomRanges += (object sender, CustomRangeInformationEventArgs args) =>
            {
                // Shading is added only when the first of the bottom two headers uses a day scale;
                // with no header, or with any other scale, the handler adds nothing.
                if (BottomTwoHeaders.FirstOrDefault() == null || BottomTwoHeaders.FirstOrDefault().Type != TimeScaleType.Days)
                    return;

                // Starts at midnight of the first visible day so a partly visible weekend day is
                // still covered. Example: a view from Friday 10:00 to Monday 12:00 checks Friday,
                // Saturday, Sunday and Monday at 00:00 and adds Saturday 00:00 to Sunday 00:00 and
                // Sunday 00:00 to Monday 00:00.
                DateTime curTime = args.ViewStartTime.Date;

                while (curTime < args.ViewEndTime)
                {
                    if (curTime.DayOfWeek == DayOfWeek.Saturday || curTime.DayOfWeek == DayOfWeek.Sunday)
                    {
                        args.CustomRanges.Add(new CustomRangeInfo(curTime, curTime.AddDays(1), WeekendBGTemplate));
                    }

                    curTime += TimeSpan.FromDays(1);
                }
            };

            return result;
        }

        public bool UpdateEndTimeOnMove { get; set; }

        #region Properties

        public bool CanUserReorderRows
        {
            get { return (bool)GetValue(CanUserReorderRowsProperty); }
            set { SetValue(CanUserReorderRowsProperty, value); }
        }

        public static readonly DependencyProperty CanUserReorderRowsProperty =
            DependencyProperty.Register("CanUserReorderRows", typeof(bool), typeof(FlexyGantt), new PropertyMetadata(false));


        
        public ControlTemplate CustomSourceListViewTemplate
        {
            get { return (ControlTemplate)GetValue(CustomSourceListViewTemplateProperty); }
            set { SetValue(CustomSourceListViewTemplateProperty, value); }
        }

        public static readonly DependencyProperty CustomSourceListViewTemplateProperty =
            DependencyProperty.Register("CustomSourceListViewTemplate", typeof(ControlTemplate), typeof(FlexyGantt),
            new PropertyMetadata(null));

        
        /// <summary>
        /// The wrapper is private, so outside code can reach this value only through SelfProperty;
        /// the constructor sets it to this instance.
        /// </summary>
        private FlexyGantt Self
        {
            get { return (FlexyGantt)GetValue(SelfProperty); }
            set { SetValue(SelfProperty, value); }
        }

        public static readonly DependencyProperty SelfProperty =
            DependencyProperty.Register("Self", typeof(FlexyGantt), typeof(FlexyGantt), new PropertyMetadata(null));

        public Binding TaskListBinding { get; set; }

        public Binding ParentTaskListBinding { get; set; }

        public Binding TaskStartTimeBinding { get; set; }

        public Binding TaskEndTimeBinding { get; set; }

        public BindingBase RowHeightBinding { get; set; }

        public event EventHandler<FilterTasksByTimeRangeEventArgs> FilterTasksByTimeRange;

        public bool UseTimeRangeFilteredTasksInRows { get; set; }

        public TimeSpan TimeRangeFilteredTasksTimeBuffer { get; set; }

        /// <summary>
        /// Lets handlers narrow sourceList to the chart's computed visible time span. Returns null
        /// when nobody subscribes, so callers can tell "no filtering" apart from an empty result.
        /// All handlers share one args object, and the FilteredList left after the last one runs is
        /// what gets returned.
        /// </summary>
        internal IEnumerable RaiseFilterTasksByTimeRange(IEnumerable sourceList)
        {
            if (FilterTasksByTimeRange != null)
            {
                FilterTasksByTimeRangeEventArgs args = new FilterTasksByTimeRangeEventArgs(sourceList, GanttChart.ComputedStartTime, GanttChart.ComputedEndTime);

                FilterTasksByTimeRange(this, args);

                return args.FilteredList;
            }

            return null;
        }

        public object TreeHeaderContent
        {
            get { return GetValue(TreeHeaderContentProperty); }
            set { SetValue(TreeHeaderContentProperty, value); }
        }

        /// <summary>
        /// Defaults to the string "Name" when no header content is set.
        /// </summary>
        public static readonly DependencyProperty TreeHeaderContentProperty =
            DependencyProperty.Register("TreeHeaderContent", typeof(object), typeof(FlexyGantt), new PropertyMetadata("Name"));

        public DataTemplate TaskItemTemplate
        {
            get { return (DataTemplate)GetValue(TaskItemTemplateProperty); }
            set { SetValue(TaskItemTemplateProperty, value); }
        }

        public static readonly DependencyProperty TaskItemTemplateProperty =
            DependencyProperty.Register("TaskItemTemplate", typeof(DataTemplate), typeof(FlexyGantt),
            new PropertyMetadata(null));


        public DataTemplateSelector TaskItemTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(TaskItemTemplateSelectorProperty); }
            set { SetValue(TaskItemTemplateSelectorProperty, value); }
        }

        public static readonly DependencyProperty TaskItemTemplateSelectorProperty =
            DependencyProperty.Register("TaskItemTemplateSelector", typeof(DataTemplateSelector), typeof(FlexyGantt),
            new PropertyMetadata(null));

        public DataTemplate TaskItemAdornerTemplate
        {
            get { return (DataTemplate)GetValue(TaskItemAdornerTemplateProperty); }
            set { SetValue(TaskItemAdornerTemplateProperty, value); }
        }

        public static readonly DependencyProperty TaskItemAdornerTemplateProperty =
            DependencyProperty.Register("TaskItemAdornerTemplate", typeof(DataTemplate), typeof(FlexyGantt),
            new PropertyMetadata(null));

        public ControlTemplate TasksListRowBackgroundTemplate
        {
            get { return (ControlTemplate)GetValue(TasksListRowBackgroundTemplateProperty); }
            set { SetValue(TasksListRowBackgroundTemplateProperty, value); }
        }

        public static readonly DependencyProperty TasksListRowBackgroundTemplateProperty =
            DependencyProperty.Register("TasksListRowBackgroundTemplate", typeof(ControlTemplate), typeof(FlexyGantt),
            new PropertyMetadata(null));

        public ControlTemplate TasksListRowForegroundTemplate
        {
            get { return (ControlTemplate)GetValue(TasksListRowForegroundTemplateProperty); }
            set { SetValue(TasksListRowForegroundTemplateProperty, value); }
        }

        public static readonly DependencyProperty TasksListRowForegroundTemplateProperty =
            DependencyProperty.Register("TasksListRowForegroundTemplate", typeof(ControlTemplate), typeof(FlexyGantt),
            new PropertyMetadata(null));







        public Binding ParentTaskStartTimeBinding { get; set; }

        public Binding ParentTaskEndTimeBinding { get; set; }

        public DataTemplate ParentTaskItemTemplate
        {
            get { return (DataTemplate)GetValue(ParentTaskItemTemplateProperty); }
            set { SetValue(ParentTaskItemTemplateProperty, value); }
        }

        public static readonly DependencyProperty ParentTaskItemTemplateProperty =
            DependencyProperty.Register("ParentTaskItemTemplate", typeof(DataTemplate), typeof(FlexyGantt),
            new PropertyMetadata(null));


        public FlatItemsSourceList FlatTreeItemsSource
        {
            get { return (FlatItemsSourceList)GetValue(FlatTreeItemsSourceProperty); }
            set { SetValue(FlatTreeItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty FlatTreeItemsSourceProperty =
            DependencyProperty.Register("FlatTreeItemsSource", typeof(FlatItemsSourceList), typeof(FlexyGantt),
            new PropertyMetadata(FlatTreeItemsSourceChanged));

        
        
        /// <summary>
        /// Runs each time the tree publishes a new flat list. The dependency view binding is
        /// rebuilt first, then the handler moves from the old list to the new one so only the
        /// current list triggers display index refreshes.
        /// </summary>
        private static void FlatTreeItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FlexyGantt flexyGantt = d as FlexyGantt;

            flexyGantt.SetUpFGDepdencyViewBinding();

            if (e.OldValue != null)
                flexyGantt.OnFlatTreeItemsSourceCleared(e.OldValue as FlatItemsSourceList);

            if (e.NewValue != null)
                flexyGantt.OnFlatTreeItemsSourceSet(e.NewValue as FlatItemsSourceList);
        }

        private void OnFlatTreeItemsSourceCleared(FlatItemsSourceList oldList)
        {
            oldList.CollectionChanged -= flatList_CollectionChanged;
        }

        /// <summary>
        /// Subscribes before refreshing, so changes made after this point are also picked up; the
        /// immediate refresh brings display indexes in line with the list just set.
        /// </summary>
        private void OnFlatTreeItemsSourceSet(FlatItemsSourceList newList)
        {
            newList.CollectionChanged += flatList_CollectionChanged;
            RefreshDisplayIndex();
        }

        /// <summary>
        /// Any add, remove, move or reset in the flat list can shift row positions, so display
        /// indexes are recomputed on every change.
        /// </summary>
        void flatList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshDisplayIndex();
        }

        /// <summary>
        /// Passes the refresh on to the flat list; it does nothing while the tree has not supplied
        /// a list.
        /// </summary>
        protected override void RefreshDisplayIndexOfChildren()
        {
            if (FlatTreeItemsSource != null)
                FlatTreeItemsSource.RefreshDisplayIndexOfChildren();
        }


        public OverlappedTasksRenderingOptimization OverlappedTasksRenderingOptimization
        {
            get { return (OverlappedTasksRenderingOptimization)GetValue(OverlappedTasksRenderingOptimizationProperty); }
            set { SetValue(OverlappedTasksRenderingOptimizationProperty, value); }
        }

        public static readonly DependencyProperty OverlappedTasksRenderingOptimizationProperty =
            DependencyProperty.Register("OverlappedTasksRenderingOptimization", typeof(OverlappedTasksRenderingOptimization), typeof(FlexyGantt),
            new PropertyMetadata(OverlappedTasksRenderingOptimization.None));












        #region Dependency Line Bindings

        public Binding DependencyLineStartRowItemBinding { get; set; }
        public Binding DependencyLineEndRowItemBinding { get; set; }
        public Binding DependencyLineStartItemBinding { get; set; }
        public Binding DependencyLineEndItemBinding { get; set; }
        public Binding DependencyLineTypeBinding { get; set; }
        public Binding DependencyLineIsStartFixedShapeBinding { get; set; }
        public Binding DependencyLineIsEndFixedShapeBinding { get; set; }
        public Binding DependencyLineStartItemYPosAdjustmentBinding { get; set; }
        public Binding DependencyLineEndItemYPosAdjustmentBinding { get; set; }

        public IEnumerable DependencyListSource
        {
            get { return (IEnumerable)GetValue(DependencyListSourceProperty); }
            set { SetValue(DependencyListSourceProperty, value); }
        }

        public static readonly DependencyProperty DependencyListSourceProperty =
            DependencyProperty.Register("DependencyListSource", typeof(IEnumerable), typeof(FlexyGantt),
            new PropertyMetadata(null));

        
        
        /// <summary>
        /// Binds DependencyViews to this control's own DependencyListSource through a converter
        /// that is given this control. Each call replaces the earlier binding with a new converter
        /// instance, and the resulting value change makes DependencyViewsChanged dispose the
        /// earlier view list.
        /// </summary>
        private void SetUpFGDepdencyViewBinding()
        {
            Binding bind = new Binding("DependencyListSource");
            bind.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            bind.Converter = new DepListToDepViewListConverter(this);

            this.SetBinding(DependencyViewsProperty, bind);

        }

        public FGDependencyViewList DependencyViews
        {
            get { return (FGDependencyViewList)GetValue(DependencyViewsProperty); }
            set { SetValue(DependencyViewsProperty, value); }
        }

        public static readonly DependencyProperty DependencyViewsProperty =
            DependencyProperty.Register("DependencyViews", typeof(FGDependencyViewList), typeof(FlexyGantt),
            new PropertyMetadata(null, DependencyViewsChanged));

        /// <summary>
        /// Only the replaced list is disposed; the new value is left as it is, and a null value on
        /// either side is skipped.
        /// </summary>
        private static void DependencyViewsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FGDependencyViewList oldList = e.OldValue as FGDependencyViewList;

            if (oldList != null)
                oldList.Dispose();
        }


        /// <summary>
        /// Raises DeleteDependencyClicked only when there are subscribers; otherwise the click has
        /// no effect here.
        /// </summary>
        protected internal virtual void OnDeleteDependencyClicked(DeleteDependencyClickedEventArgs args)
        {
            if (DeleteDependencyClicked != null)
            {
                DeleteDependencyClicked(this, args);
            }
        }

        public event EventHandler<DeleteDependencyClickedEventArgs> DeleteDependencyClicked;

       

        #endregion Dependency Line Bindings

        public Binding RowRenderingScheduleBinding { get; set; }

        #endregion Properties

        #region Internal Properties

        public FlexyTree FlexyTree { get; private set; }

        /// <summary>
        /// The setter acts only when the table instance changes. It hides FlexyTree by setting its
        /// opacity to 0 and raises FlexyTableCreated, so the two Notify methods can pass the same
        /// table without raising the event twice.
        /// </summary>
        public FlexyTable FlexyTable
        {
            get
            {

                return _flexyTable;
            }
            private set
            {
                if (_flexyTable != value)
                {
                    _flexyTable = value;

                    this.FlexyTree.Opacity = 0;

                    OnFlexyTableCreated();
                }
            }
        }

        /// <summary>
        /// Always allows the base class to raise its template-applied notification.
        /// </summary>
        protected override bool CanRaiseTemplateApplied()
        {
            return true;
        }

        /// <summary>
        /// Found lazily after the chart has loaded; until then it is null and GetMatchingChartRow
        /// throws.
        /// </summary>
        FlexyGanttChartRows FlexyGanttChartRows { get; set; }

        /// <summary>
        /// Gives the base class the table registered by the Notify methods, which may still be
        /// null.
        /// </summary>
        protected internal override IGanttTableBase GetGanttTable()
        {
            return FlexyTable;
        }

        #endregion Internal Properties

        #region Events

        public event EventHandler FlexyTableCreated;

        protected virtual void OnFlexyTableCreated()
        {
            if (FlexyTableCreated != null)
                FlexyTableCreated(this, EventArgs.Empty);
        }

        #endregion Events

        #region Event Handlers

        /// <summary>
        /// The tree is looked up by its template part name; if the template does not have it, no
        /// flat list binding or expansion handler is set up.
        /// </summary>
        public override void OnApplyTemplate()
        {
            FlexyTree = GetTemplateChild("FlexyTree") as FlexyTree;

            if (FlexyTree != null)
            {
                //Create a binding so that the FlexyTree can tell the flexyGantt which items are currently visible
                Binding bind = new Binding("FlatItemsSource");
                // The binding's source is the tree, so each new FlatItemsSource it publishes flows
                // into FlatTreeItemsSource and runs FlatTreeItemsSourceChanged.
                bind.Source = FlexyTree;

                this.SetBinding(FlatTreeItemsSourceProperty, bind);

                FlexyTree.NodeExpansionStateChanged += FlexyTree_NodeExpansionStateChanged;
            }

            // GanttChart is used only after the base class has applied its part of the template.
            base.OnApplyTemplate();

            // The chart's row container is searched for only once it has loaded, since the visual
            // tree is not built before then; the null check keeps later Loaded events from
            // searching again.
            GanttChart.Loaded += (sender, e) =>
            {
                if (FlexyGanttChartRows == null)
                    FlexyGanttChartRows = GanttChart.GetChild<FlexyGanttChartRows>(true);
            };
        }

        /// <summary>
        /// Registers the table and attaches the base scroll handler to its vertical scroll bar, if
        /// there is one, so table scrolling can drive the chart.
        /// </summary>
        internal void NotifyFlexyTableLoad(FlexyTable flexyTable)
        {
            FlexyTable = flexyTable;

            if (flexyTable.VerticalScrollBar != null)
                SetupScrollBarBindings(flexyTable.VerticalScrollBar);
        }

        /// <summary>
        /// Registers the table without touching the scroll bar; the scroll hookup is done only by
        /// NotifyFlexyTableLoad.
        /// </summary>
        internal void NotifyFlexyTableTemplateApplied(FlexyTable flexyTable)
        {
            FlexyTable = flexyTable;
        }

        /// <summary>
        /// Same as the overload below, using the control's WorkTimeSchedule, which may be null.
        /// </summary>
        public void ConvertToValidTimes(object dataSource,
            DateTime startOrEndTime, TimeSpan duration,
            out DateTime adjustedStartOrEnd, out DateTime computedStartOrEnd, TaskTimeChangingType type)
        {
            ConvertToValidTimes(dataSource, startOrEndTime, duration, out adjustedStartOrEnd, out computedStartOrEnd, type, WorkTimeSchedule);
        }

        /// <summary>
        /// Treats startOrEndTime as the fixed edge and computes the other edge from duration. For
        /// every type except ResizeAtStart it is the start: the schedule snaps it and finds the
        /// end, or without a schedule 09:00 plus 2h gives 11:00. For ResizeAtStart it is the end:
        /// the schedule snaps it and finds the start, or without a schedule 17:00 minus 3h gives
        /// 14:00. TaskTimeChanging handlers may then replace both results.
        /// </summary>
        public void ConvertToValidTimes(object dataSource, DateTime startOrEndTime, TimeSpan duration,
            out DateTime adjustedStartOrEnd, out DateTime computedStartOrEnd, 
            TaskTimeChangingType type, WorkTimeSchedule schedule)
        {
            if (type != TaskTimeChangingType.ResizeAtStart)
            {
                if (schedule != null)
                {
                    adjustedStartOrEnd = startOrEndTime;

                    adjustedStartOrEnd = BaseGanttModel.AdjustStartTime(adjustedStartOrEnd, duration, schedule);

                    computedStartOrEnd = BaseGanttModel.ComputeEndTime(adjustedStartOrEnd, duration, schedule);
                }
                else
                {
                    adjustedStartOrEnd = startOrEndTime;

                    computedStartOrEnd = adjustedStartOrEnd + duration;
                }

            }
            else
            {
                if (schedule != null)
                {
                    adjustedStartOrEnd = startOrEndTime;

                    adjustedStartOrEnd = BaseGanttModel.AdjustEndTime(adjustedStartOrEnd, schedule);

                    computedStartOrEnd = BaseGanttModel.ComputeStartTime(adjustedStartOrEnd, duration, schedule);
                }
                else
                {
                    adjustedStartOrEnd = startOrEndTime;

                    computedStartOrEnd = adjustedStartOrEnd - duration;
                }
            }

            // The adjusted value is passed as start and the computed value as end whatever the
            // type, so for ResizeAtStart a handler sees the end time in StartTime and the start
            // time in EndTime.
            OnTaskTimeChanging(dataSource, ref adjustedStartOrEnd, ref computedStartOrEnd, type);
        }

        /// <summary>
        /// Reports a finished time change; unlike ConvertToValidTimes, handlers cannot change the
        /// values here.
        /// </summary>
        internal void NotifyTimeChange(object dataSource, DateTime startTime, DateTime endTime, TaskTimeChangingType type)
        {
            OnTaskTimeChanged(dataSource, startTime, endTime, type);
        }

        /// <summary>
        /// The ref values are overwritten only when a handler is attached; handlers change the
        /// outcome by setting StartTime and EndTime on the shared args.
        /// </summary>
        protected virtual void OnTaskTimeChanging(object dataSource,
            ref DateTime start, ref DateTime end, TaskTimeChangingType type)
        {
            if (TaskTimeChanging != null)
            {
                var args = new TimesChangingEventArgs(dataSource, start, end, type);

                TaskTimeChanging(this, args);

                start = args.StartTime;
                end = args.EndTime;
            }
        }

        public event EventHandler<TimesChangingEventArgs> TaskTimeChanging;

        public event EventHandler<TimesChangeEventArgs> TaskTimeChanged;

        protected virtual void OnTaskTimeChanged(object dataSource,
            DateTime start, DateTime end, TaskTimeChangingType type)
        {
            if (TaskTimeChanged != null)
            {
                var args = new TimesChangeEventArgs(dataSource, start, end, type);
                TaskTimeChanged(this, args);
            }
        }

        /// <summary>
        /// Does nothing until a table is registered. With Extended selection and either Ctrl key
        /// held, the item is toggled in the selected items; otherwise it replaces the whole
        /// selection.
        /// </summary>
        internal void SelectItem(object item)
        {
            if (FlexyTable != null)
            {
                if (FlexyTable.SelectionMode == DataGridSelectionMode.Extended
                    && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                    if (FlexyTable.SelectedItems.Contains(item))
                        FlexyTable.SelectedItems.Remove(item);
                    else
                        FlexyTable.SelectedItems.Add(item);
                }
                else
                    FlexyTable.SelectedItem = item;
            }
        }
        
        /// <summary>
        /// Expanding or collapsing a node changes the number of visible rows, so the table's scroll
        /// bar range has to be recomputed.
        /// </summary>
        void FlexyTree_NodeExpansionStateChanged(object sender, NodeExpansionStateChangedEventArgs e)
        {
            if (FlexyTable != null)
            {
                FlexyTable.UpdateVerticalScrollBar(); //This will ensure that the FlexyGantt's logical scrolling works correctly
            }
        }

        
        /// <summary>
        /// Each call adds one more subscription, so the handler runs once for every time it has
        /// been attached.
        /// </summary>
        internal void SetupScrollBarBindings(ScrollBar vertScrollBar)
        {
                vertScrollBar.ValueChanged += VerticalScrollBar_ValueChanged;
        }


        /// <summary>
        /// Makes the base class line chart rows up with table rows by index, through
        /// GetMatchingChartRow.
        /// </summary>
        protected override bool ShouldSyncChartToTableByRowPosition()
        {
            return true;
        }

        /// <summary>
        /// Returns the chart row visual at the same index as a table row: the first
        /// TasksListControl found in the chart rows, then the child at that index in its parent
        /// panel. It throws before the chart has loaded, when that parent is not a Panel, or when
        /// the index is outside the panel's children.
        /// </summary>
        protected override Visual GetMatchingChartRow(int index)
        {
            if (FlexyGanttChartRows == null)
                throw new Exception("FlexyGanttChartRows is found to be null. This could happen if the FlexyGantt's template was customized in an unsupported way.");

            var table = FlexyGanttChartRows.GetChild<TasksListControl>(false);
            Panel stackPanel = VisualTreeHelper.GetParent(table) as Panel;
            if (stackPanel == null)
            {
                throw new Exception("Could not find the StackPanel that contains the TasksListControl. This could happen if the FlexyGantt's template was customized in an unsupported way.");
            }

            return stackPanel.Children[index];
        }

        #region ForceParentTemplateEvenIfChildless

        public bool ForceParentTemplateEvenIfChildless { get; set; }

        #endregion
        #endregion
    }
}
