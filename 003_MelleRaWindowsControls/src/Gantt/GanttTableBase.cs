using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Specialized;
using System.Linq;

using MelleRa.Undo;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Base class for the grid control for Gantt chart, defining all general grid related (non-Data/source specific) propertiesm like, row height etc.
    /// </summary>
    public abstract class GanttTableBase : DataGrid, IGanttTableBase, IMoveRowsTarget
    {
        #region var

        private static readonly DependencyProperty IsMouseOverProperty = DependencyProperty.RegisterAttached("IsMouseOver", typeof(bool), typeof(GanttTableBase), new UIPropertyMetadata(false));

        /// <summary>
        /// Read-only dependency property that provides a combination of the row's mouse over state and the parent grid's mouse over state.
        /// We use it to enable the mouse over behavior from the chart features in the grid.
        /// </summary>
        public static readonly DependencyProperty CombinedIsMouseOverProperty = DependencyProperty.RegisterAttached("CombinedIsMouseOver", typeof(bool), typeof(GanttTableBase), new UIPropertyMetadata(false));

        #endregion

        #region Read only variable properties

        private System.Windows.Controls.Primitives.DataGridRowsPresenter _presenter;
        private DataGridRow _mouseOverRow;
        private DataGridRow _aVisibleLoadedRow;

        internal System.Windows.Controls.Primitives.DataGridRowsPresenter RowsPresenter { get { return _presenter; } }

        #endregion

        internal abstract bool ProcessExpanderCueClick(bool curState, DataGridRow row);

        #region Load and bindings helpers

        /// <summary>
        /// Sets up the rendering bindings to the row's background and selection rendering state.
        /// </summary>
        /// <param name="row">The row to be bound</param>
        /// <param name="uiStatePassThroughElem">The element that will the bind the properties</param>
        /// <param name="elemBGProperty">The background property on the element</param>
        /// <param name="elemSelFillProperty">The selection background property on the element</param>
        /// <param name="elemSelFillOpacProperty">The selection background opacity property on the element</param>
        protected void SetupBackgroundBindingsCommon(DataGridRow row, FrameworkElement uiStatePassThroughElem, DependencyProperty elemBGProperty, DependencyProperty elemSelFillProperty, DependencyProperty elemSelFillOpacProperty)
        {
            // This depends on the default DataGridRow template: a Border holding a
            // SelectiveScrollingGrid whose first two children are the background and selection
            // rectangles. With any other template, no bindings are made.
            Border rowBorder = row.GetChild<Border>(false);
            if (rowBorder != null)
            {
                System.Windows.Controls.Primitives.SelectiveScrollingGrid selScrollingGrid = rowBorder.Child as System.Windows.Controls.Primitives.SelectiveScrollingGrid;
                if (selScrollingGrid != null)
                {
                    Rectangle bgRect = selScrollingGrid.Children[0] as Rectangle;
                    Rectangle selRect = selScrollingGrid.Children[1] as Rectangle;
                    if (bgRect != null && selRect != null)
                    {
                        //background    
                        Binding b = new Binding("Background");
                        b.Source = rowBorder;
                        uiStatePassThroughElem.SetBinding(elemBGProperty, b);

                        //selection background    
                        b = new Binding("Fill");
                        b.Source = bgRect;
                        uiStatePassThroughElem.SetBinding(elemSelFillProperty, b);

                        // The selection opacity passed to the element is combined from both
                        // rectangles' opacities by OpacityConvert.
                        MultiBinding selectionBgOpBinding = new MultiBinding();
                        b = new Binding("Opacity");
                        b.Source = bgRect;
                        selectionBgOpBinding.Bindings.Add(b);

                        b = new Binding("Opacity");
                        b.Source = selRect;
                        selectionBgOpBinding.Bindings.Add(b);

                        selectionBgOpBinding.Converter = new MelleRa.Windows.Controls.Gantt.ValueConverters.OpacityConvert();

                        uiStatePassThroughElem.SetBinding(elemSelFillOpacProperty, selectionBgOpBinding);
                    }
                }
            }
        }

        #endregion

        #region Mouse Over State Handling

        private static bool GetIsMouseOver(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsMouseOverProperty);
        }

        private static void SetIsMouseOver(DependencyObject obj, bool value)
        {
            obj.SetValue(IsMouseOverProperty, value);
        }

        /// <summary>
        /// Gets a combination of the row's mouse over state and the parent grid's mouse over state.
        /// </summary>
        /// <param name="obj">The row</param>
        /// <returns>Returns true if either the row or grid is has mouse over state. Otherwise, returns false.</returns>
        public static bool GetCombinedIsMouseOver(DependencyObject obj)
        {
            return (bool)obj.GetValue(CombinedIsMouseOverProperty);
        }

        /// <summary>
        /// Set a combination of the row's mouse over state and the parent grid's mouse over state.        
        /// </summary>
        public static void SetCombinedIsMouseOver(DependencyObject obj, bool value)
        {
            obj.SetValue(CombinedIsMouseOverProperty, value);
        }

        /// <summary>
        /// Handles the LoadingRow event and binds the properties for the mouse over behaviour.
        /// </summary>
        protected override void OnLoadingRow(DataGridRowEventArgs e)
        {
            // CombinedIsMouseOver is true when either the row's real IsMouseOver or the simulated
            // flag is true; the converter ORs the values.
            MultiBinding combinedMouseOverBinding = new MultiBinding();
            Binding b = new Binding("IsMouseOver");
            b.Source = e.Row;

            Binding dcbinding = new Binding();
            dcbinding.Path = new PropertyPath(IsMouseOverProperty);
            dcbinding.Source = e.Row;

            combinedMouseOverBinding.Converter = new CombinedMouseOverValueProvider();

            combinedMouseOverBinding.Bindings.Add(b);
            combinedMouseOverBinding.Bindings.Add(dcbinding);

            // bind the row's BG brush to combined mouse over - if the row is highlighted on mouse over, the bg on the task will disable the mouse over 
            e.Row.SetBinding(GanttTableBase.CombinedIsMouseOverProperty, combinedMouseOverBinding);

            base.OnLoadingRow(e);
        }

        private DataGridRow MouseOverRow
        {
            set
            {
                // Only one row carries the simulated hover at a time. The previous row is reset
                // before the new one is flagged.
                if (_mouseOverRow != value)
                {
                    if (_mouseOverRow != null) SetIsMouseOver(_mouseOverRow, false);
                    _mouseOverRow = value;

                    if (_mouseOverRow != null) SetIsMouseOver(_mouseOverRow, true);
                }
            }
        }

        /// <summary>
        /// Lets the chart drive row hover. The row under the point gets the private IsMouseOver
        /// flag, which feeds CombinedIsMouseOver through the binding set in OnLoadingRow.
        /// </summary>
        void IGanttTableBase.SimulateMouseMoveAt(Point pt)
        {
            HitTestResult htr = VisualTreeHelper.HitTest(this, pt);
            if (htr != null && htr.VisualHit != null)
            {
                // The hit visual may be null after the as-cast; FindAncestor is called on it as
                // is.
                Visual visual = htr.VisualHit as Visual; // might be Run that doesn't derive from Visual

                MouseOverRow = visual.FindAncestor<DataGridRow>();
            }
        }

        void IGanttTableBase.SimulateMouseLeave()
        {
            MouseOverRow = null;
        }

        #endregion

        private GanttBase _gc = null;
        protected GanttBase GanttBase
        {
            get
            {
                if (_gc == null) _gc = this.FindAncestor<GanttBase>();

                return _gc;
            }
        }

        public Control AsControl
        {
            get { return this; }
        }

        #region Constructors

        public GanttTableBase()
        {
            CanUserResizeRows = false;
            CanUserDeleteRows = false;

            AutoGenerateColumns = false;

            HeadersVisibility = DataGridHeadersVisibility.All;

            Loaded += new RoutedEventHandler(GanttTable_Loaded);
            SizeChanged += new SizeChangedEventHandler(GanttTableBase_SizeChanged);
            _topRowProvider = new TopRowProvider(this);

            HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;

            SelectionUnit = DataGridSelectionUnit.FullRow;
            RequiresClearingDisplayIndices = true;
        }

        public int GetTopSelectedIndex()
        {
            // With zero or one selected item, SelectedIndex is returned, which is -1 when nothing
            // is selected.
            if (SelectedItems.Count <= 1) return this.SelectedIndex;

            List<object> sel = new List<object>();

            for (int i = 0; i < SelectedItems.Count; i++)
            {
                sel.Add(this.SelectedItems[i]);
            }

            // Finds the lowest item index among the selection. Each match is removed, and the scan
            // stops once every selected item has been found. If none are found, it returns -1.
            int val = int.MaxValue;

            object item;

            for (int i = 0; i < Items.Count; i++)
            {
                item = Items[i];

                for (int j = 0; j < sel.Count; j++)
                {
                    object si = sel[j];

                    // Uses reference equality, so value-type or re-created items will not match.
                    if (item == si)
                    {
                        if (val > i) val = i;
                        sel.RemoveAt(j);
                        break;
                    }
                }

                if (sel.Count == 0)
                {
                    break;
                }
            }

            if (val == int.MaxValue) return -1;
            else return val;
        }

        #region Template and Misc methods...

        public virtual void UpdateLocalizedStrings()
        {
        }

        internal bool _loaded = false;

        private void GanttTable_Loaded(object sender, RoutedEventArgs e)
        {
            OnLoaded();
        }

        /// <summary>
        /// Sets relevant core grid properties that drive the grid width when printing.
        /// </summary>
        void IGanttTableBase.SetRealWidthsAndHeightsOnGrid()
        {
            // An automatic (NaN) row header width is fixed to its current actual width so the
            // printed layout does not change size.
            if (double.IsNaN(RowHeaderWidth)) RowHeaderWidth = RowHeaderActualWidth;

            DataGridLength lwlth;
            foreach (DataGridColumn gc in Columns)
            {
                if (gc.Visibility != System.Windows.Visibility.Visible) continue;

                lwlth = GanttBase.GetDataGridColumnPrintWidth(gc);

                if (lwlth.IsAbsolute)
                {
                    // MinWidth is lowered when needed, because the column width cannot go below
                    // MinWidth and the print width would otherwise not apply.
                    if (gc.MinWidth > lwlth.Value) gc.MinWidth = lwlth.Value;
                }
                gc.Width = lwlth;
            }

            // Only an automatic header height is replaced, with 30.
            if (double.IsNaN(ColumnHeaderHeight)) ColumnHeaderHeight = 30;

            // force layout
            UpdateLayout();
        }

        /// <summary>
        /// See description for <see cref="IGanttTable.CalculateGridDesiredHeight"/>.
        /// </summary>
        /// <returns></returns>
        double IGanttTableBase.CalculateGridDesiredHeight()
        {
            // 30 blank space
            double dh = 30;

            // ignore grid scroll vis settings etc; print all
            if (double.IsNaN(RowHeight))
            {
                return (GanttBase.GanttChart.GetDesiredHeightBeforePrint() + dh);
            }
            else
                return (ColumnHeaderHeight + (NumberOfDataGridRows(this) * RowHeight) + dh);
        }

        int IGanttTableBase.ColCount
        {
            get { return Columns.Count; }
        }

        object IGanttTableBase.GetColWidth(int colIndex)
        {
            return Columns[colIndex].Width;
        }

        void IGanttTableBase.SetColWidth(int colIndex, object width)
        {
            Columns[colIndex].Width = (DataGridLength)width;
        }

        protected virtual int NumberOfDataGridRows(DataGrid grid)
        {
            // Throws when ItemsSource is null. For a non-list source, it counts by enumerating.
            IEnumerable items = grid.ItemsSource;

            if (items is System.Collections.IList)
                return ((System.Collections.IList)items).Count;
            else
            {
                int cnt = 0;
                foreach (var i in items) cnt++;
                return cnt;
            }
        }

        /// <summary>
        /// See description for <see cref="IGanttTable.CalculateGridDesiredWidth"/>.
        /// </summary>
        /// <returns></returns>
        double IGanttTableBase.CalculateGridDesiredWidth()
        {
            double dw = RowHeaderWidth;

            // ignore grid scroll vis settings etc; print all

            foreach (DataGridColumn gc in Columns)
            {
                if (gc.Visibility != System.Windows.Visibility.Visible) continue;
                dw += gc.ActualWidth;
            }

            dw += (BorderThickness.Left + BorderThickness.Right);

            return dw;
        }

        object IGanttTableBase.ALoadedRow
        {
            get
            {
                return TopRow;
            }
        }

        private DataGridRow GetAVisibleLoadedRow()
        {
            DataGridRow selRow = null;
            // Only rows the presenter has realized are searched. The first visible, bound,
            // unselected row is preferred, and the last selected one is the fallback.
            foreach (DataGridRow row in RowsPresenter.Children) // generated rows are in a differnt collection
            {
                if (row.Visibility == Visibility.Visible && row.DataContext != null)
                {
                    if (row.IsSelected)
                    {
                        selRow = row;
                        continue;
                    }
                    else return row;
                }
            }

            return selRow;
        }

        public DataGridRow GetBottomRow()
        {
            if (RowsPresenter != null && RowsPresenter.Children.Count > 0)
            {
                return RowsPresenter.Children[RowsPresenter.Children.Count - 1] as DataGridRow;
            }
            return null;
        }

        /// <summary>
        /// Gets or sets the scroll <see cref="ScrollBar"/> of the grid, created typically once the grid is loaded.
        /// </summary>
        public ScrollBar VerticalScrollBar { get; private set; }

        object IGanttTableBase.GetHorzScrollBarVisibilityState()
        {
            return HorizontalScrollBarVisibility;
        }

        void IGanttTableBase.SetHorzScrollBarVisibilityState(object state)
        {
            HorizontalScrollBarVisibility = (ScrollBarVisibility)state;
        }

        void IGanttTableBase.HideHorzScrollBar()
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }
        #endregion

        #endregion

        #region Change Tracking

        // essential to track any changes that need to be stored in action buckets - this model enables us to track changes made at a cell level, IN CELL changes instantly
        // if user uses cell editing like in Excel where typing instantly starts editing
        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            // Change tracking must be set up before the base call commits the binding. The
            // TargetUpdated handler attached here fires only when that commit writes the new
            // value, which is when the undo action is created.
            OnBeforePersistingCellChanges(e);

            if (e.EditingElement is IRefreshable)
            {
                ((IRefreshable)e.EditingElement).RefreshValue();
            }
            else if (e.EditingElement is ContentPresenter)
            {
                FrameworkElement t = VisualTreeHelper.GetChild(e.EditingElement, 0) as FrameworkElement;
                if (t is IRefreshable) ((IRefreshable)t).RefreshValue();
            }

            base.OnCellEditEnding(e);
        }

        protected abstract bool IsChangeTrackingEnabled();

        /// <summary>
        /// Cancelled edits and columns with neither an editing nor a bound property name produce no
        /// undo action. The editing property name takes precedence over the bound one.
        /// </summary>
        protected virtual void OnBeforePersistingCellChanges(DataGridCellEditEndingEventArgs e)
        {
            if (!this.IsChangeTrackingEnabled() || e.EditAction == DataGridEditAction.Cancel) return;

            string prop = GetEditingPropertyName(e.Column);
            if (string.IsNullOrEmpty(prop)) prop = GetBoundPropertyName(e.Column);

            if (string.IsNullOrEmpty(prop)) return;

            CellChangeInfo info = new CellChangeInfo(e.Column.Header.ToString(), e.Row.DataContext, prop);

            // The change info travels on the editing element's Tag so the TargetUpdated handler
            // can build the action from it.
            e.EditingElement.Tag = info;
            e.EditingElement.TargetUpdated += new EventHandler<DataTransferEventArgs>(EditingElement_TargetUpdated);

            // after this we return to save the binding etc.
        }

        protected abstract void AddActionToManager(IAction action);

        private void EditingElement_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            FrameworkElement editingElement = sender as FrameworkElement;

            // The handler unsubscribes itself on the first update, so each edit records at most
            // one action.
            editingElement.TargetUpdated -= new EventHandler<DataTransferEventArgs>(EditingElement_TargetUpdated);

            if (editingElement.Tag != null && editingElement.Tag is CellChangeInfo)
            {
                CellChangeInfo cellCI = editingElement.Tag as CellChangeInfo;

                IAction action = CreateAction(cellCI);

                AddActionToManager(action);
            }
        }

        internal virtual IAction CreateAction(CellChangeInfo changeInfo)
        {
            return new GenericCellChangeActionInGrid(changeInfo.Source, changeInfo.Property, changeInfo.GetOldValue(), changeInfo.GetCurrentValue(), true); // i.e. use target and property tracking
        }

        #endregion

        #region Load and bindings helpers

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            OnTempalteApplied();
        }

        /// <summary>
        /// Guarded by _loaded so it runs once even if Loaded fires again after the control is
        /// re-parented. It caches columns, finds the rows presenter and the first vertical scroll
        /// bar, and only then creates the drag/drop tracker, which needs the loaded state.
        /// </summary>
        protected virtual void OnLoaded()
        {
            if (_loaded) return;
            _loaded = true;

            CacheColumnsByBoundPropertyName();

            _presenter = this.GetChild<DataGridRowsPresenter>(false);

            List<ScrollBar> sbs = new List<ScrollBar>();
            Extensions.GetChildren<ScrollBar>(this, ref sbs, false, false);

            // ONLY ONE SHOULD EXIST
            ScrollBar sb = null;
            foreach (ScrollBar s in sbs)
            {
                if (s.Orientation == Orientation.Vertical)
                {
                    sb = s;
                    break;
                }
            }

            if (sb != null)
            {
                VerticalScrollBar = sb;

                VerticalScrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(VerticalScrollBar_ValueChanged);
            }

            UpdateRowDragDropTracker();
        }

        private bool _requiresClearingDisplayIndices = false; // prevents loops etc
        private bool RequiresClearingDisplayIndices
        {
            get { return _requiresClearingDisplayIndices; }
            set { _requiresClearingDisplayIndices = value; }
        }

        /// <summary>
        /// When chart virtualization is on, a row leaving the grid marks its item -2 so the next
        /// refresh pass sets it to -1 and it is no longer drawn on the chart. Disabling the full
        /// clear keeps that pass from wiping indices that are still valid.
        /// </summary>
        protected override void OnUnloadingRow(DataGridRowEventArgs e)
        {
            base.OnUnloadingRow(e);

            // when we unload the row, set chart row display index to -2
            if (this.GanttBase.UseChartVirtualization)
            {
                if (e.Row.DataContext is IHasDisplayIndexInfo)
                {
                    ((IHasDisplayIndexInfo)e.Row.DataContext).DisplayIndex = -2; // specific value
                }

                RequiresClearingDisplayIndices = false;
            }

            // The DataContext is cleared only after the base handler and the display-index update
            // have used it. IsRowStillUsable and GetAVisibleLoadedRow skip rows whose DataContext
            // is null.
            e.Row.DataContext = null; // no need to keep it around
            if (_aVisibleLoadedRow == e.Row) _aVisibleLoadedRow = null;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Real mouse movement over the grid clears the simulated hover so the row's own
            // IsMouseOver takes over.
            MouseOverRow = null;

            base.OnMouseMove(e);
        }

        #region Template Applied

        /// <summary>
        /// Raised when the template is getting applied to the visual. You can use the event to delay things until the template becomes available.
        /// </summary>
        public event EventHandler TemplateApplied;

        /// <summary>
        /// Raises the <see cref="TemplateApplied"/> event.
        /// </summary>
        protected virtual void OnTempalteApplied()
        {
            if (TemplateApplied != null) TemplateApplied(this, EventArgs.Empty);
        }

        #endregion

        #endregion // Load and bindings helpers

        #region Virtualization Implementation

        #region Chart/Grid Scroll Sync'g methods...

        bool IGanttTableBase.ValidateGridVerticalScrollBarMax
        {
            get { return true; }
        }

        bool IGanttTableBase.SyncChartByScrollPosition
        {
            get { return false; } // let grid work its own natural way
        }

        /// <summary>
        /// Updates the vertical scroll bar on the underlying grid - it force hides and shows the scroll bar as needed
        /// </summary>
        public void UpdateVerticalScrollBar()
        {
            // Switching to Hidden and then back to Auto makes the grid re-evaluate whether the
            // scroll bar should show.
            VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        #endregion

        #region Indent/Zoom/Expander cue width values

        private const double EXPANDER_WIDTH = 12.0d;

        /// <summary>
        /// Returns the total indent value as a double given the nesting depth
        /// </summary>
        public static double LevelToIndentWidth(int level, bool isparent)
        {
            // Each nesting level adds 12 px. Leaf rows add one more 12 px blank space in place of
            // the expander so their text lines up. For example, level 2 gives 24 for a parent and
            // 36 for a leaf.
            double d = 0;
            if (level > 0) d += (level * EXPANDER_WIDTH);
            if (!isparent) d += EXPANDER_WIDTH; // for adult tasks render a blank 'expander cue' to maintain clean alignment
            return d;
        }

        #endregion // Indent values

        #region Grid-based virtualization
        /// <summary>
        /// Gets/Sets the grid row height
        /// </summary>
        public double GridRowHeight
        {
            get { return this.RowHeight; }
            set { this.RowHeight = value; }
        }

        public int GetRowIndex(FrameworkElement randomRow)
        {
            DataGridRow row = randomRow as DataGridRow;

            // Throws if the element is not a DataGridRow.
            return row.GetIndex();
        }

        /// <summary>
        /// Refreshes the available display indices for all items/rows, as calculated from the topmost visible row, and the available visible row count. 
        /// The latter is calculated using the height of the row and the grid's viewport height.
        /// </summary>
        public void RefreshDisplayIndexOfChildren()
        {
            // Updates are throttled: each call within 500 ms restarts the one-shot timer, so a
            // burst of scroll or size events produces a single refresh. While printing, the
            // refresh runs synchronously because the layout is needed right away.
            if (RowsPresenter == null) return;

            if (this.GanttBase.IsPrinting)
            {
                RefreshDisplayIndexOfChildrenPrivate();
            }
            else
            {
                // throttle it 
                if (_refreshTimer != null) // a change
                {
                    _refreshTimer.Change(500, Timeout.Infinite);
                }
                else
                    _refreshTimer = new System.Threading.Timer((state) =>
                        {
                            // The timer callback runs on a thread-pool thread, so the work is
                            // marshalled back to the UI dispatcher before it touches any visuals.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                {
                                    // Clearing the field before the refresh runs lets a call made
                                    // during the refresh start a new timer instead of rescheduling
                                    // one that is being disposed.
                                    if (_refreshTimer != null) // if still needed
                                    {
                                        var timer = _refreshTimer;
                                        _refreshTimer = null;

                                        RefreshDisplayIndexOfChildrenPrivate();

                                        timer.Dispose(); // to release this thread
                                    }
                                }));
                        }, null, 500, Timeout.Infinite);
            }
        }

        Timer _refreshTimer = null;

        internal void ClearDisplayIndexOfChildren(bool all)
        {
            // While a throttled refresh is pending, clearing is skipped. Otherwise rows would be
            // left at -2, and hidden from the chart, until the timer fires.
            if (RowsPresenter == null || ItemsSource == null || _refreshTimer != null) return;

            // With all false, only the rows the presenter currently holds are marked -2. With all
            // true, every item in ItemsSource is marked.
            if (!all)
            {
                List<DataGridRow> rows = new List<DataGridRow>();
                Extensions.GetChildren<DataGridRow>(RowsPresenter, ref rows, false, true);

                foreach (DataGridRow dgr in rows)
                {
                    if (dgr.DataContext is IHasDisplayIndexInfo) ((IHasDisplayIndexInfo)dgr.DataContext).DisplayIndex = -2;
                }
            }
            else
            {
                foreach (object t in ItemsSource)
                {
                    if (t is IHasDisplayIndexInfo) ((IHasDisplayIndexInfo)t).DisplayIndex = -2;
                }
            }
        }

        TopRowProvider _topRowProvider;

        public DataGridRow TopRow
        {
            get
            {
                return _topRowProvider.TopRow;
            }
        }

        /// <summary>
        /// Caches the first row whose top is at or above the presenter top and whose bottom is
        /// below it, together with the rows ordered by index. The cache is dropped whenever a row
        /// loads or unloads, the vertical scroll bar moves or is resized, or the cached row stops
        /// being visible, bound or attached.
        /// </summary>
        class TopRowProvider
        {
            private GanttTableBase GanttTableBase { get; set; }

            private DataGridRow _topRow;
            private IEnumerable _orderedRows;

            public TopRowProvider(GanttTableBase grid)
            {
                GanttTableBase = grid;

                this.GanttTableBase.LoadingRow += new EventHandler<DataGridRowEventArgs>(DataGrid_ClearInfoHandler);
                this.GanttTableBase.UnloadingRow += new EventHandler<DataGridRowEventArgs>(DataGrid_ClearInfoHandler);

                this.GanttTableBase.Loaded += new RoutedEventHandler(GanttTableBase_Loaded);
            }

            private void GanttTableBase_Loaded(object sender, RoutedEventArgs e)
            {
                if (this.GanttTableBase.VerticalScrollBar != null)
                {
                    this.GanttTableBase.VerticalScrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(DataGrid_ClearInfoHandler);
                    this.GanttTableBase.VerticalScrollBar.SizeChanged += new SizeChangedEventHandler(DataGrid_ClearInfoHandler);
                }
            }

            private void DataGrid_ClearInfoHandler(object sender, EventArgs e)
            {
                ClearInfo();
            }

            internal void ClearInfo()
            {
                _topRow = null;
                _orderedRows = null;
            }

            public DataGridRow TopRow
            {
                get
                {
                    if (_topRow != null && !IsRowStillUsable(_topRow)) ClearInfo(); // row may have gotten unloaded, being edited, deleted etc.

                    if (_topRow == null) UpdateInfo();

                    return _topRow;
                }
            }

            /// <summary>
            /// Returns true if the row is still visible, bound and attached, so it can be used in grid calculations (visible width calculations etc). Returns false otherwise.
            /// </summary>
            /// <param name="row"></param>
            /// <returns></returns>
            private bool IsRowStillUsable(DataGridRow row)
            {
                if (row.Visibility == Visibility.Visible && row.DataContext != null && row.Parent != null) return true;

                return false;
            }

            public IEnumerable OrderedVisibleRows
            {
                get
                {
                    // If no top row was found, this rebuilds the cache on every access.
                    if (_topRow == null) UpdateInfo();

                    return _orderedRows;
                }
            }

            private void UpdateInfo()
            {
                List<DataGridRow> rows = new List<DataGridRow>();
                Extensions.GetChildren<DataGridRow>(this.GanttTableBase.RowsPresenter, ref rows, false, true);

                // Get a list of records that are visible on the grid.
                var dataRows = (from r in rows
                                orderby r.GetIndex()
                                select r);

                IList<DataGridRow> items = dataRows.ToList();

                int cnt = items.Count;
                if (cnt > 0)
                {
                    DataGridRow dr;
                    // Rows are taken from the front and removed until the top row is found.
                    // _orderedRows therefore holds the top row and every row below it. If no row
                    // straddles the presenter top, the list ends up empty and _topRow stays null.
                    for (; items.Count > 0; items.Remove(dr))
                    {
                        dr = items[0];
                        Point pt = dr.TransformToVisual(this.GanttTableBase.RowsPresenter).Transform(new Point(0, 0));
                        // row == row.Header
                        if (pt.Y <= 0 && pt.Y + dr.ActualHeight > 0)
                        {
                            _topRow = dr;
                            break;
                        }
                    }
                }

                _orderedRows = items;
            }
        }

        /// <summary>
        /// Returns the vertical offset (i.e. scroll value) of the grid.
        /// </summary>
        public double GetCurrentVerticalScrollOffset()
        {
            DataGridRow r = TopRow;
            if (r == null) return 0;

            Point pt = RowsPresenter.TransformToVisual(this).Transform(new Point(0, 0)); // view top
            Point ptr = r.TransformToVisual(this).Transform(new Point(0, 0)); // row top

            // This is negative when the top row is partly hidden above the view top.
            double ptDiff = ptr.Y - pt.Y; // how much is the top row's top hidden behind the column header etc?

            Debug.WriteLine("Vertical Offset: " + ptDiff);
            Debug.WriteLine("First row index: " + r.GetIndex());

            // Assumes every row has the fixed RowHeight. For example, top row index 10 with
            // RowHeight 20 and the row 5 px above the view top (ptDiff = -5) gives 200 + 5 = 205.
            return r.GetIndex() * this.RowHeight - ptDiff;
        }

        /// <summary>
        /// Sets each on-screen row's DisplayIndex to its position counted from the top visible row
        /// (0, 1, 2...). Items still at -2 afterwards are set to -1, so only rows currently in the
        /// grid's viewport are drawn on the chart. Runs inside a DelayUpdates scope and does
        /// nothing until the GanttBase is loaded.
        /// </summary>
        internal void RefreshDisplayIndexOfChildrenPrivate()
        {
            if (RowsPresenter == null) return; // can't proceed
            if (ItemsSource == null) return; // nothing to do

            using (DelayUpdates du = new DelayUpdates())
            {
                if (this.GanttBase.IsLoaded)
                {
                    // The flag is true after a completed pass and is reset to false whenever a row
                    // unloads. So a full clear of every item to -2 happens only when no row has
                    // unloaded since the previous pass; otherwise OnUnloadingRow has already
                    // marked the rows that left.
                    if (RequiresClearingDisplayIndices) ClearDisplayIndexOfChildren(true);

                    DataGridRow topRow = _topRowProvider.TopRow;
                    if (topRow == null) return;

                    Point pt = RowsPresenter.TransformToVisual(this).Transform(new Point(0, 0)); // view top
                    Point ptr = topRow.TransformToVisual(this).Transform(new Point(0, 0));

                    // This is the pixel distance between the top of the rows presenter and the top
                    // of the first visible row. The chart uses it so its rows line up with a grid
                    // row that is partly scrolled out.
                    this.GanttBase.VirtualizationHeightOffset = ptr.Y - pt.Y;

                    // The count starts at -1 and is incremented before use, so the first ordered
                    // row gets index 0. Rows skipped by the bounds check still advance the
                    // counter.
                    int curDispIndex = -1;
                    foreach (DataGridRow row in _topRowProvider.OrderedVisibleRows)
                    {
                        curDispIndex++;

                        IHasDisplayIndexInfo id = row.DataContext as IHasDisplayIndexInfo;
                        // added for multi-select of existing task, the task gets attached and available in 2 rows instantanously; the second becomes invisible quickly as its clipped out in place of the attached task
                        // we dont wanna cause problems by assigning this bogus display index as that screws up the display render badly
                        if (id == null || row.Clip != null)
                        {
                            break; // nothing valuable found; quit
                        }
                        Point po = row.TransformToVisual(this).Transform(new Point(0, 0));
                        // Rows whose top lies above the top row's top are skipped. They still
                        // consume an index, so a row's display index matches its position in the
                        // ordered list.
                        if (po.Y < ptr.Y) continue; // out of bounds

                        id.DisplayIndex = curDispIndex;
                    }

                    // Every item still marked -2 was neither reset nor given an index in this
                    // pass, so it is not on screen.
                    foreach (var item in ItemsSource)
                    {
                        if (item is IHasDisplayIndexInfo)
                        {
                            if (((IHasDisplayIndexInfo)item).DisplayIndex == -2)
                                ((IHasDisplayIndexInfo)item).DisplayIndex = -1; // clear out rows that are no longer on the underlying grid (or outside the current viewport) so that they won't render on the chart
                        }
                    }

                    // Re-arms the full clear for the next pass; OnUnloadingRow sets it back to
                    // false.
                    RequiresClearingDisplayIndices = true;
                }
            }
        }

        #endregion // Grid-based Virtualization

        /// <summary>
        /// We fix up the virtualization when the grid is resized.
        /// </summary>
        private void GanttTableBase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.GanttBase.UseChartVirtualization)
            {
                // Width-only changes do not affect which rows are visible, so virtualization is
                // recalculated only when the height changes.
                if (e.NewSize.Height != e.PreviousSize.Height) // there is chance that this is just a width shrink, but that requires no virtualization calculation adjustment
                {
                    using (new DelayUpdates())
                    {
                        ClearDisplayIndexOfChildren(false);
                        RefreshDisplayIndexOfChildren();
                    }
                }
            }
        }

        private void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.GanttBase.UseChartVirtualization)
            {
                using (new DelayUpdates())
                {
                    ClearDisplayIndexOfChildren(false);
                    RefreshDisplayIndexOfChildren();
                }
            }
        }
        #endregion // Virtualization implementation

        #region Reordering of rows

        /// <summary>
        /// Gets or sets whether rows can be dropped as children of another row.
        /// </summary>
        public virtual bool EnableDropAsChild { get; set; }

        /// <summary>
        /// Gets or sets whether rows on this grid can be reordered via drag and drop.
        /// </summary>
        public bool CanUserReorderRows
        {
            get { return (bool)GetValue(CanUserReorderRowsProperty); }
            set { SetValue(CanUserReorderRowsProperty, value); }
        }

        public static readonly DependencyProperty CanUserReorderRowsProperty = DependencyProperty.Register(
            "CanUserReorderRows",
            typeof(bool),
            typeof(GanttTableBase),
            new PropertyMetadata(true, new PropertyChangedCallback(CanUserReorderRowsChanged)));

        private static void CanUserReorderRowsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((GanttTableBase)sender).UpdateRowDragDropTracker();
        }

        public static string GetBoundPropertyName(DependencyObject obj)
        {
            return (string)obj.GetValue(BoundPropertyNameProperty);
        }

        public static void SetBoundPropertyName(DependencyObject obj, string name)
        {
            obj.SetValue(BoundPropertyNameProperty, name);
        }

        #region Editing/Rendering bound columns cache

        public static readonly DependencyProperty BoundPropertyNameProperty = DependencyProperty.RegisterAttached("BoundPropertyName", typeof(string), typeof(GanttTableBase), new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty EditingPropertyNameProperty = DependencyProperty.RegisterAttached("EditingPropertyName", typeof(string), typeof(GanttTableBase), new PropertyMetadata(string.Empty));

        public static string GetEditingPropertyName(DependencyObject obj)
        {
            return (string)obj.GetValue(EditingPropertyNameProperty);
        }

        public static void SetEditingPropertyName(DependencyObject obj, string name)
        {
            obj.SetValue(EditingPropertyNameProperty, name);
        }

        /// <summary>
        /// Caches columns being rendered with data of a certain name for quick lookup later. 
        /// </summary>
        /// <remarks> This was performance bottleneck in runtime performance trace result.</remarks>
        private Dictionary<string, DataGridColumn> _dtPropNameVsColumn = new Dictionary<string, DataGridColumn>();

        private void CacheColumnsByBoundPropertyName()
        {
            this.Columns.CollectionChanged += new NotifyCollectionChangedEventHandler(Columns_CollectionChanged);

            foreach (DataGridColumn dc in this.Columns)
            {
                CacheColumnByBoundPropertyName(dc);
            }
        }

        private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DataGridColumn c;

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    c = (DataGridColumn)item;
                    CacheColumnByBoundPropertyName(c);
                }
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    c = (DataGridColumn)item;
                    ClearColumnByBoundPropertyNameCache(c);
                }
            }
        }

        private void CacheColumnByBoundPropertyName(DataGridColumn col)
        {
            string boundProp = GetBoundPropertyName(col);
            if (!string.IsNullOrEmpty(boundProp))
            {
                // Keys are lower-cased so lookups ignore case. If two columns share a bound name,
                // the one cached last wins, and removing either column drops the entry.
                _dtPropNameVsColumn[boundProp.ToLower()] = col; // to avoid case sensitive issues
            }
        }

        private void ClearColumnByBoundPropertyNameCache(DataGridColumn col)
        {
            string boundProp = GetBoundPropertyName(col);
            if (!string.IsNullOrEmpty(boundProp))
            {
                _dtPropNameVsColumn.Remove(boundProp.ToLower());
            }
        }

        protected DataGridColumn GetColumnFromPropertyName(string propName)
        {
            // propName must not be null, because ToLower is called on it.
            if (_dtPropNameVsColumn.Keys.Contains(propName.ToLower())) return _dtPropNameVsColumn[propName.ToLower()]; // to avoid case sensitive issues

            return null;
        }

        #endregion

        #region DND stuff

        /// <summary>
        /// Private variable for automatic row drag/drop.
        /// </summary>
        RowDragDropTracker _dndTracker;

        /// <summary>
        /// Called by the grid after initial application of the template and/or when CanUserReorderRows is changed to create/destroy the drag/drop helper as appropriate.
        /// </summary>
        protected void UpdateRowDragDropTracker()
        {
            // Before load the tracker is not created. OnLoaded calls this again once the template
            // is in place.
            if (!_loaded) return;

            if (CanUserReorderRows)
            {
                // When reordering is enabled, the tracker is created only once; when it is turned
                // off, the tracker is disposed and released.
                if (_dndTracker == null)
                    _dndTracker = new RowDragDropTracker(this);
            }
            else
            {
                if (_dndTracker != null)
                {
                    _dndTracker.Dispose();
                    _dndTracker = null;
                }
            }
        }

        /// <summary>
        /// Occurs when rows are made children of another row via drath and drop.
        /// </summary>
        internal virtual void DoInsertRowsAsChild(int start, int count, int dest)
        {
        }

        /// <summary>
        /// Occurs when there are rows are made children of another row via drath and drop.
        /// </summary>
        void IMoveRowsTarget.DoInsertRowsAsChild(int start, int count, int dest)
        {
            DoInsertRowsAsChild(start, count, dest);
        }

        /// <summary>
        /// Occurs when the rows are reordered within the grid via drag and drop.
        /// </summary>
        void IMoveRowsTarget.DoMoveRows(int start, int count, int insertBelowIndex)
        {
            DoMoveRows(start, count, insertBelowIndex);
        }

        /// <summary>
        /// Occurs when the rows are reordered within the grid via drag and drop.
        /// </summary>
        internal virtual void DoMoveRows(int start, int count, int insertBelowIndex)
        {
        }

        /// <summary>
        /// Occurs before the rows are dragged, right when the grid rows are selected for drag and drop. It is useful for clean up.
        /// </summary>
        public virtual void OnBeforeDragStart(int start, int count)
        {
            if (SelectedRowsStartDrag != null)
            {
                SelectedRowsStartDrag(this, new SelectedRowsStartDragEventArgs { TopSelectedIndex = start, Count = count });
            }
        }

        /// <summary>
        /// Occurs after the rows are dragged, it is useful for clean up.
        /// </summary>
        public virtual void PostDrag(List<object> previousSelectedItems)
        {

        }

        /// <summary>
        /// Event that is fired when the rows are dragged; allows users to decide when to allow/disallow drop of rows. If the row is not reorderable, this method is not called.
        /// </summary>
        public bool CanDrop(int dropRowIndex, bool dropAsChildren, object dragOverItem)
        {
            // A handler sets Cancel to veto the drop; with no subscribers the drop is allowed.
            SelectedRowsDragEventArgs args = new SelectedRowsDragEventArgs(dropRowIndex, dropAsChildren, dragOverItem);

            if (SelectedRowsDrag != null) SelectedRowsDrag(this, args);

            return !args.Cancel;
        }

        /// <summary>
        /// Allows the users to decide if the rows can be dropped or not, and also to handle/process the drop before the rows are actually added to the underlying rows collection. If the row is not reorderable, the callback is not called.
        /// </summary>
        public bool OnDrop(int topSelIndex, int count, int dest, bool dropAsChildren, object destiantionItem)
        {
            // destination item may be null if users attempt to move a row to the very bottom
            SelectedRowsDropEventArgs args = new SelectedRowsDropEventArgs(topSelIndex, count, dest, dropAsChildren, destiantionItem);

            if (SelectedRowsDrop != null) SelectedRowsDrop(this, args);

            return !args.Cancel;
        }

        /// <summary>
        /// Event that is fired when the rows are dragged; allows users to decide when to allow/disallow drop of rows. If the row is not reorderable, this method is not called.
        /// </summary>
        public event EventHandler<SelectedRowsStartDragEventArgs> SelectedRowsStartDrag;

        /// <summary>
        /// Allows the users to decide if the rows can be dropped or not, and also to handle/process the drop before the rows are actually added to the underlying rows collection. If the row is not reorderable, the callback is not called.
        /// </summary>
        public event SelectedRowsDropEventHandler SelectedRowsDrop;

        /// <summary>
        /// Event that is fired when the rows are dragged; allows users to decide when to allow/disallow drop of rows. If the row is not reorderable, this method is not called.
        /// </summary>
        public event SelectedRowsDragEventHandler SelectedRowsDrag;

        internal void OnDropped(List<object> droppedItems)
        {
            if (this.SelectedRowsDropped != null)
            {
                this.SelectedRowsDropped(this, new SelectedRowsDroppedEventArgs(droppedItems));
            }
        }

        /// <summary>
        /// Event that is fired after the rows are dropped; it is useful for clean up.
        /// </summary>
        public event SelectedRowsDroppedEventHandler SelectedRowsDropped;

        #endregion // DND

        #endregion

        class CombinedMouseOverValueProvider : System.Windows.Data.IMultiValueConverter
        {
            #region IMultiValueConverter Members

            public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Each value is cast to bool, so a binding value that is not a bool, such as
                // UnsetValue, would throw.
                foreach (bool b in values)
                {
                    if (b) return true;
                }

                return false;
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }

            #endregion
        }

        #region Temp grid NIY implementqtion - IGanttTable

        double IGanttTableBase.RowHeaderWidth { get { return RowHeaderWidth; } set { RowHeaderWidth = value; } }

        double IGanttTableBase.ColumnHeaderHeight { get { return ColumnHeaderHeight; } set { ColumnHeaderHeight = value; } }

        IEnumerable IGanttTableBase.ItemsSource { get { return ItemsSource; } }
        #endregion
    }
}
