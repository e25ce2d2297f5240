/*
 * Turns one dependency data item into a FrameworkElement that tracks where a dependency line
 * between two tasks should be drawn in a FlexyGantt. The constructor copies the binding templates
 * configured on the FlexyGantt onto this element's dependency properties, with the dependency item
 * as DataContext. The start and end row objects are then looked up in the flattened tree, and the
 * found nodes' DisplayIndex values are bound as row indices. Index changes, Y adjustments and
 * certain scrolls raise VerticalPositionChanged. Dispose removes the event subscriptions taken on
 * the FlexyGantt, and a converter wraps a whole dependency list into views.
 */
using System;
using System.Collections;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.View;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.Windows.Automation.Peers;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// Each instance stands for one dependency item. It is collapsed until both of its row objects
    /// resolve to nodes in the FlexyGantt's flat tree.
    /// </summary>
    public class FGDependencyView : FrameworkElement, IDependencyView, IDisposable, ISortableDependency
    {


        /// <summary>
        /// Owner whose bindings, flat tree and table this view reads. Its events are subscribed in
        /// the constructor and must be released through Dispose.
        /// </summary>
        private FlexyGantt _fg;
        public FGDependencyView(object dataSource, FlexyGantt fg)
        {
            DataContext = dataSource;

            // Assigned before any binding is set, because binding StartRowItem or EndRowItem fires
            // their change callbacks, and those read _fg.FlatTreeItemsSource at once.
            _fg = fg;
            

            // Each binding is applied only when the FlexyGantt configures it. Otherwise the
            // property keeps its registered default, e.g. FinishToStart for DependencyType or null
            // for the row items.
            if (fg.DependencyLineTypeBinding != null)
                SetupBinding(fg.DependencyLineTypeBinding, DependencyTypeProperty);

            if (fg.DependencyLineStartItemBinding != null)
                SetupBinding(fg.DependencyLineStartItemBinding, StartItemProperty);

            if (fg.DependencyLineEndItemBinding != null)
                SetupBinding(fg.DependencyLineEndItemBinding, EndItemProperty);

            if (fg.DependencyLineIsStartFixedShapeBinding != null)
                SetupBinding(fg.DependencyLineIsStartFixedShapeBinding, IsStartFixedShapeProperty);

            if (fg.DependencyLineIsEndFixedShapeBinding != null)
                SetupBinding(fg.DependencyLineIsEndFixedShapeBinding, IsEndFixedShapeProperty);

            if (fg.DependencyLineStartRowItemBinding != null)
                SetupBinding(fg.DependencyLineStartRowItemBinding, StartRowItemProperty);

            if (fg.DependencyLineEndRowItemBinding != null)
                SetupBinding(fg.DependencyLineEndRowItemBinding, EndRowItemProperty);

            if (fg.DependencyLineStartItemYPosAdjustmentBinding != null)
                SetupBinding(fg.DependencyLineStartItemYPosAdjustmentBinding, StartItemYPosAdjustmentProperty);

            if (fg.DependencyLineEndItemYPosAdjustmentBinding != null)
                SetupBinding(fg.DependencyLineEndItemYPosAdjustmentBinding, EndItemYPosAdjustmentProperty);
            
            

            // The time bindings come last because they read DependencyType, StartItem and EndItem,
            // which are only available once the bindings above are set. Binding DependencyType may
            // already have run these through its callback while StartItem was still null.
            SetupStartTimeBinding();
            SetupEndTimeBinding();

            // The table may not exist yet, so the scroll bar is hooked when the FlexyGantt reports
            // the table was created.
            _fg.FlexyTableCreated += FG_FlexyTableCreated;

            // Rows added to or removed from the flat tree can make a row object resolvable or
            // unresolvable, so the node lookup is redone.
            _fg.FlatTreeItemsSource.CollectionChanged += new NotifyCollectionChangedEventHandler(FlatTreeItemsSource_CollectionChanged);
            
        }

        private void FG_FlexyTableCreated(object sender, EventArgs e)
        {
            // The subscription is queued on the dispatcher rather than done inline, so it runs
            // after the current event handling has finished. It is attached only when chart
            // virtualization is on.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (GanttChart.UseChartVirtualization)
                    _fg.FlexyTable.VerticalScrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(VerticalScrollBar_ValueChanged);
            }));
        }

        /// <summary>
        /// Called on every vertical scroll. It decides whether the line's position has to be
        /// recomputed beyond what the DisplayIndex bindings already report.
        /// </summary>
        void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // A partially shown line moves with every scroll, so it is always notified.
            if (IsShowingPartialLine)
            {
                OnVerticalPositionChanged();
                return;
            }

            //if at least one of the tasks is visible then return
            if (StartRowIndex != -1 || EndRowIndex != -1)
                return;

            // Sort orders of the first and last rows shown in the table, or -1 when that row or
            // the table is missing.
            int topRowIndex = TopRowSortOrder;
            int bottomRowIndex = BottomRowSortOrder;

            {
                // Both ends are off-screen here, so only a line crossing the whole viewport needs
                // a redraw. Example: top 10, bottom 30, start 5, end 40 gives 5 < 10 and 40 > 30,
                // so it is notified. With start 5 and end 8, both ends lie above the view, so
                // nothing is raised.
                if ((StartTaskSortOrder < topRowIndex && EndTaskSortOrder > bottomRowIndex) || (EndTaskSortOrder < topRowIndex && StartTaskSortOrder > bottomRowIndex))
                {
                    OnVerticalPositionChanged();
                }
            }
        }

        public void Dispose()
        {
            // New delegate instances can be used for removal because delegate equality compares
            // target and method.
            if (_fg.FlexyTable != null && _fg.FlexyTable.VerticalScrollBar != null)
                _fg.FlexyTable.VerticalScrollBar.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(VerticalScrollBar_ValueChanged);
            
            _fg.FlexyTableCreated -= FG_FlexyTableCreated;
            _fg.FlatTreeItemsSource.CollectionChanged -= new NotifyCollectionChangedEventHandler(FlatTreeItemsSource_CollectionChanged);

            // DependencyType is cleared before the times. If it differs from the default, its
            // callback rebinds StartTime and EndTime, and that rebinding is then removed by the
            // next two lines.
            this.ClearValue(DependencyTypeProperty);
            this.ClearValue(StartTimeProperty);
            this.ClearValue(EndTimeProperty);
            this.ClearValue(IsStartFixedShapeProperty);
            this.ClearValue(IsEndFixedShapeProperty);
            // Clearing the row objects fires their change callbacks, which drop the cached nodes,
            // set both indices to -1 and collapse the element.
            this.ClearValue(StartRowItemProperty);
            this.ClearValue(EndRowItemProperty);
        }

        /// <summary>
        /// Chooses which edge of the start task the line leaves from. For FinishToStart and
        /// FinishToFinish it is the task's end time, otherwise its start time. The binding's Source
        /// is StartItem rather than the dependency item.
        /// </summary>
        private void SetupStartTimeBinding()
        {
            Binding binding = null;
            if (DependencyType == DependencyType.FinishToStart || DependencyType == DependencyType.FinishToFinish)
                binding = _fg.TaskEndTimeBinding;
            else
                binding = _fg.TaskStartTimeBinding;

            // StartItem has no change callback, so only the constructor and DependencyType changes
            // rebind StartTime. Without a StartItem the value returns to DateTime.MinValue.
            if (StartItem != null)
                SetupBinding(binding, StartTimeProperty, StartItem);
            else
                this.ClearValue(StartTimeProperty);
        }

        /// <summary>
        /// Mirror of SetupStartTimeBinding for the end task. FinishToStart and StartToStart arrive
        /// at its start time, the others at its end time. So FinishToStart runs from the start
        /// task's end to the end task's start.
        /// </summary>
        private void SetupEndTimeBinding()
        {
            Binding binding = null;
            if (DependencyType == DependencyType.FinishToStart || DependencyType == DependencyType.StartToStart)
                binding = _fg.TaskStartTimeBinding;
            else
                binding = _fg.TaskEndTimeBinding;

            if (EndItem != null)
                SetupBinding(binding, EndTimeProperty, EndItem);
            else
                this.ClearValue(EndTimeProperty);
        }

        

        /// <summary>
        /// Compares each added or removed node's Data with the row objects by reference. On a Reset
        /// notification both lists are null, so nothing is re-resolved here.
        /// </summary>
        private void FlatTreeItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            #region Addition

            if (e.NewItems != null)
			{
				foreach (object item in e.NewItems)
				{
                    var flexyNodeData = item as FlexyNodeData;
                    // Both row callbacks re-resolve both ends, so a node matching both row objects
                    // triggers the update twice.
                    if (flexyNodeData.Data == StartRowItem)
                        OnStartRowItemChanged();

                    if (flexyNodeData.Data == EndRowItem)
                        OnEndRowItemChanged();
				}
			}

            #endregion

            #region Removal

            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    var flexyNodeData = item as FlexyNodeData;
                    if (flexyNodeData.Data == StartRowItem)
                        OnStartRowItemChanged();

                    if (flexyNodeData.Data == EndRowItem)
                        OnEndRowItemChanged();
                }
            }

            #endregion
        }
                


        /// <summary>
        /// Builds a fresh Binding from the FlexyGantt's template instead of reusing it. A binding
        /// that is already in use cannot be modified, and this one may need its own Source. Only
        /// Path, Converter, ConverterParameter and Mode are carried over.
        /// </summary>
        private void SetupBinding(Binding binding, DependencyProperty prop, object dataContext)
        {
            Binding newBinding = new Binding();
            newBinding.Path = binding.Path;
            newBinding.Converter = binding.Converter;
            newBinding.ConverterParameter = binding.ConverterParameter;
            newBinding.Mode = binding.Mode;

            // With no explicit source, the binding resolves against this element's DataContext,
            // i.e. the dependency item.
            if (dataContext != null)
                newBinding.Source = dataContext;

            if (newBinding.Converter != null && newBinding.ConverterParameter == null)
            {
                //In some cases newBinding.ConverterParameter cannot be equal to null if binding.ConverterParameter is null.
                //Otherwise we will not receive the sortorders from the converter. So set it to this.DataContext.
                newBinding.ConverterParameter = DataContext;
            }

            SetBinding(prop, newBinding);
        }

        private void SetupBinding(Binding binding, DependencyProperty prop)
        {
            SetupBinding(binding, prop, null);
        }
        

        /// <summary>
        /// The dependency item this view was built from.
        /// </summary>
        public object DataSource
        {
            get
            {
                return DataContext;
            }
        }


        #region Properties



        /// <summary>
        /// Row position of the start row, bound to its node's DisplayIndex. It is -1 while the
        /// start row object is not found in the flat tree. Changes raise VerticalPositionChanged.
        /// </summary>
        public static readonly DependencyProperty StartRowIndexProperty =
            DependencyProperty.Register("StartRowIndex", typeof(int), typeof(FGDependencyView), new PropertyMetadata(-1, DisplayIndexChanged));



        public int StartRowIndex
        {
            get { return (int)GetValue(StartRowIndexProperty); }
            set { SetValue(StartRowIndexProperty, value); }
        }

        /// <summary>
        /// End-row counterpart of StartRowIndex, with the same -1 rule.
        /// </summary>
        public static readonly DependencyProperty EndRowIndexProperty =
            DependencyProperty.Register("EndRowIndex", typeof(int), typeof(FGDependencyView), new PropertyMetadata(-1, DisplayIndexChanged));

        public int EndRowIndex
        {
            get { return (int)GetValue(EndRowIndexProperty); }
            set { SetValue(EndRowIndexProperty, value); }
        }

        /// <summary>
        /// Task object whose start or end time feeds StartTime, depending on DependencyType.
        /// </summary>
        public static readonly DependencyProperty StartItemProperty =
            DependencyProperty.Register("StartItem", typeof(object), typeof(FGDependencyView), new PropertyMetadata(null));

        public object StartItem
        {
            get { return GetValue(StartItemProperty); }
            set { SetValue(StartItemProperty, value); }
        }


        /// <summary>
        /// Time the line leaves from. It is DateTime.MinValue while no StartItem is set.
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.Register("StartTime", typeof(DateTime), typeof(FGDependencyView), new PropertyMetadata(DateTime.MinValue));
        

        public DateTime StartTime
        {
            get { return (DateTime)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }
        
        /// <summary>
        /// Task object whose start or end time feeds EndTime.
        /// </summary>
        public static readonly DependencyProperty EndItemProperty =
            DependencyProperty.Register("EndItem", typeof(object), typeof(FGDependencyView), new PropertyMetadata(null));
   
        public object EndItem
        {
            get { return GetValue(EndItemProperty); }
            set { SetValue(EndItemProperty, value); }
        }

        /// <summary>
        /// Time the line arrives at, with the same DateTime.MinValue default.
        /// </summary>
        public static readonly DependencyProperty EndTimeProperty =
            DependencyProperty.Register("EndTime", typeof(DateTime), typeof(FGDependencyView), new PropertyMetadata(DateTime.MinValue));

        public DateTime EndTime
        {
            get { return (DateTime)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }

        /// <summary>
        /// Defaults to FinishToStart. Each change rebinds both times so they read the task edges
        /// that match the new type.
        /// </summary>
        public static readonly DependencyProperty DependencyTypeProperty =
            DependencyProperty.Register("DependencyType", typeof(DependencyType), typeof(FGDependencyView), new PropertyMetadata(DependencyType.FinishToStart, DependencyTypeChanged));

        public DependencyType DependencyType
        {
            get { return (DependencyType)GetValue(DependencyTypeProperty); }
            set { SetValue(DependencyTypeProperty, value); }
        }

        /// <summary>
        /// Plain state flags. Setting them runs no logic inside this class.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(FGDependencyView), new UIPropertyMetadata(false));

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        public static readonly DependencyProperty IsRelatedItemHighlightedProperty =
            DependencyProperty.Register("IsRelatedItemHighlighted", typeof(bool), typeof(FGDependencyView), new UIPropertyMetadata(false));

        public bool IsRelatedItemHighlighted
        {
            get { return (bool)GetValue(IsRelatedItemHighlightedProperty); }
            set { SetValue(IsRelatedItemHighlightedProperty, value); }
        }

        /// <summary>
        /// The cast assumes the property is only ever set on an FGDependencyView.
        /// </summary>
        private static void DependencyTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FGDependencyView depView = d  as FGDependencyView;
            depView.SetupStartTimeBinding();
            depView.SetupEndTimeBinding();            
        }

       

        #region Misc Properties

        public static readonly DependencyProperty IsEndFixedShapeProperty =
            DependencyProperty.Register("IsEndFixedShape", typeof(bool), typeof(FGDependencyView), new PropertyMetadata(false));

        public bool IsEndFixedShape
        {
            get { return (bool)GetValue(IsEndFixedShapeProperty); }
            set { SetValue(IsEndFixedShapeProperty, value); }
        }


        public static readonly DependencyProperty IsStartFixedShapeProperty =
            DependencyProperty.Register("IsStartFixedShape", typeof(bool), typeof(FGDependencyView), new PropertyMetadata(false));

        public bool IsStartFixedShape
        {
            get { return (bool)GetValue(IsStartFixedShapeProperty); }
            set { SetValue(IsStartFixedShapeProperty, value); }
        }

        /// <summary>
        /// The row's own data object, not its tree node, so it is looked up through
        /// GetItemFromDataSource. Any change re-resolves both ends.
        /// </summary>
        public static readonly DependencyProperty StartRowItemProperty =
            DependencyProperty.Register("StartRowItem", typeof(object), typeof(FGDependencyView), new PropertyMetadata(StartRowItemChanged));

        public object StartRowItem
        {
            get { return GetValue(StartRowItemProperty); }
            set { SetValue(StartRowItemProperty, value); }
        }

        /// <summary>
        /// End-row counterpart of StartRowItem.
        /// </summary>
        public static readonly DependencyProperty EndRowItemProperty =
            DependencyProperty.Register("EndRowItem", typeof(object), typeof(FGDependencyView), new PropertyMetadata(EndRowItemChanged));

        public object EndRowItem
        {
            get { return GetValue(EndRowItemProperty); }
            set { SetValue(EndRowItemProperty, value); }
        }

        

        #region Properties for the start element

        /// <summary>
        /// Read through the FlexyGantt on each access, not cached.
        /// </summary>
        private GanttChart GanttChart
        {
            get { return _fg.GanttChart; }
        }

        /// <summary>
        /// Node found for StartRowItem. It stays null when the object is not in the flat tree,
        /// which keeps the element collapsed.
        /// </summary>
        private IFlexyNodeData _startFlexyNodeData;

        public IFlexyNodeData StartFlexyNodeData
        {
            get { return _startFlexyNodeData; }
            private set { _startFlexyNodeData = value; }
        }

        

        IFlexyNodeData _endFlexyNodeData;

        public IFlexyNodeData EndFlexyNodeData
        {
            get { return _endFlexyNodeData; }
            private set { _endFlexyNodeData = value; }
        }

        /// <summary>
        /// Node of the first row currently shown in the table, or null when the table or the row is
        /// missing.
        /// </summary>
        public IFlexyNodeData TopRowFlexyNodeData
        {
            get
            {
                if (_fg != null && _fg.FlexyTable != null && _fg.FlexyTable.TopRow != null)
                    return _fg.FlexyTable.TopRow.Item as IFlexyNodeData;
                return null;
            }
        }

        /// <summary>
        /// Node of the last row the table reports through GetBottomRow, or null.
        /// </summary>
        public IFlexyNodeData BottomRowFlexyNodeData
        {
            get
            {
                if (_fg != null && _fg.FlexyTable != null)
                {
                    DataGridRow lastRow = _fg.FlexyTable.GetBottomRow();
                    if (lastRow != null)
                        return lastRow.Item as IFlexyNodeData;
                }
                return null;
                
            }
        }

        /// <summary>
        /// Set from outside this class. While true, every scroll raises VerticalPositionChanged.
        /// </summary>
        bool _isShowingPartialLine = false;

        public bool IsShowingPartialLine
        {
            get { return _isShowingPartialLine; }
            set { _isShowingPartialLine = value; }
        }

      

        private static void StartRowItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FGDependencyView depView = d as FGDependencyView;
            depView.OnStartRowItemChanged();
        }



        private void OnStartRowItemChanged()
        {
            UpdateStartAndEndFlexyNodeData();
        }

        private void SetupStartIndexBinding()
        {
            if (StartRowItem != null)
            {
                if (StartFlexyNodeData == null)
                {
                    IFlexyNodeData data = _fg.FlatTreeItemsSource.GetItemFromDataSource(StartRowItem);
                    StartFlexyNodeData = data;
                }
                if (StartFlexyNodeData == null)
                {
                    StartRowIndex = -1;
                    return;
                }
                Binding oIndexBinding = new Binding("DisplayIndex");
                oIndexBinding.Source = StartFlexyNodeData;
                BindingOperations.ClearBinding(this, StartRowIndexProperty);
                this.SetBinding(StartRowIndexProperty, oIndexBinding);
            }
        }

        private static void EndRowItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FGDependencyView depView = d as FGDependencyView;
            depView.OnEndRowItemChanged();
        }

        private void OnEndRowItemChanged()
        {
            UpdateStartAndEndFlexyNodeData();
        }

        private void SetupEndIndexBinding()
        {
            if (EndRowItem != null)
            {
                if (EndFlexyNodeData == null)
                {
                    IFlexyNodeData data = _fg.FlatTreeItemsSource.GetItemFromDataSource(EndRowItem);
                    EndFlexyNodeData = data;
                }
                if (EndFlexyNodeData == null)
                {
                    EndRowIndex = -1;
                    return;
                }
                Binding oIndexBinding = new Binding("DisplayIndex");
                oIndexBinding.Source = EndFlexyNodeData;
                BindingOperations.ClearBinding(this, EndRowIndexProperty);
                this.SetBinding(EndRowIndexProperty, oIndexBinding);
            }
        }

        /// <summary>
        /// Shared by both row indices and both Y adjustments, so any of them changing asks
        /// listeners to reposition the line.
        /// </summary>
        private static void DisplayIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FGDependencyView depView = d as FGDependencyView;
            depView.OnVerticalPositionChanged();
        }

        /// <summary>
        /// Extra vertical offset for the start end of the line. With no explicit default it starts
        /// at 0.0, and changes raise VerticalPositionChanged.
        /// </summary>
        public static readonly DependencyProperty StartItemYPosAdjustmentProperty =
            DependencyProperty.Register("StartItemYPosAdjustment", typeof(double), typeof(FGDependencyView), new PropertyMetadata(DisplayIndexChanged));

        public double StartItemYPosAdjustment
        {
            get { return (double)GetValue(StartItemYPosAdjustmentProperty); }
            set { SetValue(StartItemYPosAdjustmentProperty, value); }
        }

        public static readonly DependencyProperty EndItemYPosAdjustmentProperty =
            DependencyProperty.Register("EndItemYPosAdjustment", typeof(double), typeof(FGDependencyView), new PropertyMetadata(DisplayIndexChanged));

        public double EndItemYPosAdjustment
        {
            get { return (double)GetValue(EndItemYPosAdjustmentProperty); }
            set { SetValue(EndItemYPosAdjustmentProperty, value); }
        }

        /// <summary>
        /// Re-resolves both ends on every call, whichever row object changed. Example: start found
        /// with DisplayIndex 4 and end not in the flat tree gives StartRowIndex 4, EndRowIndex -1
        /// and a collapsed element.
        /// </summary>
        private void UpdateStartAndEndFlexyNodeData() // For StartRowItem & EndRowItem
        {
            // Update StartFlexyNodeData if StartRowItem is not null
            if (StartRowItem != null)
            {
                StartFlexyNodeData = _fg.FlatTreeItemsSource.GetItemFromDataSource(StartRowItem);
                if (StartFlexyNodeData == null)
                {
                    StartRowIndex = -1;
                }
                else
                {
                    Binding startRowBinding = new Binding("DisplayIndex");
                    startRowBinding.Source = StartFlexyNodeData;
                    // The old DisplayIndex binding is removed first, so the index no longer
                    // follows the previously found node.
                    BindingOperations.ClearBinding(this, StartRowIndexProperty);
                    this.SetBinding(StartRowIndexProperty, startRowBinding);
                }
            }
            else
            {
                StartFlexyNodeData = null;
                StartRowIndex = -1;
            }

            // Update EndFlexyNodeData if EndRowItem is not null
            if (EndRowItem != null)
            {
                EndFlexyNodeData = _fg.FlatTreeItemsSource.GetItemFromDataSource(EndRowItem);
                if (EndFlexyNodeData == null)
                {
                    EndRowIndex = -1;
                }
                else
                {
                    Binding endRowBinding = new Binding("DisplayIndex");
                    endRowBinding.Source = EndFlexyNodeData;
                    BindingOperations.ClearBinding(this, EndRowIndexProperty);
                    this.SetBinding(EndRowIndexProperty, endRowBinding);
                }
            }
            else
            {
                EndFlexyNodeData = null;
                EndRowIndex = -1;
            }

            // Visibility is recomputed only after both ends have been resolved.
            UpdateVisibility();
        }

        /// <summary>
        /// Visible only when both row objects were found. One missing end hides the whole line.
        /// </summary>
        private void UpdateVisibility()
        {
            if (StartFlexyNodeData != null && EndFlexyNodeData != null)
                this.Visibility = System.Windows.Visibility.Visible;
            else
                this.Visibility = System.Windows.Visibility.Collapsed;
        }

        

        protected virtual void OnVerticalPositionChanged()
        {
            // Copied to a local so a handler removed between the null check and the call cannot
            // cause a null invocation.
            var eh = VerticalPositionChanged;
            if (eh != null)
                eh(this, EventArgs.Empty);
        }


        #endregion

        #endregion

        #endregion


        /// <summary>
        /// Uses the resource schedule of the start row's tree item when it has one, otherwise the
        /// given default. The cast expects the concrete FlexyNodeData type.
        /// </summary>
        public WorkTimeSchedule GetStartItemScheduleToPlotWith(WorkTimeSchedule defaultSchedule)
        {
            if (StartFlexyNodeData != null)
            {
                WorkTimeSchedule sch = (StartFlexyNodeData as FlexyNodeData).TreeViewItem.ResourceSchedule;
                if (sch != null)
                    return sch;
            }
            return defaultSchedule;
        }

        /// <summary>
        /// Same rule as GetStartItemScheduleToPlotWith, applied to the end row.
        /// </summary>
        public WorkTimeSchedule GetEndItemScheduleToPlotWith(WorkTimeSchedule defaultSchedule)
        {
            if (EndFlexyNodeData != null)
            {
                WorkTimeSchedule sch = (EndFlexyNodeData as FlexyNodeData).TreeViewItem.ResourceSchedule;
                if (sch != null)
                    return sch;
            }
            return defaultSchedule;
        }

        
        /// <summary>
        /// Sort order of the start row's node, or -1 while it is unresolved.
        /// VerticalScrollBar_ValueChanged compares it against the visible row range.
        /// </summary>
        public int StartTaskSortOrder
        {
            get
            {
                return (StartFlexyNodeData != null) ? StartFlexyNodeData.SortOrder : -1;
            }
        }

        /// <summary>
        /// End-row counterpart of StartTaskSortOrder, also -1 while unresolved.
        /// </summary>
        public int EndTaskSortOrder
        {
            get
            {
                return (EndFlexyNodeData != null) ? EndFlexyNodeData.SortOrder : -1;
            }
        }

        /// <summary>
        /// Sort orders of the visible range's boundary rows, -1 when a row or the table is missing.
        /// </summary>
        public int TopRowSortOrder
        {
            get
            {
                return (TopRowFlexyNodeData != null) ? TopRowFlexyNodeData.SortOrder : -1;
            }
        }

        public int BottomRowSortOrder
        {
            get
            {
                return (BottomRowFlexyNodeData != null) ? BottomRowFlexyNodeData.SortOrder : -1;
            }
        }


        /// <summary>
        /// Raised from OnVerticalPositionChanged. Listeners recompute where the line is drawn.
        /// </summary>
        public event EventHandler VerticalPositionChanged;
        
    }


    /// <summary>
    /// Used in a binding to turn a dependency collection into a list of dependency views for the
    /// given FlexyGantt.
    /// </summary>
    public class DepListToDepViewListConverter : IValueConverter
    {
        FlexyGantt _fg;

        public DepListToDepViewListConverter(FlexyGantt fg)
        {
            _fg = fg;
        }

        #region IValueConverter Members

        /// <summary>
        /// Returns null while the flat tree is not available or no collection is bound. Each
        /// conversion builds a new FGDependencyViewList over the collection.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (_fg.FlatTreeItemsSource == null || value == null)
                return null;
            return new FGDependencyViewList((value as IEnumerable), _fg);
        }

        /// <summary>
        /// Conversion is one-way only, so binding back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }



}
