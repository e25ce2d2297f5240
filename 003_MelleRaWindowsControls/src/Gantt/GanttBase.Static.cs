/*
 * Base class for a WPF items control that shows a table beside a time-scaled chart. It holds the
 * time scale settings: the header definitions, the pixel width of one base time unit, and the zoom
 * limits. Whenever the headers or the width change, it works out the base scale type and the
 * lowest one or two headers that are wide enough to show. It also turns mouse-wheel input into
 * zoom steps or table scrolling, keeps vertical scrolling and row hover in step between table and
 * chart, rounds edited times, and prepares the chart for printing and image export. Derived
 * classes supply the table, chart row lookup and display-index refresh. OnApplyTemplate must run
 * and the chart must load before the scroll, wheel and hover handlers are attached.
 */
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Resources;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MelleRa.Windows.Controls.Gantt {
    /// <summary>
    /// Abstract: derived classes provide the table through GetGanttTable, the chart row for a table
    /// index, the display-index refresh and two yes/no policies. This class builds zooming, header
    /// selection, scroll sync, rounding and print preparation on top of those.
    /// </summary>
    public abstract class GanttBase : ItemsControl {
        /// <summary>
        /// Static, so one reference is shared by every GanttBase in the process; it is read and
        /// written through OneInstance.
        /// </summary>
        internal static GanttBase _oneInstance;
        /// <summary>
        /// Backing field for EnglishCulture; it is created on first read and then reused.
        /// </summary>
        private static CultureInfo _englishCulture;

        /// <summary>
        /// Keeps the line the constructor creates for today, so UpdateLocalizedStrings can
        /// retranslate its tooltip even after other lines are added to SpecialLineInfos.
        /// </summary>
        private SpecialLineInfo _todayLine;
        /// <summary>
        /// RefreshDisplayIndex sets it and the LayoutUpdated handler clears it after a refresh
        /// attempt, so any number of requests before a layout pass lead to one refresh.
        /// </summary>
        private bool _refreshDisplayIndexOnLayoutUpdated;
        /// <summary>
        /// Makes RaiseTemplateApplied fire TemplateApplied at most once per instance, even if the
        /// template is applied again.
        /// </summary>
        private bool _templateAppliedRaised = false;
        /// <summary>
        /// One-shot suppressors: when one is true, the matching ValueChanged handler skips its sync
        /// once. Each handler clears its flag in a finally block after every event, so a stale true
        /// swallows only a single event.
        /// </summary>
        internal bool ignoreChartScroll = false;
        internal bool ignoreGridScroll = false;

        /// <summary>
        /// Returns the table half or null. Callers here check for null first, except
        /// RefreshDisplayIndexOfTableChildrenDirect, which expects a table to be present.
        /// </summary>
        protected internal abstract IGanttTableBase GetGanttTable();
        protected abstract void RefreshDisplayIndexOfChildren();
        protected abstract bool CanRaiseTemplateApplied();
        /// <summary>
        /// Consulted only when the table does not sync by scroll position; true selects row-by-row
        /// alignment in SyncChartToTableByRowPosition.
        /// </summary>
        protected abstract bool ShouldSyncChartToTableByRowPosition();
        /// <summary>
        /// Must return the chart visual for the given table row index;
        /// SyncChartToTableByRowPosition compares its top edge with the top edge of the table row.
        /// </summary>
        protected abstract Visual GetMatchingChartRow(int index);

        /// <summary>
        /// Seeds the defaults: one special line at today's date, two header rows, wheel and drag
        /// zoom, Ctrl+drag scrolling and no highlighting.
        /// </summary>
        public GanttBase() {
            SpecialLineInfos = new ObservableCollection<SpecialLineInfo>() {
                new SpecialLineInfo() {
                    // DateTime.Today is read once here, so the line keeps this date until
                    // LineDateTime is changed.
                    LineDateTime = DateTime.Today,
                    LineBrush = new SolidColorBrush(Color.FromArgb(255, 201, 202, 202)),
                    ToolTipText = LocalizedStrings.GetLocalizedString("TodayString")
                }
            };
            _todayLine = SpecialLineInfos[0];
            // Weeks sits above Days. The last entry is the bottom row, and OnHeadersChanged takes
            // the base scale type from it, which is Days here.
            TimeScaleHeaders = new TimeScaleHeaderDefinitions(new TimeScaleHeaderDefinition[] {
                new TimeScaleHeaderDefinition() { Type = TimeScaleType.Weeks },
                new TimeScaleHeaderDefinition() { Type = TimeScaleType.Days }
            });
            TimeScaleHeaders.CollectionChanged += headers_CollectionChanged;
            // Fills BottomTwoHeaders and BaseTimeScaleType for the default headers before any
            // template exists.
            OnHeadersChanged();
            ZoomOptions = ChartZoomOptions.MouseWheelZoomOnTimeScaleHeaders | ChartZoomOptions.MouseWheelZoomOnGanttChart | ChartZoomOptions.LeftMouseButtonDownDrag;
            ApplyBarWidthOptimization = true;
            HighlightBehavior = GanttHighlightBehavior.None;
            ScrollOptions = ChartScrollOptions.CtrlAndLeftMouseButtonDownDrag;
            // Display-index refreshes requested through RefreshDisplayIndex run from this handler.
            this.LayoutUpdated += GanttBase_LayoutUpdated;
        }

        public static GanttBase OneInstance {
            get { return _oneInstance; }
            set { _oneInstance = value; }
        }

        /// <summary>
        /// Re-reads the "TodayString" resource for the today line and asks the table and chart to
        /// refresh their own texts; each part is skipped when it is absent.
        /// </summary>
        public void UpdateLocalizedStrings() {
            if (_todayLine != null) {
                _todayLine.ToolTipText = LocalizedStrings.GetLocalizedString("TodayString");
            }
            if (GetGanttTable() != null) GetGanttTable().UpdateLocalizedStrings();
            if (this.GanttChart != null) {
                this.GanttChart.UpdateLocalizedStrings();
            }
        }

        public GanttHighlightBehavior HighlightBehavior { get; set; }

        public bool ApplyBarWidthOptimization { get; set; }

        /// <summary>
        /// Chooses the vertical sync path in VerticalScrollBarChangedCommon: false (the default)
        /// drives the unvirtualized chart scroll viewer, true drives the virtualized one.
        /// </summary>
        public bool UseChartVirtualization {
            get { return (bool)GetValue(UseChartVirtualizationProperty); }
            set { SetValue(UseChartVirtualizationProperty, value); }
        }

        /// <summary>
        /// Reset to 0 by RefreshDisplayIndexOfTableChildrenDirect.
        /// </summary>
        internal double VirtualizationHeightOffset { get; set; }

        /// <summary>
        /// Scales every size setting by the factor and rounds each result up. The maximum changes
        /// before the minimum, and both change before the width. For a factor of 2, the limits
        /// become 20..200 before the width goes from 25 to 50. For 0.5, they become 5..50 before
        /// the width goes to 13 (12.5 rounded up). This keeps the range checks in the change
        /// callbacks satisfied for factors like these.
        /// </summary>
        public void ZoomUIByFactor(double factor) {
            // A factor of zero or less is rejected; a factor of 1 changes nothing and returns
            // early.
            if (factor <= 0d) throw new NotSupportedException("ZoomUIFactor has to be called with a factor > 0");
            if (factor == 1d) return;
            RowHeight = Math.Ceiling(factor * RowHeight);
            // Floored at 10 because MTUWFHVChangedStatic throws for values below 10; for example
            // 10 × 0.5 = 5 becomes 10.
            MinTimeUnitWidthForHeaderVisibility = Math.Max(10d, Math.Ceiling(factor * MinTimeUnitWidthForHeaderVisibility));
            BaseTimeUnitWidthMaximum = Math.Ceiling(factor * BaseTimeUnitWidthMaximum);
            BaseTimeUnitWidthMinimum = Math.Ceiling(factor * BaseTimeUnitWidthMinimum);
            BaseTimeUnitWidth = Math.Ceiling(factor * BaseTimeUnitWidth);
        }

        private void CheckLicensing() {
        }

        /// <summary>
        /// Gates the hover forwarding from chart to table in Chart_MouseMove and Chart_MouseLeave.
        /// </summary>
        public bool SyncRowBackgrounds { get; set; }

        /// <summary>
        /// Attached getter for a column's print width; the registration makes 100 the default.
        /// </summary>
        public static DataGridLength GetDataGridColumnPrintWidth(DependencyObject obj) {
            return (DataGridLength)obj.GetValue(DataGridColumnPrintWidthProperty);
        }

        public static void SetDataGridColumnPrintWidth(DependencyObject obj, DataGridLength value) {
            obj.SetValue(DataGridColumnPrintWidthProperty, value);
        }

        public double RowHeight {
            get { return (double)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }

        public Style ScrollBarStyle {
            get { return (Style)GetValue(ScrollBarStyleProperty); }
            set { SetValue(ScrollBarStyleProperty, value); }
        }

        public Brush GanttChartHeaderBackground {
            get { return (Brush)GetValue(GanttChartHeaderBackgroundProperty); }
            set { SetValue(GanttChartHeaderBackgroundProperty, value); }
        }

        public ControlTemplate ChartItemsContainerTemplate {
            get { return (ControlTemplate)GetValue(ChartItemsContainerTemplateProperty); }
            set { SetValue(ChartItemsContainerTemplateProperty, value); }
        }

        public ControlTemplate TaskBarBrowseToCueLeftTemplate {
            get { return (ControlTemplate)GetValue(TaskBarBrowseToCueLeftTemplateProperty); }
            set { SetValue(TaskBarBrowseToCueLeftTemplateProperty, value); }
        }

        public ControlTemplate TaskBarBrowseToCueRightTemplate {
            get { return (ControlTemplate)GetValue(TaskBarBrowseToCueRightTemplateProperty); }
            set { SetValue(TaskBarBrowseToCueRightTemplateProperty, value); }
        }

        /// <summary>
        /// The setter is private, and in this class only OnHeadersChanged assigns it, from the
        /// bottom header.
        /// </summary>
        public TimeScaleType BaseTimeScaleType {
            get { return (TimeScaleType)GetValue(BaseTimeScaleTypeProperty); }
            private set { SetValue(BaseTimeScaleTypeProperty, value); }
        }

        /// <summary>
        /// WPF calls this only when the stored value actually changes, so recomputing the same base
        /// type raises no event.
        /// </summary>
        private static void BaseTimeScaleType_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            GanttBase gantt = d as GanttBase;
            gantt.OnBaseTimeScaleTypeChanged();
        }

        public event EventHandler<EventArgs> BaseTimeScaleTypeChanged;

        /// <summary>
        /// Copying the delegate to a local before the null check means a handler removed between
        /// the check and the call cannot cause a null invocation.
        /// </summary>
        protected void OnBaseTimeScaleTypeChanged() {
            EventHandler<EventArgs> handler = BaseTimeScaleTypeChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public TimeScaleHeaderDefinitions TimeScaleHeaders {
            get { return (TimeScaleHeaderDefinitions)GetValue(TimeScaleHeadersProperty); }
            set { SetValue(TimeScaleHeadersProperty, value); }
        }

        /// <summary>
        /// Its default is DataGrid's default column header height, read from DataGrid's property
        /// metadata.
        /// </summary>
        public double ComputedGridHeaderHeight {
            get { return (double)GetValue(ComputedGridHeaderHeightProperty); }
            internal set { SetValue(ComputedGridHeaderHeightProperty, value); }
        }

        public ObservableCollection<SpecialLineInfo> SpecialLineInfos {
            get { return (ObservableCollection<SpecialLineInfo>)GetValue(SpecialLineInfosProperty); }
            set { SetValue(SpecialLineInfosProperty, value); }
        }

        /// <summary>
        /// Read-only from outside. OnHeadersChanged fills it with up to two viewable headers,
        /// lowest first.
        /// </summary>
        public TimeScaleHeaderDefinitions BottomTwoHeaders {
            get { return (TimeScaleHeaderDefinitions)GetValue(BottomTwoHeadersProperty); }
        }

        public CustomRangesInfos CustomChartBackgroundRanges {
            get { return (CustomRangesInfos)GetValue(CustomChartBackgroundRangesProperty); }
            set { SetValue(CustomChartBackgroundRangesProperty, value); }
        }

        public Brush WorkingTimeBackground {
            get { return (Brush)GetValue(WorkingTimeBackgroundProperty); }
            set { SetValue(WorkingTimeBackgroundProperty, value); }
        }

        public Brush NonWorkingTimeBackground {
            get { return (Brush)GetValue(NonWorkingTimeBackgroundProperty); }
            set { SetValue(NonWorkingTimeBackgroundProperty, value); }
        }

        /// <summary>
        /// Through this setter, the SetValue call, and with it the range check, header refresh and
        /// Zoomed event in BaseTimeUnitWidthChangedStatic, runs inside a DelayUpdates scope. That
        /// scope is disposed as soon as SetValue returns.
        /// </summary>
        public double BaseTimeUnitWidth {
            get { return (double)GetValue(BaseTimeUnitWidthProperty); }
            set {
                using (new DelayUpdates()) {
                    SetValue(BaseTimeUnitWidthProperty, value);
                }
            }
        }

        public double BaseTimeUnitWidthMinimum {
            get { return (double)GetValue(BaseTimeUnitWidthMinimumProperty); }
            set {
                // The setter checks before calling SetValue. BaseTimeUnitWidthMinimumChangedStatic
                // repeats the check for values that arrive through SetValue, bindings or styles
                // and so bypass this setter.
                if (value <= 0d) throw new Exception("GanttBase.BaseTimeUnitWidthMinimum cannot be less than or equal to 0.");
                using (new DelayUpdates()) {
                    SetValue(BaseTimeUnitWidthMinimumProperty, value);
                }
            }
        }

        public double BaseTimeUnitWidthMaximum {
            get { return (double)GetValue(BaseTimeUnitWidthMaximumProperty); }
            set {
                using (new DelayUpdates()) {
                    SetValue(BaseTimeUnitWidthMaximumProperty, value);
                }
            }
        }

        /// <summary>
        /// The width must stay within the minimum and maximum; otherwise the callback throws. A
        /// valid change refreshes which headers are visible, then raises Zoomed with true when the
        /// new width is larger.
        /// </summary>
        private static void BaseTimeUnitWidthChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            GanttBase gantt = d as GanttBase;
            // ValidateAndSetBaseTimeUnitWidth clamps to these limits first, so zooming through it
            // does not reach these throws; direct assignments and bindings can.
            if ((double)e.NewValue < gantt.BaseTimeUnitWidthMinimum) throw new Exception("GanttBase.BaseTimeUnitWidth cannot be less than " + gantt.BaseTimeUnitWidthMinimum.ToString() + ".");
            if ((double)e.NewValue > gantt.BaseTimeUnitWidthMaximum) throw new Exception("GanttBase.BaseTimeUnitWidth cannot be greater than " + gantt.BaseTimeUnitWidthMaximum.ToString() + ".");
            gantt.OnHeadersChanged();
            // Example: 25 → 27.5 passes true and 25 → 22.5 passes false. An equal value never
            // reaches this callback.
            gantt.OnZoomed((double)e.OldValue < (double)e.NewValue);
        }

        private static void BaseTimeUnitWidthMaximumChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            GanttBase gantt = d as GanttBase;
            // Only the current minimum is compared; for example, setting the maximum to 5 while
            // the minimum is 10 throws.
            if ((double)e.NewValue < gantt.BaseTimeUnitWidthMinimum) throw new Exception("GanttBase.BaseTimeUnitWidthMaximum cannot be less than the BaseTimeUnitWidthMinimum value.");
        }

        private static void BaseTimeUnitWidthMinimumChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            // Only positivity is checked here, not ordering against the maximum or the current
            // width.
            if ((double)e.NewValue <= 0d) throw new Exception("GanttBase.BaseTimeUnitWidthMinimum cannot be less than or equal to 0.");
        }

        public WorkTimeSchedule WorkTimeSchedule {
            get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
            set { SetValue(WorkTimeScheduleProperty, value); }
        }

        public bool IsStartTimesReadOnly {
            get { return (bool)GetValue(IsStartTimesReadOnlyProperty); }
            set { SetValue(IsStartTimesReadOnlyProperty, value); }
        }

        public bool IsReadOnly {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public bool IsEffortReadOnly {
            get { return (bool)GetValue(IsEffortReadOnlyProperty); }
            set { SetValue(IsEffortReadOnlyProperty, value); }
        }

        public bool IsProgressPercentReadOnly {
            get { return (bool)GetValue(IsProgressPercentReadOnlyProperty); }
            set { SetValue(IsProgressPercentReadOnlyProperty, value); }
        }

        private static void WorkTimeScheduleChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            GanttBase gantt = d as GanttBase;
            gantt.OnWorkTimeScheduleChanged();
        }

        /// <summary>
        /// Virtual; an override that still wants the headers to receive the new schedule has to
        /// call the base method.
        /// </summary>
        protected virtual void OnWorkTimeScheduleChanged() {
            UpdateCalendarSettingInScaleHeaders();
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one, so adds
        /// and removes inside the current collection also trigger a recompute. Assigning null ends
        /// with BottomTwoHeaders cleared by OnHeadersChanged.
        /// </summary>
        private static void HeadersChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            GanttBase gantt = d as GanttBase;
            TimeScaleHeaderDefinitions headers = e.OldValue as TimeScaleHeaderDefinitions;
            if (headers != null) headers.CollectionChanged -= gantt.headers_CollectionChanged;
            headers = e.NewValue as TimeScaleHeaderDefinitions;
            if (headers != null) headers.CollectionChanged += gantt.headers_CollectionChanged;
            gantt.OnHeadersChanged();
        }

        private void headers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            OnHeadersChanged();
        }

        /// <summary>
        /// Pushes the control's schedule into every header as a local value. It runs on schedule
        /// changes and on every header change, so newly added headers pick it up as well.
        /// </summary>
        private void UpdateCalendarSettingInScaleHeaders() {
            if (TimeScaleHeaders != null) {
                foreach (TimeScaleHeaderDefinition header in TimeScaleHeaders) {
                    header.SetValue(TimeScaleHeaderDefinition.WorkTimeScheduleProperty, this.WorkTimeSchedule);
                }
            }
        }

        /// <summary>
        /// Flags read by Chart_PreviewMouseWheel; each wheel gesture zooms only when its own flag
        /// is set.
        /// </summary>
        public ChartZoomOptions ZoomOptions { get; set; }

        public ChartScrollOptions ScrollOptions { get; set; }

        public double MinTimeUnitWidthForHeaderVisibility {
            get { return (double)GetValue(MinTimeUnitWidthForHeaderVisibilityProperty); }
            set { SetValue(MinTimeUnitWidthForHeaderVisibilityProperty, value); }
        }

        /// <summary>
        /// Applies to every way of setting the value, including ZoomUIByFactor, which floors its
        /// result at 10 to stay above this limit.
        /// </summary>
        private static void MTUWFHVChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if ((double)e.NewValue < 10d) throw new Exception("MinTimeUnitWidthForHeaderVisibility cannot be less than 10.");
        }

        /// <summary>
        /// Attached to the chart's PreviewMouseWheel and to the headers' MouseWheel. It zooms for a
        /// plain wheel turn over TimeSpanHeaders, or for Ctrl+wheel over the chart, each only when
        /// its flag is set. Other modifier combinations never zoom.
        /// </summary>
        private void Chart_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            bool zoom = false;
            if (Keyboard.Modifiers == ModifierKeys.None) {
                if (Extensions.FindAncestor<TimeSpanHeaders>(e.OriginalSource as DependencyObject) == TimeSpanHeaders
                    && (ZoomOptions & ChartZoomOptions.MouseWheelZoomOnTimeScaleHeaders) == ChartZoomOptions.MouseWheelZoomOnTimeScaleHeaders)
                    zoom = true;
            }
            if (!zoom && Keyboard.Modifiers == ModifierKeys.Control) {
                if (sender == this.GanttChart
                    && (ZoomOptions & ChartZoomOptions.MouseWheelZoomOnGanttChart) == ChartZoomOptions.MouseWheelZoomOnGanttChart)
                    zoom = true;
            }
            if (zoom) {
                Debug.WriteLine(string.Format("MouseWheel Delta: {0}", e.Delta));
                e.Handled = true;
                // Integer division: one standard notch of 120 is one 10% step and 240 is two.
                // Deltas under 120 give 0 steps, which still sends the current width through
                // ValidateAndSetBaseTimeUnitWidth.
                int steps = e.Delta / 120;
                ZoomBySteps(steps);
            }
            // When not zooming and the grid is visible, the wheel scrolls the table one small step
            // in the wheel's direction and the event is marked handled, so later wheel handlers do
            // not act on it. Without a visible grid or a table, the event passes on untouched.
            if (!zoom) {
                if (this.GanttChart.IsGridVisible && GetGanttTable() != null) {
                    GanttTableBase table = GetGanttTable().AsControl as GanttTableBase;
                    if (DataGridExtensions.GetScrollProvider(table).VerticallyScrollable) {
                        if (e.Delta > 0)
                            DataGridExtensions.GetScrollProvider(table).Scroll(ScrollAmount.NoAmount, ScrollAmount.SmallDecrement);
                        else
                            DataGridExtensions.GetScrollProvider(table).Scroll(ScrollAmount.NoAmount, ScrollAmount.SmallIncrement);
                    }
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Steps compound by 10% each: 25 with +2 gives 27.5 then 30.25, and with −2 gives 22.5
        /// then 20.25. One step in followed by one step out does not return exactly: 25 → 27.5 →
        /// 24.75.
        /// </summary>
        public void ZoomBySteps(int steps) {
            bool zoomOut = steps < 0;
            steps = Math.Abs(steps);
            double width = BaseTimeUnitWidth;
            for (int i = 0; i < steps; i++) {
                if (zoomOut) width -= width * 0.1; else width += width * 0.1;
            }
            // The computed width still goes through the visibility floor, the min/max clamp and
            // the BeforeZooming veto.
            ValidateAndSetBaseTimeUnitWidth(width);
        }

        internal void ValidateAndSetBaseTimeUnitWidth(double newWidth) {
            // The top header sets the floor: one of its units must stay at least
            // MinTimeUnitWidthForHeaderVisibility pixels wide. First() throws on an empty header
            // collection, so at least one header is required.
            double units = GetCurrentTimeUnitsForBaseType(TimeScaleHeaders.First());
            double headerWidth = units * newWidth;
            // Example: with a top unit worth 7 base units and a width of 1.2, the header is 8.4
            // px, below 10. Unless a handler allows it, the width becomes 10 / 7 ≈ 1.43.
            if (headerWidth < MinTimeUnitWidthForHeaderVisibility) {
                bool limit = true;
                CanAllowUserSettingBTUWEventHandler handler = CanAllowBTUW;
                if (handler != null) {
                    // Allow starts false, so handlers must opt in. With several handlers, all
                    // share one args object and the last value written decides.
                    CanAllowBTUWEventArgs args = new CanAllowBTUWEventArgs(newWidth) { Allow = false };
                    handler(this, args);
                    limit = !args.Allow;
                }
                if (limit) newWidth = MinTimeUnitWidthForHeaderVisibility / units;
            }
            // The clamp runs after the visibility adjustment, so while minimum ≤ maximum the
            // result lies within the limits and the width callback cannot throw. In the example,
            // 1.43 becomes 10 under the default limits.
            if (newWidth < BaseTimeUnitWidthMinimum) newWidth = BaseTimeUnitWidthMinimum;
            if (newWidth > BaseTimeUnitWidthMaximum) newWidth = BaseTimeUnitWidthMaximum;
            // A BeforeZooming handler that cancels leaves the width unchanged.
            if (OnBeforeZooming(newWidth)) BaseTimeUnitWidth = newWidth;
        }

        /// <summary>
        /// Gives how many base-scale units one unit of the header spans, approximately. A Custom
        /// header uses its hint's type and unit count, and throws when the hint is missing.
        /// </summary>
        internal double GetCurrentTimeUnitsForBaseType(TimeScaleHeaderDefinition headerDef) {
            TimeScaleType type = headerDef.Type;
            int units = 1;
            if (type == TimeScaleType.Custom) {
                if (headerDef.CustomTimeScaleTypeHint == null) throw new Exception("CustomTimeScaleTypeHint is not set in TimeScaleHeaderDefinition of TimeScaleType.Custom.");
                type = headerDef.CustomTimeScaleTypeHint.EquivalentType;
                units = headerDef.CustomTimeScaleTypeHint.EquivalentUnits;
            }
            return TimeComputingUtils.ConvertToApproxUnitsOfBaseType(BaseTimeScaleType, type, units);
        }

        internal event CanAllowUserSettingBTUWEventHandler CanAllowBTUW;

        /// <summary>
        /// Returns true when no handler is attached. Otherwise it returns the inverse of Cancel
        /// after all handlers have run.
        /// </summary>
        protected virtual bool OnBeforeZooming(double newBTUW) {
            EventHandler<BeforeZoomEventArgs> handler = BeforeZooming;
            if (handler != null) {
                BeforeZoomEventArgs args = new BeforeZoomEventArgs(newBTUW);
                handler(this, args);
                return !args.Cancel;
            }
            return true;
        }

        public event EventHandler<BeforeZoomEventArgs> BeforeZooming;

        public event ZoomedEventHandler Zoomed;

        protected void OnZoomed(bool zoomedIn) {
            ZoomedEventHandler handler = Zoomed;
            if (handler != null) handler(this, new ZoomedEventArgs(zoomedIn));
        }

        /// <summary>
        /// Runs on construction, on header replacement, on edits to the header collection and on
        /// every width change. It walks from the bottom header upward, collecting viewable headers
        /// until it has two, so BottomTwoHeaders[0] is the lowest header that is wide enough to
        /// show.
        /// </summary>
        internal virtual void OnHeadersChanged() {
            UpdateCalendarSettingInScaleHeaders();
            TimeScaleHeaderDefinitions headers = TimeScaleHeaders;
            // A fresh collection is built each time but stored only when its content differs, so
            // listeners on BottomTwoHeaders are not notified when the result is unchanged.
            TimeScaleHeaderDefinitions bottomTwo = new BottomTwoHeaderDefinitions();
            if (headers != null && headers.Count > 0) {
                // The base type comes from the bottom header even when that header itself turns
                // out too narrow to be shown.
                TimeScaleType baseType = GetBaseScaleTypeLCD(headers[headers.Count - 1]);
                for (int i = headers.Count - 1; i >= 0; i--) {
                    if (IsHeaderViewable(headers[i], baseType)) {
                        bottomTwo.Add(headers[i]);
                        if (bottomTwo.Count == 2) {
                            break;
                        }
                    }
                }
                if (!TimeScaleHeaderDefinitions.IsContentEqual((TimeScaleHeaderDefinitions)GetValue(BottomTwoHeadersProperty), bottomTwo))
                    SetValue(BottomTwoHeadersProperty, bottomTwo);
                // Every header gets the same base type, so its own unit arithmetic agrees with the
                // control's.
                BaseTimeScaleType = baseType;
                foreach (TimeScaleHeaderDefinition header in headers) {
                    header.BaseTimeScaleType = baseType;
                }
            } else {
                // With a null or empty header collection there are no bottom headers, and
                // BaseTimeScaleType keeps its last value.
                SetValue(BottomTwoHeadersProperty, null);
            }
        }

        /// <summary>
        /// A Custom bottom header without a hint falls back to Days; with a hint it uses the hint's
        /// equivalent type.
        /// </summary>
        private TimeScaleType GetBaseScaleTypeLCD(TimeScaleHeaderDefinition lastHeader) {
            TimeScaleType type = lastHeader.Type;
            if (type == TimeScaleType.Custom) {
                type = TimeScaleType.Days;
                if (lastHeader.CustomTimeScaleTypeHint != null) type = lastHeader.CustomTimeScaleTypeHint.EquivalentType;
            }
            type = AdjustBaseScaleType(type);
            return type;
        }

        /// <summary>
        /// Values ordered after Days in the enum are treated as Days; Days and values ordered
        /// before it pass through unchanged.
        /// </summary>
        internal static TimeScaleType AdjustBaseScaleType(TimeScaleType type) {
            if (type > TimeScaleType.Days) return TimeScaleType.Days;
            return type;
        }

        /// <summary>
        /// One header unit's pixel width is its base-unit count times BaseTimeUnitWidth. Example: a
        /// header worth 7 base units is 175 px at width 25, so it is shown, and 8.4 px at 1.2, so
        /// it is not. A Custom header without a hint throws.
        /// </summary>
        public bool IsHeaderViewable(TimeScaleHeaderDefinition def, TimeScaleType baseScaleType) {
            TimeScaleType type = def.Type;
            int units = 1;
            if (type == TimeScaleType.Custom) {
                if (def.CustomTimeScaleTypeHint == null) throw new Exception("CustomTimeScaleTypeHint is not set in TimeScaleHeaderDefinition of TimeScaleType.Custom.");
                type = def.CustomTimeScaleTypeHint.EquivalentType;
                units = def.CustomTimeScaleTypeHint.EquivalentUnits;
            }
            double width = TimeComputingUtils.ConvertToApproxUnitsOfBaseType(baseScaleType, type, units) * BaseTimeUnitWidth;
            if (width < MinTimeUnitWidthForHeaderVisibility) return false;
            return true;
        }

        /// <summary>
        /// When the base type is ordered below Days and the lowest viewable header is Days,
        /// rendering uses Days; otherwise it uses the base type. GetBTUWToRenderAgainst scales the
        /// width to match.
        /// </summary>
        internal TimeScaleType GetBTSTToRenderAgainst() {
            if (BaseTimeScaleType < TimeScaleType.Days) {
                if (BottomTwoHeaders != null && BottomTwoHeaders.Count > 0 && BottomTwoHeaders[0].Type == TimeScaleType.Days) return TimeScaleType.Days;
                return BaseTimeScaleType;
            }
            return BaseTimeScaleType;
        }

        /// <summary>
        /// Converts the width to the width of one day: an Hours base is multiplied by 24 and any
        /// other type below Days by 1440. For example, 25 px per hour gives 600 px per day. The
        /// product is computed in decimal and converted back to double.
        /// </summary>
        internal double GetBTUWToRenderAgainst() {
            if (BaseTimeScaleType < TimeScaleType.Days) {
                if (BottomTwoHeaders != null && BottomTwoHeaders.Count > 0 && BottomTwoHeaders[0].Type == TimeScaleType.Days) {
                    if (BaseTimeScaleType == TimeScaleType.Hours)
                        return (double)((decimal)BaseTimeUnitWidth * 24);
                    return (double)((decimal)BaseTimeUnitWidth * 1440);
                }
                return BaseTimeUnitWidth;
            }
            return BaseTimeUnitWidth;
        }

        /// <summary>
        /// Assigned from the "GanttChart" template part in OnApplyTemplate; it is null before then
        /// or when the template lacks that part. Several handlers here use it without a null check
        /// and rely on the template having supplied it.
        /// </summary>
        public GanttChart GanttChart { get; protected set; }

        /// <summary>
        /// Taken from the chart on its first Loaded event; the wheel handler compares against it to
        /// recognise wheel events over the headers.
        /// </summary>
        private TimeSpanHeaders TimeSpanHeaders { get; set; }

        public GridSplitter GanttSplitter { get; protected set; }

        public Grid TopGridContainer { get; protected set; }

        /// <summary>
        /// Template parts "printCanvas1" and "printCanvas2"; each is null when the template does
        /// not contain it.
        /// </summary>
        internal Canvas PrintCanvas { get; set; }

        internal Canvas PrintCanvas2 { get; set; }

        public event EventHandler<DependencyLineEventArgs> DependencyLineAdded;

        /// <summary>
        /// Raises DependencyLineAdded with the caller's args passed on unchanged.
        /// </summary>
        protected internal void OnDependencyLineAdded(DependencyLineEventArgs args) {
            EventHandler<DependencyLineEventArgs> handler = DependencyLineAdded;
            if (handler != null) handler(this, args);
        }

        public event EventHandler<DependencyLineEventArgs> DependencyLineRemoved;

        /// <summary>
        /// Raises DependencyLineRemoved with the caller's args passed on unchanged.
        /// </summary>
        protected internal void OnDependencyLineRemoved(DependencyLineEventArgs args) {
            EventHandler<DependencyLineEventArgs> handler = DependencyLineRemoved;
            if (handler != null) handler(this, args);
        }

        public Brush DependencyLineBarStroke {
            get { return (Brush)GetValue(DependencyLineBarStrokeProperty); }
            set { SetValue(DependencyLineBarStrokeProperty, value); }
        }

        public Binding DependencyLookBinding {
            get { return (Binding)GetValue(DependencyLookBindingProperty); }
            set { SetValue(DependencyLookBindingProperty, value); }
        }

        internal bool IsPrinting { get; set; }

        /// <summary>
        /// Builds print visuals at unbounded size, captures them at 96 DPI and disposes them.
        /// VisibleChart passes 0 and the chart's current ActualWidth as extra capture arguments.
        /// Options not listed return null.
        /// </summary>
        public BitmapSource ExportAsImage(PrintOptions printOptions) {
            GanttPrintVisuals printVisuals = new GanttPrintVisuals(this, printOptions, new Size(double.MaxValue, double.MaxValue));
            BitmapSource image = null;
            switch (printOptions) {
                case PrintOptions.WYSIWYG:
                case PrintOptions.Full:
                case PrintOptions.Full2:
                case PrintOptions.Chart:
                case PrintOptions.Grid:
                    // At 96 DPI one WPF device-independent unit becomes one bitmap pixel.
                    image = GanttPrintVisuals.CaptureScreen(printVisuals.GetVisual(0, double.MaxValue, double.MaxValue), 96d, 96d);
                    break;
                case PrintOptions.VisibleChart:
                    image = GanttPrintVisuals.CaptureScreen(printVisuals.GetVisual(0, double.MaxValue, double.MaxValue), 96d, 96d, 0d, this.GanttChart.ActualWidth);
                    break;
            }
            printVisuals.Dispose();
            return image;
        }

        internal void AppendAsImageToCanvas(Canvas canvas, BitmapSource bs, double canvasLeft) {
            AppendAsImageToCanvas(canvas, bs, canvasLeft, 0d);
        }

        /// <summary>
        /// Places the image at an absolute position on the canvas; the shorter overload uses a top
        /// of 0.
        /// </summary>
        internal void AppendAsImageToCanvas(Canvas canvas, BitmapSource bs, double canvasLeft, double canvasTop) {
            Image image = new Image();
            image.Source = bs;
            Canvas.SetLeft(image, canvasLeft);
            Canvas.SetTop(image, canvasTop);
            canvas.Children.Add(image);
        }

        /// <summary>
        /// Virtual; an override that skips the base call stops BeforePrint from being raised.
        /// </summary>
        protected internal virtual void OnBeforePrint(PrintEventArgs args) {
            EventHandler<PrintEventArgs> handler = BeforePrint;
            if (handler != null) handler(this, args);
        }

        public event EventHandler<PrintEventArgs> BeforePrint;

        /// <summary>
        /// Numbers the items in ItemsSource order. The index advances for every item, including
        /// those without display-index info, so the value reflects position in the full source: for
        /// items [task A, plain B, task C], A gets 0 and C gets 2.
        /// </summary>
        internal void RefreshDisplayIndexOfTableChildrenDirect() {
            VirtualizationHeightOffset = 0d;
            int index = 0;
            foreach (object item in GetGanttTable().ItemsSource) {
                if (item is IHasDisplayIndexInfo) ((IHasDisplayIndexInfo)item).DisplayIndex = index;
                index++;
            }
        }

        /// <summary>
        /// Only sets a flag; the refresh itself waits for the next LayoutUpdated after the chart
        /// has loaded.
        /// </summary>
        internal void RefreshDisplayIndex() {
            _refreshDisplayIndexOnLayoutUpdated = true;
        }

        private void GanttBase_LayoutUpdated(object sender, EventArgs e) {
            if (_refreshDisplayIndexOnLayoutUpdated) {
                // Returning here keeps the flag set, so the refresh is retried on later layout
                // passes until the chart is loaded.
                if (this.GanttChart == null || !this.GanttChart.IsLoaded) return;
                try {
                    RefreshDisplayIndexOfChildren();
                } finally {
                    _refreshDisplayIndexOnLayoutUpdated = false;
                }
            }
        }

        /// <summary>
        /// Only when neither this control nor the chart has a background is the chart's top grid
        /// painted white, so the capture does not come out transparent.
        /// </summary>
        private void OnBeforePrintingChart() {
            if (this.Background == null && this.GanttChart.Background == null) {
                this.GanttChart.TopContainerGrid.Background = new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// Creates the state when none is passed and records whether the whole chart or only its
        /// visible part is printed. For full prints of a chart that is not resized to fit, it saves
        /// the horizontal offset in the returned state and scrolls to 0, so the capture starts at
        /// the left edge.
        /// </summary>
        internal virtual GanttPrintVisuals.OriginalState PrepareChartForPrinting(GanttPrintVisuals.OriginalState originalState, bool full) {
            if (originalState == null) originalState = new GanttPrintVisuals.OriginalState();
            if (full) {
                originalState.IsPrintingChart = true;
                originalState.IsPrintingVisibleChart = false;
            } else {
                originalState.IsPrintingChart = false;
                originalState.IsPrintingVisibleChart = true;
            }
            if (full && !this.GanttChart.ResizeToFit && this.GanttChart.ScrollViewerElement != null) {
                originalState.ChartScrollPos = this.GanttChart.ScrollViewerElement.HorizontalOffset;
                this.GanttChart.ScrollViewerElement.ScrollToHorizontalOffset(0d);
            }
            OnBeforePrintingChart();
            this.GanttChart.BeforePrint();
            return originalState;
        }

        /// <summary>
        /// The template parts are looked up before RaiseTemplateApplied, so TemplateApplied
        /// handlers can already see them.
        /// </summary>
        public override void OnApplyTemplate() {
            PrintCanvas = GetTemplateChild("printCanvas1") as Canvas;
            PrintCanvas2 = GetTemplateChild("printCanvas2") as Canvas;
            this.GanttChart = GetTemplateChild("GanttChart") as GanttChart;
            GanttSplitter = GetTemplateChild("GanttSplitter") as GridSplitter;
            TopGridContainer = GetTemplateChild("TopGridContainer") as Grid;
            base.OnApplyTemplate();
            RaiseTemplateApplied();
            if (this.GanttChart != null) {
                // The flag is copied once here; later changes to ApplyBarWidthOptimization reach
                // the chart only when the template is applied again.
                this.GanttChart.ApplyBarWidthOptimization = ApplyBarWidthOptimization;
                // The headers and scroll bars are reached through the chart only after it loads,
                // so they are hooked here. TimeSpanHeaders is captured only once, while the scroll
                // bar handlers are attached on each Loaded event.
                this.GanttChart.Loaded += (sender, args) => {
                    if (TimeSpanHeaders == null) {
                        TimeSpanHeaders = this.GanttChart.TimeSpanHeaders;
                        if (TimeSpanHeaders != null) TimeSpanHeaders.MouseWheel += Chart_PreviewMouseWheel;
                    }
                    ScrollBar scrollBar = this.GanttChart.GetNonVirtualizedVerticalScrollBar();
                    if (scrollBar != null) scrollBar.ValueChanged += chartVertSB_ValueChanged;
                    scrollBar = this.GanttChart.GetVirtualizedVerticalScrollBar();
                    if (scrollBar != null) scrollBar.ValueChanged += chartVertSB_ValueChanged;
                };
                // The chart uses the preview event for Ctrl+wheel; the headers use the MouseWheel
                // handler attached above.
                this.GanttChart.PreviewMouseWheel += Chart_PreviewMouseWheel;
            }
            CheckLicensing();
        }

        /// <summary>
        /// Acts only when the chart's grid is not visible and the table is a DataGrid, in which
        /// case the table follows the chart by percentage. The suppression flag is cleared whatever
        /// happens.
        /// </summary>
        private void chartVertSB_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            try {
                if (!ignoreChartScroll && !this.GanttChart.IsGridVisible && GetGanttTable() != null) {
                    if (GetGanttTable().AsControl is DataGrid) {
                        SyncGridWithChartScrollPosition();
                    }
                }
            } finally {
                ignoreChartScroll = false;
            }
        }

        /// <summary>
        /// Maps by fraction of the scroll range: a chart scrolled to 40% puts the grid at 40%,
        /// whatever their pixel heights.
        /// </summary>
        private void SyncGridWithChartScrollPosition() {
            if (GetGanttTable() != null && GetGanttTable().AsControl is DataGrid) {
                double percent = this.GanttChart.GetVerticalScrollPercent();
                DataGridExtensions.ScrollToPercent((DataGrid)GetGanttTable().AsControl, ScrollDirection.Up, percent);
            }
        }

        public event EventHandler TemplateApplied;

        /// <summary>
        /// Skipped when the event has already been raised or the derived class is not ready yet; a
        /// later OnApplyTemplate retries. The flag is set before handlers run, so a call made from
        /// inside a handler cannot raise the event a second time.
        /// </summary>
        protected void RaiseTemplateApplied() {
            if (_templateAppliedRaised || !CanRaiseTemplateApplied()) return;
            _templateAppliedRaised = true;
            OnTempalteApplied();
        }

        /// <summary>
        /// Hooks GanttChart_Loaded for hover forwarding first, then raises TemplateApplied.
        /// </summary>
        private void OnTempalteApplied() {
            if (this.GanttChart != null) {
                this.GanttChart.Loaded += GanttChart_Loaded;
            }
            EventHandler handler = TemplateApplied;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// The default is Auto, which lets GetActualRoundToOption choose a rounding from the base
        /// scale type.
        /// </summary>
        public RoundToOptions RoundTimeEditsTo {
            get { return (RoundToOptions)GetValue(RoundTimeEditsToProperty); }
            set { SetValue(RoundTimeEditsToProperty, value); }
        }

        internal static CultureInfo EnglishCulture {
            get {
                if (_englishCulture == null) _englishCulture = new CultureInfo("en-us");
                return _englishCulture;
            }
        }

        /// <summary>
        /// Anchors the span at today's UTC midnight, rounds, then subtracts the anchor again. With
        /// FifteenMinutes, 1:07 gives 1:15 and 23:50 gives exactly one day. Spans longer than a day
        /// work the same way.
        /// </summary>
        public TimeSpan RoundUp(TimeSpan ts) {
            DateTime today = DateTime.UtcNow.Date;
            DateTime time = today + ts;
            time = RoundTime(time, GetActualRoundToOption());
            return time - today;
        }

        public DateTime RoundUp(DateTime date) {
            return RoundTime(date, GetActualRoundToOption());
        }

        /// <summary>
        /// Same anchoring as RoundUp, but rounds down: with FifteenMinutes, 1:07 gives 1:00.
        /// </summary>
        public TimeSpan RoundDown(TimeSpan ts) {
            DateTime today = DateTime.UtcNow.Date;
            DateTime time = today + ts;
            time = RoundTimeDown(time, GetActualRoundToOption());
            return time - today;
        }

        public DateTime RoundDown(DateTime date) {
            return RoundTimeDown(date, GetActualRoundToOption());
        }

        /// <summary>
        /// An explicit setting wins. Under Auto, for example, an Hours base gives Minute and a Days
        /// base gives FifteenMinutes. A base type not listed keeps Auto, which the rounding methods
        /// leave unrounded.
        /// </summary>
        public RoundToOptions GetActualRoundToOption() {
            if (RoundTimeEditsTo != RoundToOptions.Auto) return RoundTimeEditsTo;
            RoundToOptions option = RoundTimeEditsTo;
            switch (BaseTimeScaleType) {
                case TimeScaleType.Days:
                    option = RoundToOptions.FifteenMinutes;
                    break;
                case TimeScaleType.Minutes:
                    option = RoundToOptions.None;
                    break;
                case TimeScaleType.Hours:
                    option = RoundToOptions.Minute;
                    break;
                case TimeScaleType.Months:
                    option = RoundToOptions.Day;
                    break;
                case TimeScaleType.Weeks:
                    option = RoundToOptions.Day;
                    break;
                case TimeScaleType.Years:
                    option = RoundToOptions.Day;
                    break;
            }
            return option;
        }

        /// <summary>
        /// Rounds up to the next boundary, except Day, which rounds at midday. The Hour,
        /// thirty-minute, fifteen-minute and Minute cases rebuild the value with DateTimeKind.Utc
        /// and drop seconds.
        /// </summary>
        protected virtual DateTime RoundTime(DateTime dateTime, RoundToOptions roundTo) {
            int hour = dateTime.Hour;
            DateTime rounded;
            switch (roundTo) {
                case RoundToOptions.None:
                case RoundToOptions.Auto:
                    return dateTime;
                case RoundToOptions.HalfDay:
                    // Exact midnight or noon stays unchanged; 09:30 gives 12:00 and 12:00:01 gives
                    // the next midnight.
                    if (dateTime.Date == dateTime || dateTime.Date + TimeSpan.FromHours(12d) == dateTime) return dateTime;
                    if (hour < 12) {
                        return dateTime.Date + TimeSpan.FromHours(12d);
                    }
                    return dateTime.Date + TimeSpan.FromDays(1d);
                case RoundToOptions.Day:
                    // Times with an hour above 12 go to the next midnight; all others, including
                    // 12:59, go back to the same day's midnight. For example, 13:00 becomes the
                    // next day's 00:00 and 08:00 becomes the same day's 00:00.
                    if (dateTime.Date < dateTime && dateTime.Hour > 12) return dateTime.Date + TimeSpan.FromDays(1d);
                    return dateTime.Date;
                case RoundToOptions.Hour:
                    rounded = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, hour, 0, 0, DateTimeKind.Utc);
                    // Truncates to the hour and adds an hour if anything, even seconds, was cut
                    // off: 10:00:30 gives 11:00, while 10:00 stays.
                    if (rounded < dateTime) return rounded + TimeSpan.FromHours(1d);
                    return rounded;
                case RoundToOptions.ThirtyMinutes: {
                        int minute = dateTime.Minute;
                        // Minute 0 keeps its hour and drops the seconds, so 10:00:45 gives 10:00.
                        if (minute == 0) {
                        } else if (minute <= 30) {
                            minute = 30;
                        } else {
                            // Minutes 31–59 roll into the next hour: 10:31 gives 11:00.
                            minute = 0;
                            hour++;
                        }
                        // Passing hour 23 moves to midnight of the next day. The day is added to
                        // dateTime first so that month and year ends carry over: Dec 31 23:40
                        // gives Jan 1 00:00.
                        if (hour > 23) {
                            hour = 0;
                            dateTime += TimeSpan.FromDays(1d);
                        }
                        return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, hour, minute, 0, DateTimeKind.Utc);
                    }
                case RoundToOptions.FifteenMinutes: {
                        int minute = dateTime.Minute;
                        // Minutes 1–15 become 15, 16–30 become 30, 31–45 become 45, and 46–59 roll
                        // to the next hour; 14:46 gives 15:00.
                        if (minute == 0) {
                        } else if (minute <= 15) {
                            minute = 15;
                        } else if (minute <= 30) {
                            minute = 30;
                        } else if (minute <= 45) {
                            minute = 45;
                        } else {
                            minute = 0;
                            hour++;
                        }
                        // Same midnight rollover as the thirty-minute case: 23:50 gives the next
                        // day's 00:00.
                        if (hour > 23) {
                            hour = 0;
                            dateTime += TimeSpan.FromDays(1d);
                        }
                        return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, hour, minute, 0, DateTimeKind.Utc);
                    }
                case RoundToOptions.Minute:
                    rounded = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, hour, dateTime.Minute, 0, DateTimeKind.Utc);
                    // Cuts the seconds and adds a minute if any were cut: 10:05:01 gives 10:06.
                    if (rounded < dateTime) return rounded + TimeSpan.FromMinutes(1d);
                    return rounded;
                default:
                    return dateTime;
            }
        }

        /// <summary>
        /// Truncates to the start of the boundary. The Hour, thirty-minute, fifteen-minute and
        /// Minute cases rebuild the value with DateTimeKind.Utc.
        /// </summary>
        protected virtual DateTime RoundTimeDown(DateTime dateTime, RoundToOptions roundTo) {
            int hour = dateTime.Hour;
            switch (roundTo) {
                case RoundToOptions.None:
                case RoundToOptions.Auto:
                    return dateTime;
                case RoundToOptions.HalfDay:
                    // Morning times go to midnight and afternoon times to noon: 15:20 gives 12:00.
                    // Exact midnight or noon stays unchanged.
                    if (dateTime.Date == dateTime || dateTime.Date + TimeSpan.FromHours(12d) == dateTime) return dateTime;
                    if (hour < 12) {
                        return dateTime.Date;
                    }
                    return dateTime.Date + TimeSpan.FromHours(12d);
                case RoundToOptions.Day:
                    return dateTime.Date;
                case RoundToOptions.Hour:
                    return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, hour, 0, 0, DateTimeKind.Utc);
                case RoundToOptions.ThirtyMinutes: {
                        // 10:29 gives 10:00 and 10:30 stays 10:30.
                        int minute = dateTime.Minute < 30 ? 0 : 30;
                        return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, hour, minute, 0, DateTimeKind.Utc);
                    }
                case RoundToOptions.FifteenMinutes: {
                        int minute = dateTime.Minute;
                        // Minutes 0–14 become 0, 15–29 become 15, 30–44 become 30, and 45–59
                        // become 45.
                        if (minute < 15) minute = 0;
                        else if (minute < 30) minute = 15;
                        else if (minute < 45) minute = 30;
                        else minute = 45;
                        return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, hour, minute, 0, DateTimeKind.Utc);
                    }
                case RoundToOptions.Minute:
                    return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, hour, dateTime.Minute, 0, DateTimeKind.Utc);
                default:
                    return dateTime;
            }
        }

        /// <summary>
        /// Finds the first ScrollContentPresenter inside the chart's scroll viewer and the first
        /// Grid inside that. Removing the handlers before adding them keeps one subscription each,
        /// even though Loaded fires every time the chart is loaded again.
        /// </summary>
        private void GanttChart_Loaded(object sender, RoutedEventArgs e) {
            if (this.GanttChart != null && this.GanttChart.ScrollViewerElement != null) {
                ScrollContentPresenter presenter = Extensions.GetChild<ScrollContentPresenter>(this.GanttChart.ScrollViewerElement, false);
                Grid grid = Extensions.GetChild<Grid>(presenter, false);
                grid.MouseMove -= Chart_MouseMove;
                grid.MouseLeave -= Chart_MouseLeave;
                grid.MouseMove += Chart_MouseMove;
                grid.MouseLeave += Chart_MouseLeave;
            }
        }

        /// <summary>
        /// Ends the table's simulated hover when the pointer leaves the chart, but only while row
        /// backgrounds are synced.
        /// </summary>
        private void Chart_MouseLeave(object sender, MouseEventArgs e) {
            if (SyncRowBackgrounds) {
                IGanttTableBase table = GetGanttTable();
                if (table != null) {
                    table.SimulateMouseLeave();
                }
            }
        }

        /// <summary>
        /// Translates the pointer into table coordinates, keeps Y and fixes X at 10. The simulated
        /// point then falls inside the table row level with the hovered chart row, so the table
        /// highlights that row.
        /// </summary>
        private void Chart_MouseMove(object sender, MouseEventArgs e) {
            if (SyncRowBackgrounds) {
                IGanttTableBase table = GetGanttTable();
                if (table != null) {
                    FrameworkElement element = table as FrameworkElement;
                    Point position = e.GetPosition(element);
                    position = new Point(10d, position.Y);
                    table.SimulateMouseMoveAt(position);
                }
            }
        }

        /// <summary>
        /// The target maximum is the unvirtualized chart content height minus the height of the
        /// table's vertical scroll bar. The method does nothing when the table opts out or that
        /// content control is missing.
        /// </summary>
        protected void ValidateGridVerticalScrollBarMax(ScrollBar gridVertScrollBar) {
            if (GetGanttTable() == null || !GetGanttTable().ValidateGridVerticalScrollBarMax) return;
            if (this.GanttChart.UnvirtualizedContentControl == null) return;
            double maximum = this.GanttChart.UnvirtualizedContentControl.ActualHeight - GetGanttTable().VerticalScrollBar.ActualHeight;
            // Example: content 1000 and bar 300 give a target of 700. A maximum of 690 is raised
            // to 700.
            if (gridVertScrollBar.Maximum < maximum) {
                gridVertScrollBar.Maximum = maximum;
            }
            // A maximum only slightly above the target stays: with a target of 700, 703 is left
            // alone and 710 is lowered to 700.
            if (gridVertScrollBar.Maximum > maximum + 5d) {
                Debug.WriteLine(string.Format("VSB Maximum changed to {0} from {1}", maximum, gridVertScrollBar.Maximum));
                gridVertScrollBar.Maximum = maximum;
            }
        }

        /// <summary>
        /// Forwards the sending scroll bar and its new value to the shared sync logic.
        /// </summary>
        internal void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            VerticalScrollBarChangedCommon(sender as ScrollBar, e.NewValue);
        }

        /// <summary>
        /// Syncs only when the grid is visible and no suppression is pending, choosing the
        /// virtualized or unvirtualized path. The suppression flag is cleared after every event.
        /// </summary>
        protected void VerticalScrollBarChangedCommon(ScrollBar sbar, double newValue) {
            try {
                if (!ignoreGridScroll && this.GanttChart.IsGridVisible) {
                    if (!UseChartVirtualization) SyncScrollBarsForNonVirtualizedMode(sbar, newValue);
                    else SyncScrollBarsForVirtualizedMode(newValue);
                }
            } finally {
                ignoreGridScroll = false;
            }
        }

        /// <summary>
        /// With a table, the value is passed on unchanged; without one, it is divided by RowHeight,
        /// so 200 / 20 = 10.
        /// </summary>
        private void SyncScrollBarsForVirtualizedMode(double newValue) {
            if (this.GanttChart != null && this.GanttChart.VirtualizingPanel != null) {
                if (GetGanttTable() != null) {
                    this.GanttChart.VerticalScrollViewerElementVirtualized.ScrollToVerticalOffset(newValue);
                } else {
                    double offset = newValue / RowHeight;
                    this.GanttChart.VerticalScrollViewerElementVirtualized.ScrollToVerticalOffset(offset);
                }
            }
        }

        /// <summary>
        /// Copies the offset directly when there is no table or the table syncs by scroll position.
        /// Otherwise it aligns rows when the derived class allows that, and does nothing if it does
        /// not.
        /// </summary>
        private void SyncScrollBarsForNonVirtualizedMode(ScrollBar scrollbar, double newValue) {
            if (this.GanttChart != null && this.GanttChart.VerticalScrollViewerElementUnVirtualized != null) {
                if (GetGanttTable() == null || GetGanttTable().SyncChartByScrollPosition)
                    this.GanttChart.VerticalScrollViewerElementUnVirtualized.ScrollToVerticalOffset(newValue);
                else if (GetGanttTable() != null && ShouldSyncChartToTableByRowPosition())
                    SyncChartToTableByRowPosition();
            }
        }

        internal void VerticalScrollBar_SizeChanged(object sender, SizeChangedEventArgs e) {
        }

        protected void SyncChartToTableByRowPosition() {
            // A control of zero height has not been laid out yet, so row positions would be
            // meaningless.
            if (this.ActualHeight == 0d) return;
            FrameworkElement row = GetGanttTable().ALoadedRow as FrameworkElement;
            if (row == null) {
                Debug.WriteLine("No Loaded Row found");
            } else {
                int rowIndex = GetGanttTable().GetRowIndex(row);
                // Both tops are measured in this control's coordinates, so their difference is the
                // chart's vertical misalignment.
                double rowTop = row.TransformToVisual(this).Transform(new Point(0d, 0d)).Y;
                Visual chartRow = GetMatchingChartRow(rowIndex);
                double chartRowTop = chartRow.TransformToVisual(this).Transform(new Point(0d, 0d)).Y;
                double diff = chartRowTop - rowTop;
                // Example: table row top 120 and chart row top 135 give a diff of 15, so the
                // chart's offset grows by 15 and its row moves up to 120.
                if (diff != 0d) {
                    Debug.WriteLine(string.Format("VScrollBar Offset Diff: {0}", diff));
                    ScrollViewer scrollViewer = this.GanttChart.VerticalScrollViewerElementUnVirtualized;
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + diff);
                }
            }
        }

        /// <summary>
        /// The property defaults registered below are what a new control starts with before the
        /// constructor or XAML sets anything.
        /// </summary>
        public static readonly DependencyProperty UseChartVirtualizationProperty = DependencyProperty.Register("UseChartVirtualization", typeof(bool), typeof(GanttBase), new PropertyMetadata(false));
        public static readonly DependencyProperty DataGridColumnPrintWidthProperty = DependencyProperty.RegisterAttached("DataGridColumnPrintWidth", typeof(DataGridLength), typeof(GanttBase), new PropertyMetadata(new DataGridLength(100d)));
        public static readonly DependencyProperty RowHeightProperty = DependencyProperty.Register("RowHeight", typeof(double), typeof(GanttBase), new PropertyMetadata(20d));
        public static readonly DependencyProperty ScrollBarStyleProperty = DependencyProperty.Register("ScrollBarStyle", typeof(Style), typeof(GanttBase), new PropertyMetadata(null));
        public static readonly DependencyProperty GanttChartHeaderBackgroundProperty = DependencyProperty.Register("GanttChartHeaderBackground", typeof(Brush), typeof(GanttBase), new PropertyMetadata(null));
        public static readonly DependencyProperty ChartItemsContainerTemplateProperty = DependencyProperty.Register("ChartItemsContainerTemplate", typeof(ControlTemplate), typeof(GanttBase), new PropertyMetadata(null));
        public static readonly DependencyProperty TaskBarBrowseToCueLeftTemplateProperty = DependencyProperty.Register("TaskBarBrowseToCueLeftTemplate", typeof(ControlTemplate), typeof(GanttBase), new PropertyMetadata(null));
        public static readonly DependencyProperty TaskBarBrowseToCueRightTemplateProperty = DependencyProperty.Register("TaskBarBrowseToCueRightTemplate", typeof(ControlTemplate), typeof(GanttBase), new PropertyMetadata(null));
        /// <summary>
        /// Default Hours; OnHeadersChanged replaces it with the value derived from the bottom
        /// header during construction.
        /// </summary>
        public static readonly DependencyProperty BaseTimeScaleTypeProperty = DependencyProperty.Register("BaseTimeScaleType", typeof(TimeScaleType), typeof(GanttBase), new PropertyMetadata(TimeScaleType.Hours, BaseTimeScaleType_Changed));
        public static readonly DependencyProperty TimeScaleHeadersProperty = DependencyProperty.Register("TimeScaleHeaders", typeof(TimeScaleHeaderDefinitions), typeof(GanttBase), new PropertyMetadata(null, HeadersChangedCallback));
        /// <summary>
        /// Read once from DataGrid's metadata when the type is initialised.
        /// </summary>
        public static readonly DependencyProperty ComputedGridHeaderHeightProperty = DependencyProperty.Register("ComputedGridHeaderHeight", typeof(double), typeof(GanttBase), new PropertyMetadata((double)DataGrid.ColumnHeaderHeightProperty.GetMetadata(typeof(DataGrid)).DefaultValue));
        public static readonly DependencyProperty SpecialLineInfosProperty = DependencyProperty.Register("SpecialLineInfos", typeof(ObservableCollection<SpecialLineInfo>), typeof(GanttBase), new PropertyMetadata(null));
        public static readonly DependencyProperty BottomTwoHeadersProperty = DependencyProperty.Register("BottomTwoHeaders", typeof(TimeScaleHeaderDefinitions), typeof(GanttBase), new PropertyMetadata(null));
        public static readonly DependencyProperty CustomChartBackgroundRangesProperty = DependencyProperty.Register("CustomChartBackgroundRanges", typeof(CustomRangesInfos), typeof(GanttBase), new PropertyMetadata(null));
        public static readonly DependencyProperty WorkingTimeBackgroundProperty = DependencyProperty.Register("WorkingTimeBackground", typeof(Brush), typeof(GanttBase), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));
        public static readonly DependencyProperty NonWorkingTimeBackgroundProperty = DependencyProperty.Register("NonWorkingTimeBackground", typeof(Brush), typeof(GanttBase), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(170, 234, 239, 244))));
        /// <summary>
        /// The defaults of minimum 10, maximum 100 and width 25 are consistent with the range
        /// checks in their callbacks.
        /// </summary>
        public static readonly DependencyProperty BaseTimeUnitWidthMinimumProperty = DependencyProperty.Register("BaseTimeUnitWidthMinimum", typeof(double), typeof(GanttBase), new PropertyMetadata(10d, BaseTimeUnitWidthMinimumChangedStatic));
        public static readonly DependencyProperty BaseTimeUnitWidthMaximumProperty = DependencyProperty.Register("BaseTimeUnitWidthMaximum", typeof(double), typeof(GanttBase), new PropertyMetadata(100d, BaseTimeUnitWidthMaximumChangedStatic));
        public static readonly DependencyProperty BaseTimeUnitWidthProperty = DependencyProperty.Register("BaseTimeUnitWidth", typeof(double), typeof(GanttBase), new PropertyMetadata(25d, BaseTimeUnitWidthChangedStatic));
        /// <summary>
        /// The default schedule is Schedule8X5; its callback pushes any new schedule into every
        /// header.
        /// </summary>
        public static readonly DependencyProperty WorkTimeScheduleProperty = DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(GanttBase), new PropertyMetadata(MelleRa.Windows.Controls.Gantt.WorkTimeSchedule.Schedule8X5, WorkTimeScheduleChangedCallback));
        public static readonly DependencyProperty IsStartTimesReadOnlyProperty = DependencyProperty.Register("IsStartTimesReadOnly", typeof(bool), typeof(GanttBase), new PropertyMetadata(false));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(GanttBase), new PropertyMetadata(false));
        public static readonly DependencyProperty IsEffortReadOnlyProperty = DependencyProperty.Register("IsEffortReadOnly", typeof(bool), typeof(GanttBase), new PropertyMetadata(false));
        public static readonly DependencyProperty IsProgressPercentReadOnlyProperty = DependencyProperty.Register("IsProgressPercentReadOnly", typeof(bool), typeof(GanttBase), new PropertyMetadata(false));
        /// <summary>
        /// The default of 10 equals the lowest value MTUWFHVChangedStatic accepts.
        /// </summary>
        public static readonly DependencyProperty MinTimeUnitWidthForHeaderVisibilityProperty = DependencyProperty.Register("MinTimeUnitWidthForHeaderVisibility", typeof(double), typeof(GanttBase), new PropertyMetadata(10d, MTUWFHVChangedStatic));
        public static readonly DependencyProperty DependencyLineBarStrokeProperty = DependencyProperty.Register("DependencyLineBarStroke", typeof(Brush), typeof(GanttBase), new PropertyMetadata(null));
        public static readonly DependencyProperty DependencyLookBindingProperty = DependencyProperty.Register("DependencyLookBinding", typeof(Binding), typeof(GanttBase), new PropertyMetadata(null));
        /// <summary>
        /// Auto by default, so the rounding used follows the base scale type through
        /// GetActualRoundToOption.
        /// </summary>
        public static readonly DependencyProperty RoundTimeEditsToProperty = DependencyProperty.Register("RoundTimeEditsTo", typeof(RoundToOptions), typeof(GanttBase), new PropertyMetadata(RoundToOptions.Auto));
    }
}
