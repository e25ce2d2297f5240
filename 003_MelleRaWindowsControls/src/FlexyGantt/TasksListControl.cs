/*
 * Shows one Gantt row's tasks as TaskItemControl containers, picking the item list and item
 * template from the row's FlexyNodeData and keeping its sizes and templates bound to the enclosing
 * GanttChart and FlexyGantt. When overlap optimization is on, it groups containers whose bars
 * overlap into OverlappingBlock groups, rebuilds those groups as items are added or removed or the
 * row height changes, and reports the largest group row count back to the node data. A
 * TasksPositionTracker built over the items drives the left and right browse cues, whose
 * visibility and positions are refreshed whenever the viewport scrolls. The constructor
 * dereferences GanttChart, so the parent container must already sit under a GanttChart and a
 * FlexyGantt when the control is created.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.ValueConverters;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.Resources;
using System.Collections;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// A TasksListControl control represents a control encapsulating a list of tasks.
    /// </summary>
    public class TasksListControl : ItemsControl, IDisposable
    {
        /// <summary>
        /// The rows container that created this control; GanttChart and FlexyGantt are located by
        /// walking up from it.
        /// </summary>
        FlexyGanttChartRows parent;
        /// <summary>
        /// Panel hosting the task containers, captured only in the Loaded handler and only under
        /// ShrinkHeight optimization.
        /// </summary>
        Panel tasksPanel;
        /// <summary>
        /// Groups of task containers whose bars overlap; OnNewEntityAdded merges every group a new
        /// container touches, and BlockIntact rebuilds groups after changes.
        /// </summary>
        List<OverlappingBlock> blocks = new List<OverlappingBlock>();

        public TasksListControl(FlexyGanttChartRows parent)
        {
            this.DefaultStyleKey = typeof(TasksListControl);
            Self = this;
            IsTemplateApplied = false;
            this.Focusable = false;
            this.parent = parent;

            // Row height follows the parent's RowHeight until UpdateItemsSourceAndTemplates
            // replaces it with a copy of FlexyGantt.RowHeightBinding.
            Binding rowHeightBinding = new Binding("RowHeight");
            rowHeightBinding.Source = parent;
            this.SetBinding(HeightProperty, rowHeightBinding);
            this.HorizontalAlignment = HorizontalAlignment.Stretch;

            // The cue border height simply mirrors this control's own Height.
            Binding cueHeightBinding = new Binding("Height");
            cueHeightBinding.Source = this;
            this.SetBinding(CueBorderHeightProperty, cueHeightBinding);

            Binding scheduleBinding = new Binding("WorkTimeSchedule");
            scheduleBinding.Source = GanttChart;
            this.SetBinding(WorkTimeScheduleProperty, scheduleBinding);

            // No Source is given, so this resolves IsParentType against the DataContext; the int
            // target starts at -1, so the first real value fires IsParentTypeRowChanged and loads
            // items and templates.
            Binding parentTypeBinding = new Binding("IsParentType");
            parentTypeBinding.Converter = new BoolToIntConverter();
            this.SetBinding(IsParentTypeRowNullableProperty, parentTypeBinding);

            Binding viewWidthBinding = new Binding("ViewWidth");
            viewWidthBinding.Source = GanttChart;
            this.SetBinding(ViewWidthProperty, viewWidthBinding);

            // These three bindings also resolve against the DataContext, reading appearance
            // settings from the node's TreeViewItem.
            this.SetBinding(BackgroundProperty, new Binding("TreeViewItem.Background"));
            this.SetBinding(SelectionFillOpacityProperty, new Binding("TreeViewItem.SelectionFillOpacity"));
            this.SetBinding(SelectionFillProperty, new Binding("TreeViewItem.SelectionFill"));

            Loaded += new RoutedEventHandler(TasksListControl_Loaded);

            Binding cueLeftBinding = new Binding("TaskBarBrowseToCueLeftTemplate");
            cueLeftBinding.Source = FlexyGantt;
            this.SetBinding(TaskBarBrowseToCueLeftTemplateProperty, cueLeftBinding);

            Binding cueRightBinding = new Binding("TaskBarBrowseToCueRightTemplate");
            cueRightBinding.Source = FlexyGantt;
            this.SetBinding(TaskBarBrowseToCueRightTemplateProperty, cueRightBinding);

            // ClearValue drops any local value or earlier binding before the row template is
            // rebound to FlexyGantt; the same pair runs again on every view range change.
            this.ClearValue(TasksListRowBackgroundTemplateProperty);
            SetTaskBarBackgroundTemplateBinding();
            this.ClearValue(TasksListRowForegroundTemplateProperty);
            SetTaskBarForegroundTemplateBinding();

            SizeChanged += new SizeChangedEventHandler(TasksListControl_SizeChanged);
            // Both GanttChart subscriptions are removed in Dispose, so a control that is never
            // disposed stays referenced by the chart.
            GanttChart.ViewportTimeRangeChanged += new EventHandler(GanttChart_ViewportTimeRangeChanged);
            GanttChart.ViewTimeRangeChanged += new EventHandler(GanttChart_ViewTimeRangeChanged);
        }

        /// <summary>
        /// Builds a fresh Binding from the given one's path, converter, converter parameter and
        /// mode rather than reusing the instance. Without a dataContext the copy resolves against
        /// this control's DataContext. When a converter has no parameter, the DataContext at the
        /// time of the call is passed as the parameter, so later DataContext changes do not reach
        /// it.
        /// </summary>
        private void SetupBinding(Binding binding, DependencyProperty prop, object dataContext)
        {
            Binding copy = new Binding();
            copy.Path = binding.Path;
            copy.Converter = binding.Converter;
            copy.ConverterParameter = binding.ConverterParameter;
            copy.Mode = binding.Mode;
            if (dataContext != null)
                copy.Source = dataContext;
            if (copy.Converter != null && copy.ConverterParameter == null)
                copy.ConverterParameter = this.DataContext;
            this.SetBinding(prop, copy);
        }

        /// <summary>
        /// Explicit implementation, so it runs only through an IDisposable cast. It empties the
        /// items, detaches chart, size and load handlers and unhooks both browse cue buttons when
        /// the template supplied them.
        /// </summary>
        void IDisposable.Dispose()
        {
            ItemsSource = null;
            if (GanttChart != null)
            {
                GanttChart.ViewportTimeRangeChanged -= new EventHandler(GanttChart_ViewportTimeRangeChanged);
                GanttChart.ViewTimeRangeChanged -= new EventHandler(GanttChart_ViewTimeRangeChanged);
            }
            SizeChanged -= new SizeChangedEventHandler(TasksListControl_SizeChanged);
            Loaded -= new RoutedEventHandler(TasksListControl_Loaded);
            if (BrowseToTaskCueLeft != null)
                BrowseToTaskCueLeft.Click -= new RoutedEventHandler(BrowseToTaskCue_Click);
            if (BrowseToTaskCueRight != null)
                BrowseToTaskCueRight.Click -= new RoutedEventHandler(BrowseToTaskCue_Click);
        }

        /// <summary>
        /// Clearing IsParentTypeRowNullable returns it to -1, which raises IsParentTypeRowChanged;
        /// ItemsSource is set to null last, after that callback has run.
        /// </summary>
        public void ClearBindings()
        {
            this.ClearValue(HeightProperty);
            this.ClearValue(ItemTemplateProperty);
            this.ClearValue(VisibilityProperty);
            this.ClearValue(IsParentTypeRowNullableProperty);
            ItemsSource = null;
        }

        #region Public Properties

        /// <summary>
        /// Cached after the first successful ancestor lookup; while the lookup returns null it is
        /// retried on every access.
        /// </summary>
        GanttChart _gchart = null;
        public GanttChart GanttChart
        {
            get
            {
                if (_gchart == null) _gchart = parent.FindAncestor<GanttChart>(); return _gchart;
            }
        }

        /// <summary>
        /// Same lazy lookup and caching as the GanttChart property, but for the FlexyGantt
        /// ancestor.
        /// </summary>
        FlexyGantt _fgantt = null;
        /// <summary>
        /// Gets the FlexyGantt control this TasksListControl belongs to
        /// </summary>
        protected internal FlexyGantt FlexyGantt
        {
            get
            {
                if (_fgantt == null) _fgantt = parent.FindAncestor<FlexyGantt>(); return _fgantt;
            }
        }

        /// <summary>
        /// Gets the container that this TasksListControl belongs to
        /// </summary>
        public FlexyGanttChartRows ParentContainer { get { return parent; } }

        /// <summary>
        /// Holds a reference to this control, assigned once in the constructor; the setter is
        /// private.
        /// </summary>
        public TasksListControl Self
        {
            get { return (TasksListControl)GetValue(SelfProperty); }
            private set { SetValue(SelfProperty, value); }
        }

        /// <summary>
        /// Bound in the constructor to the GanttChart's WorkTimeSchedule; GetScheduleToPlotWith
        /// falls back to it when the row has no resource schedule.
        /// </summary>
        public WorkTimeSchedule WorkTimeSchedule
        {
            get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
            set { SetValue(WorkTimeScheduleProperty, value); }
        }
        #endregion

        #region Dependency Properties

        /// <summary>
        /// SelfProperty Dependency Property
        /// </summary>
        public static readonly DependencyProperty SelfProperty =
            DependencyProperty.Register("Self", typeof(TasksListControl), typeof(TasksListControl), new PropertyMetadata(null));

        public static readonly DependencyProperty WorkTimeScheduleProperty =
          DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(TasksListControl), new PropertyMetadata(null));

        /// <summary>
        /// SelectionFillOpacity and SelectionFill are filled from the node's TreeViewItem by
        /// constructor bindings.
        /// </summary>
        public static readonly DependencyProperty SelectionFillOpacityProperty =
         DependencyProperty.Register("SelectionFillOpacity", typeof(double), typeof(TasksListControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty SelectionFillProperty =
         DependencyProperty.Register("SelectionFill", typeof(Brush), typeof(TasksListControl), new PropertyMetadata(null));

        /// <summary>
        /// Bound to the GanttChart's ViewWidth; AddBottomBorderPrivate binds the bottom line's
        /// width to it.
        /// </summary>
        public static readonly DependencyProperty ViewWidthProperty =
          DependencyProperty.Register("ViewWidth", typeof(double), typeof(TasksListControl), new PropertyMetadata(0.0));

        /// <summary>
        /// Only this left template registers CueTemplatePropertyChanged, so a change to it rebuilds
        /// the browse tracker.
        /// </summary>
        public static readonly DependencyProperty TaskBarBrowseToCueLeftTemplateProperty =
          DependencyProperty.Register("TaskBarBrowseToCueLeftTemplate", typeof(ControlTemplate), typeof(TasksListControl), new PropertyMetadata(CueTemplatePropertyChanged));

        public static readonly DependencyProperty TaskBarBrowseToCueRightTemplateProperty =
          DependencyProperty.Register("TaskBarBrowseToCueRightTemplate", typeof(ControlTemplate), typeof(TasksListControl), new PropertyMetadata(null));

        /// <summary>
        /// Both row templates are rebound to FlexyGantt in the constructor and on each view time
        /// range change.
        /// </summary>
        public static readonly DependencyProperty TasksListRowBackgroundTemplateProperty =
          DependencyProperty.Register("TasksListRowBackgroundTemplate", typeof(ControlTemplate), typeof(TasksListControl), new PropertyMetadata(null));

        public static readonly DependencyProperty TasksListRowForegroundTemplateProperty =
         DependencyProperty.Register("TasksListRowForegroundTemplate", typeof(ControlTemplate), typeof(TasksListControl), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the width of the control.
        /// </summary>
        public double ViewWidth
        {
            get { return (double)GetValue(ViewWidthProperty); }
            set { SetValue(ViewWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Task Bar tempplate for browse Left.
        /// </summary>
        public ControlTemplate TaskBarBrowseToCueLeftTemplate
        {
            get { return (ControlTemplate)GetValue(TaskBarBrowseToCueLeftTemplateProperty); }
            set { SetValue(TaskBarBrowseToCueLeftTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Task Bar tempplate for browse Right.
        /// </summary>
        public ControlTemplate TaskBarBrowseToCueRightTemplate
        {
            get { return (ControlTemplate)GetValue(TaskBarBrowseToCueRightTemplateProperty); }
            set { SetValue(TaskBarBrowseToCueRightTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the TasksListControl row background template.
        /// </summary>
        public ControlTemplate TasksListRowBackgroundTemplate
        {
            get { return (ControlTemplate)GetValue(TasksListRowBackgroundTemplateProperty); }
            set { SetValue(TasksListRowBackgroundTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the TasksListControl row foreground template.
        /// </summary>
        public ControlTemplate TasksListRowForegroundTemplate
        {
            get { return (ControlTemplate)GetValue(TasksListRowForegroundTemplateProperty); }
            set { SetValue(TasksListRowForegroundTemplateProperty, value); }
        }

        /// <summary>
        /// Defines read-only <see cref="bool"/> stating whether this TasksListControl is of parent type
        /// </summary>
        public bool IsParentTypeRow { get { return IsParentTypeRowNullable == 1; } }

        /// <summary>
        /// Backing int for IsParentTypeRow: -1 until the binding delivers a value, and
        /// IsParentTypeRow is true only when the value is exactly 1.
        /// </summary>
        private int IsParentTypeRowNullable
        {
            get { return (int)GetValue(IsParentTypeRowNullableProperty); }
            set { SetValue(IsParentTypeRowNullableProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="IsParentTypeRowNullable" /> property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsParentTypeRowNullableProperty =
            System.Windows.DependencyProperty.Register("IsParentTypeRowNullable", typeof(int), typeof(TasksListControl), new System.Windows.PropertyMetadata(-1, IsParentTypeRowChanged));

        /// <summary>
        /// Any change of the parent-type flag reloads the items source, item template and tracker.
        /// </summary>
        private static void IsParentTypeRowChanged(DependencyObject source, System.Windows.DependencyPropertyChangedEventArgs args)
        {
            (source as TasksListControl).UpdateItemsSourceAndTemplates();
        }
       
        /// <summary>
        /// Does nothing unless the DataContext is a FlexyNodeData. The item template comes from the
        /// converted flag, while the item list comes from the node's own IsParentType. With a task
        /// list binding, ValueBinder evaluates it once against the node data and is then disposed,
        /// so ItemsSource holds that evaluated collection, wrapped in TimeRangeFilteredItems when
        /// FlexyGantt asks for time-range filtering. Without one, the node's data itself becomes
        /// the row's only item. The tracker is rebuilt last because it depends on the new
        /// ItemsSource.
        /// </summary>
        private void UpdateItemsSourceAndTemplates()
        {
            if (!(this.DataContext == null) && this.DataContext is FlexyNodeData)
            {
                if (IsParentTypeRow)
                {
                    Binding binding = new Binding("ParentTaskItemTemplate");
                    binding.Source = parent;
                    this.SetBinding(TasksListControl.ItemTemplateProperty, binding);
                }
                else
                {
                    Binding binding = new Binding("TaskItemTemplate");
                    binding.Source = parent;
                    this.SetBinding(TasksListControl.ItemTemplateProperty, binding);
                }

                FlexyNodeData fndata = this.DataContext as FlexyNodeData;

                // Replaces the constructor's RowHeight binding with a copy of the FlexyGantt row
                // height binding when one is set.
                if (this.FlexyGantt.RowHeightBinding != null)
                {
                    BindingBase bb = BindingUtils.CreateBindingCopy(FlexyGantt.RowHeightBinding, false);
                    this.SetBinding(TasksListControl.HeightProperty, bb);
                }

                if (fndata.IsParentType)
                {
                    if (parent.ParentTaskListBinding != null)
                    {
                        ValueBinder<IEnumerable> vb = new ValueBinder<IEnumerable>(fndata.Data, parent.ParentTaskListBinding, BindingMode.OneWay);
                        // Parent rows filter with the parent task start and end bindings; ordinary
                        // rows use the task bindings in the else branch below.
                        if (!(FlexyGantt.UseTimeRangeFilteredTasksInRows))
                            ItemsSource = vb.Value;
                        else
                            ItemsSource = new TimeRangeFilteredItems(FlexyGantt, vb.Value, parent.ParentTaskStartTimeBinding, parent.ParentTaskEndTimeBinding);
                        vb.Dispose();
                    }
                    else
                    {
                        // Without a list binding, the row shows the node's data itself as a single
                        // item.
                        List<object> listCategorize = new List<object>();
                        listCategorize.Add(fndata.Data);
                        ItemsSource = listCategorize;
                    }
                }
                else
                {
                    if (parent.TaskListBinding != null)
                    {
                        ValueBinder<IEnumerable> vb = new ValueBinder<IEnumerable>(fndata.Data, parent.TaskListBinding, BindingMode.OneWay);
                        if (!FlexyGantt.UseTimeRangeFilteredTasksInRows)
                            ItemsSource = vb.Value;
                        else
                            ItemsSource = new TimeRangeFilteredItems(FlexyGantt, vb.Value, parent.TaskStartTimeBinding, parent.TaskEndTimeBinding);
                        vb.Dispose();
                    }
                    else
                    {
                        List<object> listCategorize = new List<object>();
                        listCategorize.Add(fndata.Data);
                        ItemsSource = listCategorize;
                    }

                }
                // Rebuilt here because the tracker was created over the previous ItemsSource.
                InitBrowseToCueTracker();
            }
        }

        // On any new item add or remove

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // The cue refresh is queued on the dispatcher so it runs after the current change has
            // been processed, not inside it.
            base.OnItemsChanged(e);
            Dispatcher.BeginInvoke(new Action(() => { UpdateBrowseToTaskCuesStates(); }));
            // With optimization off, overlap blocks are never maintained and the rest is skipped.
            if (FlexyGantt.OverlappedTasksRenderingOptimization == OverlappedTasksRenderingOptimization.None)
                return;

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Each new container joins or merges blocks; the distinct blocks touched are then
                // rebuilt together by BlockIntact.
                List<OverlappingBlock> require = new List<OverlappingBlock>();
                foreach (object item in e.NewItems)
                { 
                    TaskItemControl entity = ItemContainerGenerator.ContainerFromItem(item) as TaskItemControl;
                    OverlappingBlock block = OnNewEntityAdded(entity);
                    if (!require.Contains(block))
                    {
                        require.Add(block);
                    }                    
                }
                BlockIntact(require.ToArray());
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Removal does not look up removed items directly: containers already detached
                // from data have their DataContext set to the sentinel read from the non-public
                // static field DisconnectedItem on BindingExpressionBase, and every block member
                // holding that sentinel is treated as removed.
                List<OverlappingBlock> modifiedBlocks = new List<OverlappingBlock>();

                //Bug fix: for the issue raised on removing items from within the ItemCollection
               
                System.Reflection.FieldInfo disconnectedItem = typeof(BindingExpressionBase).GetField("DisconnectedItem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                object disVal = disconnectedItem.GetValue(null);

                List<TaskItemControl> removedItems = blocks.SelectMany(b => b.Entities, (b, e1) => new { b, e1 }).Where(
                     a => a.e1.DataContext == disVal).Select(a => a.e1).ToList();

                // Each removed container is taken out of the first block that holds it, and that
                // block is noted for rebuilding; a block left empty drops out in BlockIntact
                // because it is removed and has no entities to re-add.
                foreach (TaskItemControl entity in removedItems)
                {
                    TaskItemControl remEntity = null;
                    foreach (OverlappingBlock block in blocks)
                    {
                        remEntity = block.Entities.FirstOrDefault(e2 => e2 == entity);
                        if (remEntity != null)
                        {
                            block.Entities.Remove(remEntity);
                            if (!modifiedBlocks.Contains(block))
                            {
                                modifiedBlocks.Add(block);
                            }
                            break;
                        }
                    }
                }
                BlockIntact(modifiedBlocks.ToArray());
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A reset discards every block; containers are not re-registered here.
                blocks.Clear();
            }
            // Runs for every action that reaches here, including Replace and Move, which leave the
            // blocks unchanged.
            UpdateMaxOverlappingTasksCount();
        }
        #endregion

        /// <summary>
        /// Every item gets a TaskItemControl container that holds a reference to this list.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TaskItemControl(this);
        }

        /// <summary>
        /// The template selector comes from the parent's GC before the base preparation runs, and
        /// ItemContainerAdded is raised at that point too, so handlers see the container before the
        /// base class finishes preparing it.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {

            TaskItemControl tic = element as TaskItemControl;
            //set item template selector
            tic.ContentTemplateSelector = parent.GC.TaskItemTemplateSelector;
            if (ItemContainerAdded != null)
                ItemContainerAdded(this, new TasksListControlChildEventArgs(tic));
            base.PrepareContainerForItemOverride(element, item);
        }

        /// <summary>
        /// After base cleanup, listeners get ItemContainerRemoved and then the container is
        /// disposed, so any container reaching here must implement IDisposable or the cast throws.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
            if (ItemContainerRemoved != null)
                ItemContainerRemoved(this, new TasksListControlChildEventArgs(element as TaskItemControl));
            ((IDisposable)element).Dispose();
        }

        public event EventHandler<TasksListControlChildEventArgs> ItemContainerAdded;
        public event EventHandler<TasksListControlChildEventArgs> ItemContainerRemoved;

        /// <summary>
        /// Bound in the constructor to this control's Height; the other cue border values below are
        /// plain storage with no logic here.
        /// </summary>
        public double CueBorderHeight
        {
            get { return (double)GetValue(CueBorderHeightProperty); }
            set { SetValue(CueBorderHeightProperty, value); }
        }

        public static readonly DependencyProperty CueBorderHeightProperty =
            DependencyProperty.Register("CueBorderHeight", typeof(double), typeof(TasksListControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty ConnectorCueBorderVisibilityProperty =
            DependencyProperty.Register("ConnectorCueBorderVisibility", typeof(Visibility), typeof(TasksListControl), new PropertyMetadata(Visibility.Collapsed));

        public Visibility ConnectorCueBorderVisibility
        {
            get { return (Visibility)GetValue(ConnectorCueBorderVisibilityProperty); }
            set { SetValue(ConnectorCueBorderVisibilityProperty, value); }
        }

		 public static readonly System.Windows.DependencyProperty CueBorderCanvasLeftProperty =
            System.Windows.DependencyProperty.Register("CueBorderCanvasLeft", typeof(double), typeof(TasksListControl), new System.Windows.PropertyMetadata(0.0));


        public double CueBorderCanvasLeft
        {
            get { return (double)GetValue(CueBorderCanvasLeftProperty); }
            set { SetValue(CueBorderCanvasLeftProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty CueBorderCanvasTopProperty =
            System.Windows.DependencyProperty.Register("CueBorderCanvasTop", typeof(double), typeof(TasksListControl), new System.Windows.PropertyMetadata(0.0));


        public double CueBorderCanvasTop
        {
            get { return (double)GetValue(CueBorderCanvasTopProperty); }
            set { SetValue(CueBorderCanvasTopProperty, value); }
        }

        public static readonly DependencyProperty CueBorderWidthProperty =
            DependencyProperty.Register("CueBorderWidth", typeof(double), typeof(TasksListControl), new PropertyMetadata(0.0));

        public double CueBorderWidth
        {
            get { return (double)GetValue(CueBorderWidthProperty); }
            set { SetValue(CueBorderWidthProperty, value); }
        }

        public static readonly DependencyProperty ResizeCueVisibilityProperty =
            DependencyProperty.Register("ResizeCueVisibility", typeof(Visibility), typeof(TasksListControl), new PropertyMetadata(Visibility.Collapsed));

        public Visibility ResizeCueVisibility
        {
            get { return (Visibility)GetValue(ResizeCueVisibilityProperty); }
            set { SetValue(ResizeCueVisibilityProperty, value); }
        }

        #region Cues Support

        /// <summary>
        /// Template part named ResizeCueBorder, found in OnApplyTemplate; null when the template
        /// lacks it.
        /// </summary>
        private Border resizeCueBorder;
        public Border ResizeCueBorder
        {
            get { return this.resizeCueBorder; }
            private set { resizeCueBorder = value; }
        }

        /// <summary>
        /// Template parts for the browse cues; the click handlers added in OnApplyTemplate are
        /// removed in Dispose.
        /// </summary>
        private Button BrowseToTaskCueLeft { get; set; }
        private Button BrowseToTaskCueRight { get; set; }

        /// <summary>
        /// Holds a bottom border request made before the template was applied; only the latest
        /// request is kept and it is replayed only when the thickness is above zero.
        /// </summary>
        double tempBottomBorderThickness = 0;
        Color tempBottomBorderColor;

        bool isTemplateApplied = false;
        bool IsTemplateApplied
        {
            get { return isTemplateApplied; }
            set { isTemplateApplied = value; }
        }

        /// <summary>
        /// Tracks task start times over ItemsSource to answer whether tasks lie before or after the
        /// visible range and where the next one starts.
        /// </summary>
        TasksPositionTracker _tracker;

        /// <summary>
        /// Looks up the cue parts, wires their clicks and localized tooltips, then marks the
        /// template as applied and draws any deferred bottom border.
        /// </summary>
        public override void OnApplyTemplate()
        {
            ResizeCueBorder = this.GetTemplateChild("ResizeCueBorder") as Border;
            BrowseToTaskCueLeft = this.GetTemplateChild("BrowseToTaskCueLeft") as Button;
            BrowseToTaskCueRight = this.GetTemplateChild("BrowseToTaskCueRight") as Button;
            if (BrowseToTaskCueLeft != null)
            {
                BrowseToTaskCueLeft.Click += new RoutedEventHandler(BrowseToTaskCue_Click);
                ToolTipService.SetToolTip(BrowseToTaskCueLeft, LocalizedStrings.GetLocalizedString("ScrollsToPrevHiddenTask"));
            }
            if (BrowseToTaskCueRight != null)
            {
                BrowseToTaskCueRight.Click += new RoutedEventHandler(BrowseToTaskCue_Click);
                ToolTipService.SetToolTip(BrowseToTaskCueRight, LocalizedStrings.GetLocalizedString("ScrollsToNextHiddenTask"));
            }

            IsTemplateApplied = true;
            if (tempBottomBorderThickness > 0)
            {
                AddBottomBorderPrivate(tempBottomBorderThickness, tempBottomBorderColor);
            }
        }

        /// <summary>
        /// Draws at once after the template is applied, otherwise stores the request for
        /// OnApplyTemplate. Each immediate call adds another border.
        /// </summary>
        public void AddBottomBorder(double bottomBorderThickness, Color color)
        {
            if (IsTemplateApplied)
                AddBottomBorderPrivate(bottomBorderThickness, color);
            else
            {
                tempBottomBorderColor = color;
                tempBottomBorderThickness = bottomBorderThickness;
            }
        }

        /// <summary>
        /// Adds a Border to the first Canvas found under this control, with only a 1-unit bottom
        /// edge, at ZIndex -2 so it sits behind content, and with width and height bound to
        /// ViewWidth and Height so it follows the row.
        /// </summary>
        private void AddBottomBorderPrivate(double bottomBorderThickness, Color color)
        {
            Canvas canvasParent = this.GetChild<Canvas>(true);
            Border dynamicBorder = new Border();
            dynamicBorder.BorderThickness = new Thickness(0, 0, 0, 1);
            dynamicBorder.BorderBrush = new SolidColorBrush(color);
            Panel.SetZIndex(dynamicBorder, -2);
            Binding widthBinding = new Binding("ViewWidth");
            widthBinding.Source = this;
            dynamicBorder.SetBinding(WidthProperty, widthBinding);
            Binding heightBinding = new Binding("Height");
            heightBinding.Source = this;
            dynamicBorder.SetBinding(HeightProperty, heightBinding);
            canvasParent.Children.Add(dynamicBorder);
        }

        #endregion

        #region Cues Property

        /// <summary>
        /// Cue visibilities start Collapsed and are set only by UpdateBrowseToTaskCuesStates.
        /// </summary>
        public static readonly DependencyProperty BrowseToTaskCueRightVisibilityProperty =
            DependencyProperty.Register("BrowseToTaskCueRightVisibility", typeof(Visibility), typeof(TasksListControl), new PropertyMetadata(Visibility.Collapsed));

        private Visibility BrowseToTaskCueRightVisibility
        {
            get { return (Visibility)GetValue(BrowseToTaskCueRightVisibilityProperty); }
            set { SetValue(BrowseToTaskCueRightVisibilityProperty, value); }
        }

        public static readonly DependencyProperty BrowseToTaskCueLeftVisibilityProperty =
            DependencyProperty.Register("BrowseToTaskCueLeftVisibility", typeof(Visibility), typeof(TasksListControl), new PropertyMetadata(Visibility.Collapsed));

        private Visibility BrowseToTaskCueLeftVisibility
        {
            get { return (Visibility)GetValue(BrowseToTaskCueLeftVisibilityProperty); }
            set { SetValue(BrowseToTaskCueLeftVisibilityProperty, value); }
        }

        /// <summary>
        /// Set from the scroll viewer's horizontal offset on each viewport change.
        /// </summary>
        public static readonly DependencyProperty BrowseToCueLeftProperty =
            DependencyProperty.Register("BrowseToCueLeft", typeof(double), typeof(TasksListControl), new PropertyMetadata(0.0));

        /// <summary>
        /// Left position of the text for browseTo Buttons
        /// </summary>
        public double BrowseToCueLeft
        {
            get { return (double)GetValue(BrowseToCueLeftProperty); }
            set { SetValue(BrowseToCueLeftProperty, value); }
        }

        /// <summary>
        /// Set to BrowseToCueLeft plus the viewport width minus 30; with offset 200 and viewport
        /// 800 it becomes 970.
        /// </summary>
        public static readonly DependencyProperty BrowseToCueRightProperty =
            DependencyProperty.Register("BrowseToCueRight", typeof(double), typeof(TasksListControl), new PropertyMetadata(0.0));

        /// <summary>
        /// Right position of the text for browseTo Buttons
        /// </summary>
        public double BrowseToCueRight
        {
            get { return (double)GetValue(BrowseToCueRightProperty); }
            set { SetValue(BrowseToCueRightProperty, value); }
        }

        private static void CueTemplatePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            TasksListControl tasksListControl = source as TasksListControl;
            tasksListControl.InitBrowseToCueTracker();
        }

        /// <summary>
        /// With at least one cue template set, any old tracker is disposed and a new one is built
        /// over ItemsSource using the parent or ordinary task start time binding, and then the
        /// viewport handler runs to refresh cue states and positions. With no ItemsSource yet, no
        /// new tracker is built. With neither template set, the existing tracker is only disposed.
        /// </summary>
        private void InitBrowseToCueTracker()
        {
            if ((TaskBarBrowseToCueLeftTemplate != null) || (TaskBarBrowseToCueRightTemplate != null))
            {
                if (_tracker != null)
                    _tracker.Dispose();
                if (this.ItemsSource != null)
                {
                    if (IsParentTypeRow)
                        _tracker = new TasksPositionTracker(FlexyGantt, ItemsSource, FlexyGantt.ParentTaskStartTimeBinding);
                    else
                        _tracker = new TasksPositionTracker(FlexyGantt, ItemsSource, FlexyGantt.TaskStartTimeBinding);
                    GanttChart_ViewportTimeRangeChanged(this, EventArgs.Empty);
                }
            }
            else
            {
                if (_tracker != null)
                    _tracker.Dispose();
            }
        }

        /// <summary>
        /// Selects this row's data in FlexyGantt before the base handling runs.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            this.FlexyGantt.SelectItem(DataContext);
            base.OnMouseLeftButtonDown(e);
        }

      

        #endregion

        #region Events Handling

        /// <summary>
        /// Detaches itself first, so this runs for the first load only. Under ShrinkHeight it
        /// registers every container already in the items panel into blocks and computes their
        /// indices and heights; it assumes every panel child is a TaskItemControl.
        /// </summary>
        private void TasksListControl_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= new RoutedEventHandler(TasksListControl_Loaded);
            if (FlexyGantt.OverlappedTasksRenderingOptimization == OverlappedTasksRenderingOptimization.ShrinkHeight)
            {
                ItemsPresenter ip = this.GetChild<ItemsPresenter>(false);
                if (VisualTreeHelper.GetChildrenCount(ip) > 0)
                {
                    tasksPanel = VisualTreeHelper.GetChild(ip, 0) as Panel;
                    foreach (TaskItemControl entity in tasksPanel.Children)
                    {
                        OnNewEntityAdded(entity);
                    }
                    ComputeIndicesAndHeight();
                }
            }
            UpdateMaxOverlappingTasksCount();
        }

        /// <summary>
        /// Only under ShrinkHeight: takes the largest row count across blocks, starting from 1 so
        /// an empty row still reports 1, and stores it on the FlexyNodeData. For blocks with row
        /// counts 2 and 3 the stored value is 3.
        /// </summary>
        internal void UpdateMaxOverlappingTasksCount()
        {
            if (FlexyGantt.OverlappedTasksRenderingOptimization == OverlappedTasksRenderingOptimization.ShrinkHeight)
            {
                int max = 1;
                int newCount;
                foreach (OverlappingBlock block in blocks)
                {
                    newCount = block.GetRowCount();
                    max = newCount > max ? newCount : max;
                }
                if (this.DataContext is FlexyNodeData)
                {
                    (this.DataContext as FlexyNodeData).MaxOverlappingBlocksRowCount = max;
                }
            }
        }

        /// <summary>
        /// Recomputes indices and heights for every block, each block working on its own members.
        /// </summary>
        internal void ComputeIndicesAndHeight()
        {
            foreach (OverlappingBlock block in blocks)
            {
                block.ComputeIndicesAndHeight();
            }
        }

        /// <summary>
        /// Removes the container from the block and discards the block once it is empty; returns
        /// whether the container was in the block.
        /// </summary>
        internal bool RemoveEntity(OverlappingBlock block, TaskItemControl entity)
        {
            bool isRmoved = block.Entities.Remove(entity);
            if (block.Entities.Count == 0)
            {
                RemoveBlock(block);
            }
            return isRmoved;
        }

        internal bool RemoveBlock(OverlappingBlock block)
        {
            return blocks.Remove(block);
        }
        /// <summary>
        /// Optimize the blocks: made them intect
        /// </summary>
        internal void BlockIntact(OverlappingBlock[] blocksList)
        {
            if (blocksList.Length > 0)
            {
                List<TaskItemControl> entities = blocksList.SelectMany(b => b.Entities, (b, e) => e).ToList();
                foreach (OverlappingBlock block in blocksList)
                {
                    blocks.Remove(block);
                }

                List<OverlappingBlock> newList = new List<OverlappingBlock>();
                OverlappingBlock temp;
                foreach (TaskItemControl entity in entities)
                {
                    temp = OnNewEntityAdded(entity);
                    if (!newList.Contains(temp))
                    {
                        newList.Add(temp);
                    }
                }
                foreach (OverlappingBlock block in newList)
                {
                    block.ComputeIndicesAndHeight();
                }
            }
            UpdateMaxOverlappingTasksCount();
        }

        /// <summary>
        /// Returns the first block that overlaps the container, or null; the second IsOverlapping
        /// argument differs from the one OnNewEntityAdded passes.
        /// </summary>
        internal OverlappingBlock GetIntersectingBlock(TaskItemControl entity)
        {
            OverlappingBlock block = null;
            foreach (OverlappingBlock b in blocks)
            {
                if (b.IsOverlapping(entity, false))
                {
                    block = b;
                    break;
                }
            }
            return block;
        }

        /// <summary>
        /// Like GetIntersectingBlock but returns every overlapping block, empty when none.
        /// </summary>
        internal List<OverlappingBlock> GetIntersectingBlocks(TaskItemControl entity)
        {
            List<OverlappingBlock> blockList = new List<OverlappingBlock>();
            foreach (OverlappingBlock b in blocks)
            {
                if (b.IsOverlapping(entity, false))
                {
                    blockList.Add(b);
                }
            }
            return blockList;
        }

        /// <summary>
        /// Places a container into blocks and returns its block. No overlap creates a new block;
        /// one overlap adds it to that block; several overlaps build a new block seeded with the
        /// container, move every member of those blocks into it and remove them. For a container
        /// touching block A with t1 and block B with t2, the result is one block with the
        /// container, t1 and t2, and A and B are gone.
        /// </summary>
        internal OverlappingBlock OnNewEntityAdded(TaskItemControl entity)
        {
            List<OverlappingBlock> doesIntersect = new List<OverlappingBlock>();
            OverlappingBlock newBlock = null;
            OverlappingBlock blockTemp;
            foreach (OverlappingBlock block in blocks)
            {
                blockTemp = block;
                if (blockTemp.IsOverlapping(entity, true))
                    doesIntersect.Add(blockTemp);
            }

            if (doesIntersect.Count == 0)
            {
                newBlock = new OverlappingBlock(entity);
                blocks.Add(newBlock);
            }
            else if (doesIntersect.Count == 1)
            {
                doesIntersect[0].AddEntity(entity);
                newBlock = doesIntersect[0];
            }
            else
            {
                newBlock = new OverlappingBlock(entity);
                foreach (OverlappingBlock block in doesIntersect)
                {
                    blockTemp = block;
                    foreach (TaskItemControl ent in blockTemp.Entities)
                        newBlock.AddEntity(ent);
                    blocks.Remove(blockTemp);
                }
                blocks.Add(newBlock);
            }

            return newBlock;
        }

        /// <summary>
        /// Refreshes cue visibility and keeps the cue positions aligned with the visible part of
        /// the scroll viewer.
        /// </summary>
        void GanttChart_ViewportTimeRangeChanged(object sender, EventArgs e)
        {
            UpdateBrowseToTaskCuesStates();
            BrowseToCueLeft = GanttChart.ScrollViewerElement.HorizontalOffset;
            BrowseToCueRight = BrowseToCueLeft + GanttChart.ScrollViewerElement.ViewportWidth - 30;

        }

        /// <summary>
        /// Rebinding both row templates after a view range change makes them pick up what
        /// FlexyGantt exposes at that moment.
        /// </summary>
        void GanttChart_ViewTimeRangeChanged(object sender, EventArgs e)
        {
            this.ClearValue(TasksListRowBackgroundTemplateProperty);
            SetTaskBarBackgroundTemplateBinding();
            this.ClearValue(TasksListRowForegroundTemplateProperty);
            SetTaskBarForegroundTemplateBinding();
        }

        /// <summary>
        /// Block layout depends on row height, so a height change rebuilds all blocks.
        /// </summary>
        private void TasksListControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
                BlockIntact(blocks.ToArray());
        }



        #endregion

        #region Events

        private void SetTaskBarBackgroundTemplateBinding()
        {
            Binding bindingRowTemp = new Binding("TasksListRowBackgroundTemplate");
            bindingRowTemp.Source = FlexyGantt;
            this.SetBinding(TasksListRowBackgroundTemplateProperty, bindingRowTemp);

        }

        private void SetTaskBarForegroundTemplateBinding()
        {
            Binding bindingRowTemp = new Binding("TasksListRowForegroundTemplate");
            bindingRowTemp.Source = FlexyGantt;
            this.SetBinding(TasksListRowForegroundTemplateProperty, bindingRowTemp);
        }

        /// <summary>
        /// The left cue anchors the chart at the nearest task start before the visible start, the
        /// right cue at the nearest one after the visible end, and then the chart scrolls there; it
        /// relies on _tracker having been built.
        /// </summary>
        private void BrowseToTaskCue_Click(object sender, RoutedEventArgs e)
        {
            if (sender == BrowseToTaskCueLeft)
                GanttChart.AnchorTime = _tracker.GetNextTaskStartTimeLeft(GanttChart.VisualStartTime);
            else
                GanttChart.AnchorTime = _tracker.GetNextTaskStartTimeRight(GanttChart.VisualEndTime);
            GanttChart.ScrollToAnchorTime();
        }

        /// <summary>
        /// Each cue is visible only when a browse cue template is set, a tracker exists and the
        /// tracker reports tasks beyond the matching edge of the visible range.
        /// </summary>
        private void UpdateBrowseToTaskCuesStates()
        {
            BrowseToTaskCueRightVisibility = TaskBarBrowseToCueLeftTemplate != null && _tracker != null && _tracker.AreTasksAvailableAfter(GanttChart.VisualEndTime) ?
                Visibility.Visible : Visibility.Collapsed;
            BrowseToTaskCueLeftVisibility = TaskBarBrowseToCueRightTemplate != null && _tracker != null && _tracker.AreTasksAvailableBefore(GanttChart.VisualStartTime) ?
                Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        /// <summary>
        /// Passes a task's changed time to the tracker and refreshes the cues; with no tracker it
        /// does nothing.
        /// </summary>
        internal void UpdateItemForCue(object item, DateTime newValue, DateTime oldValue)
        {
            if (_tracker != null)
            {
                _tracker.UpdateTimes(newValue, oldValue);
                UpdateBrowseToTaskCuesStates();
            }
        }

        /// <summary>
        /// Prefers the row's own resource schedule from its TreeViewItem and falls back to the
        /// chart-wide WorkTimeSchedule.
        /// </summary>
        internal WorkTimeSchedule GetScheduleToPlotWith()
        {
            FlexyNodeData fdata = this.FlexyNodeData;
            if (fdata != null && fdata.TreeViewItem.ResourceSchedule != null)
                return fdata.TreeViewItem.ResourceSchedule;
            else
                return WorkTimeSchedule;
        }

        /// <summary>
        /// Null when the DataContext is not a FlexyNodeData.
        /// </summary>
        private FlexyNodeData FlexyNodeData { get { return this.DataContext as FlexyNodeData; } }
    }
}
