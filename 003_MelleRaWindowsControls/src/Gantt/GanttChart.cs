/*
 * Draws task rows against a horizontal time axis and converts between times and pixel positions on
 * that axis. Changes to AnchorTime, BaseTimeScaleType, BaseTimeUnitWidth, ViewWidth or ResizeToFit
 * run ViewSpanChangedAffected, which flips the ViewSpanChanged flag; the constructor binds
 * ComputedStartTime and ComputedEndTime to that flag through converters, so each flip recomputes
 * the chart's time range. ConvertTimeToX and ConvertXToTime treat ComputedStartTime as x = 0 and
 * scale by BaseTimeUnitWidth pixels per base unit; paging, scrolling, bar clipping and
 * visible-range tracking are all built on these two methods. OnApplyTemplate collects named
 * template parts, and the Loaded handlers then walk the visual tree for pager buttons, row panels
 * and scroll viewers, so most members only work after loading. Vertical scrolling and row lookup
 * go through either a virtualized or a non-virtualized set of elements, chosen by
 * UseChartVirtualization each time they are used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Hosts the chart rows and the horizontal time axis. Positions, visible ranges and paging all
    /// come from the mapping between ComputedStartTime and pixel x.
    /// </summary>
    public class GanttChart : ItemsControl
    {
        #region Routed and Dependency Property declarations

        /// <summary>
        /// Null by default here, but the constructor gives it a local light-blue brush, and a local
        /// value outranks any style setter for this property.
        /// </summary>
        public static readonly DependencyProperty TimeUnitHighlightFillProperty =
          DependencyProperty.Register("TimeUnitHighlightFill", typeof(Brush), typeof(GanttChart), new PropertyMetadata(null));
        public Brush TimeUnitHighlightFill
        {
            get { return (Brush)GetValue(TimeUnitHighlightFillProperty); }
            set { SetValue(TimeUnitHighlightFillProperty, value); }
        }

        /// <summary>
        /// This brush and the other chart brushes below are only stored on the chart; nothing in
        /// this class reads them.
        /// </summary>
        public static readonly DependencyProperty TaskItemBarFillProperty =
          DependencyProperty.Register("TaskItemBarFill", typeof(Brush), typeof(GanttChart), new PropertyMetadata(null));
        public Brush TaskItemBarFill
        {
            get { return (Brush)GetValue(TaskItemBarFillProperty); }
            set { SetValue(TaskItemBarFillProperty, value); }
        }

        public static readonly DependencyProperty SummaryItemBarFillProperty =
          DependencyProperty.Register("SummaryItemBarFill", typeof(Brush), typeof(GanttChart), new PropertyMetadata(null));
        public Brush SummaryItemBarFill
        {
            get { return (Brush)GetValue(SummaryItemBarFillProperty); }
            set { SetValue(SummaryItemBarFillProperty, value); }
        }

        public static readonly DependencyProperty TaskItemBarStrokeProperty =
          DependencyProperty.Register("TaskItemBarStroke", typeof(Brush), typeof(GanttChart), new PropertyMetadata(null));
        public Brush TaskItemBarStroke
        {
            get { return (Brush)GetValue(TaskItemBarStrokeProperty); }
            set { SetValue(TaskItemBarStrokeProperty, value); }
        }

        public static readonly DependencyProperty SummaryItemBarStrokeProperty =
          DependencyProperty.Register("SummaryItemBarStroke", typeof(Brush), typeof(GanttChart), new PropertyMetadata(null));
        public Brush SummaryItemBarStroke
        {
            get { return (Brush)GetValue(SummaryItemBarStrokeProperty); }
            set { SetValue(SummaryItemBarStrokeProperty, value); }
        }

        public static readonly DependencyProperty DependencyLineBarStrokeProperty =
         DependencyProperty.Register("DependencyLineBarStroke", typeof(Brush), typeof(GanttChart), new PropertyMetadata(null));
        public Brush DependencyLineBarStroke
        {
            get { return (Brush)GetValue(DependencyLineBarStrokeProperty); }
            set { SetValue(DependencyLineBarStrokeProperty, value); }
        }

        public static readonly DependencyProperty TaskItemProgressFillProperty =
          DependencyProperty.Register("TaskItemProgressFill", typeof(Brush), typeof(GanttChart), new PropertyMetadata(null));
        public Brush TaskItemProgressFill
        {
            get { return (Brush)GetValue(TaskItemProgressFillProperty); }
            set { SetValue(TaskItemProgressFillProperty, value); }
        }

        public static readonly DependencyProperty NonWorkingTimeBackgroundProperty =
          DependencyProperty.Register("NonWorkingTimeBackground", typeof(Brush), typeof(GanttChart), new PropertyMetadata(null));
        public Brush NonWorkingTimeBackground
        {
            get { return (Brush)GetValue(NonWorkingTimeBackgroundProperty); }
            set { SetValue(NonWorkingTimeBackgroundProperty, value); }
        }

        public static readonly DependencyProperty WorkingTimeBackgroundProperty =
          DependencyProperty.Register("WorkingTimeBackground", typeof(Brush), typeof(GanttChart), new PropertyMetadata(null));
        public Brush WorkingTimeBackground
        {
            get { return (Brush)GetValue(WorkingTimeBackgroundProperty); }
            set { SetValue(WorkingTimeBackgroundProperty, value); }
        }

        /// <summary>
        /// A plain field rather than a dependency property, so it raises no change notification and
        /// cannot be the target of a binding; the constructor sets it to true again.
        /// </summary>
        private bool showAssignedResourcesText = true;
        public bool ShowAssignedResourcesText
        {
            get { return this.showAssignedResourcesText; }
            set { this.showAssignedResourcesText = value; }
        }

        /// <summary>
        /// Defaults to null and no collection is created here, so a caller must assign one before
        /// adding dependency views.
        /// </summary>
        public static readonly DependencyProperty DependencyViewsProperty =
            DependencyProperty.Register("DependencyViews",
            typeof(ObservableCollection<IDependencyView>), typeof(GanttChart), new PropertyMetadata(null));
        public ObservableCollection<IDependencyView> DependencyViews
        {
            get { return (ObservableCollection<IDependencyView>)GetValue(DependencyViewsProperty); }
            set { SetValue(DependencyViewsProperty, value); }
        }

        /// <summary>
        /// This flag and the other read-only flags below default to false and are only stored by
        /// the chart; no method in this class checks them.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
          DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(GanttChart), new PropertyMetadata(false));
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty IsEffortReadOnlyProperty =
          DependencyProperty.Register("IsEffortReadOnly", typeof(bool), typeof(GanttChart), new PropertyMetadata(false));
        public bool IsEffortReadOnly
        {
            get { return (bool)GetValue(IsEffortReadOnlyProperty); }
            set { SetValue(IsEffortReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty IsProgressPercentReadOnlyProperty =
          DependencyProperty.Register("IsProgressPercentReadOnly", typeof(bool), typeof(GanttChart), new PropertyMetadata(false));
        public bool IsProgressPercentReadOnly
        {
            get { return (bool)GetValue(IsProgressPercentReadOnlyProperty); }
            set { SetValue(IsProgressPercentReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty IsStartTimesReadOnlyProperty =
          DependencyProperty.Register("IsStartTimesReadOnly", typeof(bool), typeof(GanttChart), new PropertyMetadata(false));
        public bool IsStartTimesReadOnly
        {
            get { return (bool)GetValue(IsStartTimesReadOnlyProperty); }
            set { SetValue(IsStartTimesReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty IsDepLinesReadOnlyProperty =
          DependencyProperty.Register("IsDepLinesReadOnly", typeof(bool), typeof(GanttChart), new PropertyMetadata(false));
        public bool IsDepLinesReadOnly
        {
            get { return (bool)GetValue(IsDepLinesReadOnlyProperty); }
            set { SetValue(IsDepLinesReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty SpecialLineInfosProperty =
          DependencyProperty.Register("SpecialLineInfos", typeof(ObservableCollection<SpecialLineInfo>), typeof(GanttChart), new PropertyMetadata(null));
        public ObservableCollection<SpecialLineInfo> SpecialLineInfos
        {
            get { return (ObservableCollection<SpecialLineInfo>)GetValue(SpecialLineInfosProperty); }
            set { SetValue(SpecialLineInfosProperty, value); }
        }

        /// <summary>
        /// PageLeft and PageRight read Count on this value, so it must be assigned before either of
        /// them runs.
        /// </summary>
        public static readonly DependencyProperty TimeScaleHeadersProperty =
          DependencyProperty.Register("TimeScaleHeaders", typeof(TimeScaleHeaderDefinitions), typeof(GanttChart), new PropertyMetadata(null));
        public TimeScaleHeaderDefinitions TimeScaleHeaders
        {
            get { return (TimeScaleHeaderDefinitions)GetValue(TimeScaleHeadersProperty); }
            set { SetValue(TimeScaleHeadersProperty, value); }
        }

        /// <summary>
        /// The metadata default is computed once, when the type is first initialised: today minus
        /// 30 days, relabelled as Utc by SpecifyKind without converting the clock value. The
        /// binding set in the constructor replaces it with the converter's result.
        /// </summary>
        public static readonly DependencyProperty ComputedStartTimeProperty =
          DependencyProperty.Register("ComputedStartTime", typeof(DateTime), typeof(GanttChart), new PropertyMetadata(DateTime.SpecifyKind(DateTime.Today - TimeSpan.FromDays(30), DateTimeKind.Utc)));
        public DateTime ComputedStartTime
        {
            get { return (DateTime)GetValue(ComputedStartTimeProperty); }
            private set { SetValue(ComputedStartTimeProperty, value); }
        }

        /// <summary>
        /// Same pattern as ComputedStartTime: a one-time default of today plus 30 days, then driven
        /// by the binding on ViewSpanChanged.
        /// </summary>
        public static readonly DependencyProperty ComputedEndTimeProperty =
          DependencyProperty.Register("ComputedEndTime", typeof(DateTime), typeof(GanttChart), new PropertyMetadata(DateTime.SpecifyKind(DateTime.Today + TimeSpan.FromDays(30), DateTimeKind.Utc)));
        public DateTime ComputedEndTime
        {
            get { return (DateTime)GetValue(ComputedEndTimeProperty); }
            private set { SetValue(ComputedEndTimeProperty, value); }
        }

        /// <summary>
        /// Holds the time at the left edge of the viewport, rewritten on every layout pass by
        /// ScrollViewerElement_LayoutUpdated; it equals ComputedStartTime while ResizeToFit is on.
        /// </summary>
        public static readonly DependencyProperty VisualStartTimeProperty =
        DependencyProperty.Register("VisualStartTime", typeof(DateTime), typeof(GanttChart), new PropertyMetadata(DateTime.SpecifyKind(DateTime.Today - TimeSpan.FromDays(30), DateTimeKind.Utc)));
        public DateTime VisualStartTime
        {
            get { return (DateTime)GetValue(VisualStartTimeProperty); }
            private set { SetValue(VisualStartTimeProperty, value); }
        }

        /// <summary>
        /// The time at the right edge of the viewport, kept in step with VisualStartTime by the
        /// same layout handler.
        /// </summary>
        public static readonly DependencyProperty VisualEndTimeProperty =
          DependencyProperty.Register("VisualEndTime", typeof(DateTime), typeof(GanttChart), new PropertyMetadata(DateTime.SpecifyKind(DateTime.Today + TimeSpan.FromDays(30), DateTimeKind.Utc)));
        public DateTime VisualEndTime
        {
            get { return (DateTime)GetValue(VisualEndTimeProperty); }
            private set { SetValue(VisualEndTimeProperty, value); }
        }

        /// <summary>
        /// Pixels per one base time unit. With the default 25 and Hours as the scale type, one day
        /// spans 24 * 25 = 600 pixels. A change recomputes the time range.
        /// </summary>
        public static readonly DependencyProperty BaseTimeUnitWidthProperty =
          DependencyProperty.Register("BaseTimeUnitWidth", typeof(double), typeof(GanttChart), new PropertyMetadata(25.0, GanttChart.ViewSpanChangedAffected));
        public double BaseTimeUnitWidth
        {
            get { return (double)GetValue(BaseTimeUnitWidthProperty); }
            set { SetValue(BaseTimeUnitWidthProperty, value); }
        }
        
        /// <summary>
        /// The unit that BaseTimeUnitWidth measures. Every time-to-pixel conversion in this class
        /// passes it to TimeComputingUtils.
        /// </summary>
        public static readonly DependencyProperty BaseTimeScaleTypeProperty =
          DependencyProperty.Register("BaseTimeScaleType", typeof(TimeScaleType), typeof(GanttChart), new PropertyMetadata(TimeScaleType.Hours, GanttChart.ViewSpanChangedAffected));
        public TimeScaleType BaseTimeScaleType
        {
            get { return (TimeScaleType)GetValue(BaseTimeScaleTypeProperty); }
            set { SetValue(BaseTimeScaleTypeProperty, value); }
        }

        /// <summary>
        /// Only stored on the chart; BringTimeIntoView reads the BottomTwoHeaders of the enclosing
        /// GanttBase instead of this value.
        /// </summary>
        public static readonly DependencyProperty BottomTwoHeadersProperty =
          DependencyProperty.Register("BottomTwoHeaders", typeof(TimeScaleHeaderDefinitions), typeof(GanttChart), new PropertyMetadata(null));
        public TimeScaleHeaderDefinitions BottomTwoHeaders
        {
            get { return (TimeScaleHeaderDefinitions)GetValue(BottomTwoHeadersProperty); }
            set { SetValue(BottomTwoHeadersProperty, value); }
        }

        public static readonly DependencyProperty CustomChartBackgroundRangesProperty =
          DependencyProperty.Register("CustomChartBackgroundRanges", typeof(CustomRangesInfos), typeof(GanttChart), new PropertyMetadata(null));
        public CustomRangesInfos CustomChartBackgroundRanges
        {
            get { return (CustomRangesInfos)GetValue(CustomChartBackgroundRangesProperty); }
            set { SetValue(CustomChartBackgroundRangesProperty, value); }
        }

        /// <summary>
        /// GetVirtualizedExtentHeight also uses this as the uniform height of every row: 50 items
        /// at the default 20 give 1000 pixels.
        /// </summary>
        public static readonly DependencyProperty RowHeightProperty =
          DependencyProperty.Register("RowHeight", typeof(double), typeof(GanttChart), new PropertyMetadata(20.0));
        public double RowHeight
        {
            get { return (double)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }

        /// <summary>
        /// When on, the chart width follows ActualWidth, the horizontal scroll bar is disabled, and
        /// ScrollBy moves AnchorTime instead of the scroll offset.
        /// </summary>
        public static readonly DependencyProperty ResizeToFitProperty =
          DependencyProperty.Register("ResizeToFit", typeof(bool), typeof(GanttChart), new PropertyMetadata(false, GanttChart.ResizeToFitChanged));
        public bool ResizeToFit
        {
            get { return (bool)GetValue(ResizeToFitProperty); }
            set { SetValue(ResizeToFitProperty, value); }
        }

        /// <summary>
        /// Chooses between the virtualized and non-virtualized scroll viewer, panel and content
        /// control. There is no change callback, so the choice is read again on every use and
        /// nothing is rewired when it changes.
        /// </summary>
        public static readonly DependencyProperty UseChartVirtualizationProperty =
          DependencyProperty.Register("UseChartVirtualization", typeof(bool), typeof(GanttChart), new PropertyMetadata(false));
        public bool UseChartVirtualization
        {
            get { return (bool)GetValue(UseChartVirtualizationProperty); }
            set
            {
                SetValue(UseChartVirtualizationProperty, value);
            }
        }

        /// <summary>
        /// Applies the scroll bar and width side effects before flipping the view-span flag.
        /// Clearing ViewWidth inside OnResizeToFitChanged can itself run ViewSpanChangedAffected
        /// first, so the flag may flip twice for one change.
        /// </summary>
        private static void ResizeToFitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GanttChart chart = d as GanttChart;
            chart.OnResizeToFitChanged(true);
            ViewSpanChangedAffected(d, e);
        }

        /// <summary>
        /// Does nothing before the template supplies the horizontal scroll viewer. clearValue is
        /// true for a real property change and false when called from OnApplyTemplate, so a
        /// ViewWidth set before the template is applied survives it. Clearing drops the local value
        /// that UpdateViewWidth wrote, and ViewWidth falls back to its style or default value
        /// (2000).
        /// </summary>
        private void OnResizeToFitChanged(bool clearValue)
        {
            if (ScrollViewerElement == null)
                return;

            if (ResizeToFit)
            {
                ScrollViewerElement.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                UpdateViewWidth();
            }
            else
            {
                ScrollViewerElement.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

                if (clearValue)
                    this.ClearValue(ViewWidthProperty);
            }
        }

        /// <summary>
        /// The default is UtcNow.Date, taken once when the type is initialised. Every change both
        /// recomputes the time range and raises AnchorTimeChanged.
        /// </summary>
        public static readonly DependencyProperty AnchorTimeProperty =
          DependencyProperty.Register("AnchorTime", typeof(DateTime), typeof(GanttChart), new PropertyMetadata(DateTime.UtcNow.Date, GanttChart.AnchorTimeChangedHandler));
        public DateTime AnchorTime
        {
            get { return (DateTime)GetValue(AnchorTimeProperty); }
            set { SetValue(AnchorTimeProperty, value); }
        }

        /// <summary>
        /// Passed to TimeComputingUtils by ConvertTimeToX when counting base units from
        /// ComputedStartTime. Null by default.
        /// </summary>
        public static readonly DependencyProperty WorkTimeScheduleProperty =
          DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(GanttChart), new PropertyMetadata(null));
        public WorkTimeSchedule WorkTimeSchedule
        {
            get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
            set { SetValue(WorkTimeScheduleProperty, value); }
        }

        public static readonly DependencyProperty ItemsContainerTemplateProperty =
           DependencyProperty.Register("ItemsContainerTemplate", typeof(ControlTemplate), typeof(GanttChart), new PropertyMetadata(null));
        public ControlTemplate ItemsContainerTemplate
        {
            get { return (ControlTemplate)GetValue(ItemsContainerTemplateProperty); }
            set { SetValue(ItemsContainerTemplateProperty, value); }
        }

        public static readonly DependencyProperty ScrollBarStyleProperty =
            DependencyProperty.Register("ScrollBarStyle", typeof(Style), typeof(GanttChart), new PropertyMetadata(null));
        public Style ScrollBarStyle
        {
            get { return (Style)GetValue(ScrollBarStyleProperty); }
            set { SetValue(ScrollBarStyleProperty, value); }
        }

        /// <summary>
        /// Holds the chart itself, set in the constructor, so the chart can be reached through a
        /// property path.
        /// </summary>
        public static readonly DependencyProperty SelfProperty =
            DependencyProperty.Register("Self", typeof(GanttChart), typeof(GanttChart), new PropertyMetadata(null));
        public GanttChart Self
        {
            get { return (GanttChart)GetValue(SelfProperty); }
            set { SetValue(SelfProperty, value); }
        }

        /// <summary>
        /// Total width in pixels of the scrollable chart area, 2000 by default. Unless ResizeToFit
        /// is on, ViewSpanChangedAffected requires 300 to 12000, or at least 10 while printing.
        /// That check runs in the change callback, after the new value is already stored.
        /// </summary>
        public static readonly DependencyProperty ViewWidthProperty =
          DependencyProperty.Register("ViewWidth", typeof(double), typeof(GanttChart), new PropertyMetadata(2000.0, GanttChart.ViewSpanChangedAffected));
        public double ViewWidth
        {
            get { return (double)GetValue(ViewWidthProperty); }
            set { SetValue(ViewWidthProperty, value); }
        }

        /// <summary>
        /// A plain field; the setter reapplies scroll viewer behaviour only when the value actually
        /// changes.
        /// </summary>
        private bool _isGridVisible = true;
        public bool IsGridVisible
        {
            get { return _isGridVisible; }
            set
            {
                if (_isGridVisible != value)
                {
                    _isGridVisible = value;
                    SetBehaviorForGridVisibility();
                }
            }
        }

        /// <summary>
        /// Applies to both vertical scroll viewers. Either may still be null: the virtualized one
        /// is only found in GanttChartView_Loaded, which calls this method again.
        /// </summary>
        private void SetBehaviorForGridVisibility()
        {
            SetScrollViewerBehaviorForGridVisibility(this.VerticalScrollViewerElementUnVirtualized);
            SetScrollViewerBehaviorForGridVisibility(this.VerticalScrollViewerElementVirtualized);
        }

        /// <summary>
        /// With the grid visible, the vertical scroll bar is hidden and the background is cleared.
        /// Otherwise the bar appears automatically and a transparent brush lets the empty area
        /// receive mouse input, which a null background would not.
        /// </summary>
        private void SetScrollViewerBehaviorForGridVisibility(ScrollViewer verticalScrollViewerElement)
        {
            if (verticalScrollViewerElement != null)
            {
                verticalScrollViewerElement.VerticalScrollBarVisibility = this.IsGridVisible ? ScrollBarVisibility.Hidden : ScrollBarVisibility.Auto;

                if (this.IsGridVisible)
                    verticalScrollViewerElement.Background = null;
                else
                    verticalScrollViewerElement.Background = new SolidColorBrush(Colors.Transparent);
            }
        }

        /// <summary>
        /// Its value means nothing; it is only flipped so that the two bindings set in the
        /// constructor see a source change and rerun their converters.
        /// </summary>
        internal static readonly DependencyProperty ViewSpanChangedProperty =
          DependencyProperty.Register("ViewSpanChanged", typeof(bool), typeof(GanttChart), new PropertyMetadata(true));
        internal bool ViewSpanChanged
        {
            get { return (bool)GetValue(ViewSpanChangedProperty); }
            set { SetValue(ViewSpanChangedProperty, value); }
        }

        /// <summary>
        /// Set by UpdateChartContentHeight from the scroll viewer's height. AfterPrint binds
        /// TopContainerGrid.Height to it.
        /// </summary>
        public static readonly DependencyProperty ContentGridHeightProperty =
            DependencyProperty.Register("ContentGridHeight", typeof(double), typeof(GanttChart), new PropertyMetadata(0.0));
        public double ContentGridHeight
        {
            get { return (double)GetValue(ContentGridHeightProperty); }
            private set { SetValue(ContentGridHeightProperty, value); }
        }
        
        /// <summary>
        /// Gives the top container a fixed height equal to the full content, so every row is laid
        /// out for printing. The local value replaces the binding that AfterPrint restores.
        /// TopContainerGrid only exists after ScrollViewerElement has loaded.
        /// </summary>
        internal void BeforePrint()
        {
            this.TopContainerGrid.Height = this.GetDesiredHeightBeforePrint();
            this.TopContainerGrid.UpdateLayout();
        }

        /// <summary>
        /// Adds the header height to the row content height. Without virtualization, the rows grid
        /// under the vertical scroll viewer's presenter is fully measured, so its desired height is
        /// used. With virtualization, rows that are not realised do not count toward that size, so
        /// the extent is used instead: 50 rows of 20 plus a 40-pixel header give 1040.
        /// </summary>
        internal double GetDesiredHeightBeforePrint()
        {
            double desiredHeight = double.NaN;
            if (!this.UseChartVirtualization)
            {
                ScrollContentPresenter scp = this.VerticalScrollViewerElementUnVirtualized.GetChild<ScrollContentPresenter>(false);
                Grid g = scp.GetChild<Grid>(false);
                desiredHeight = g.DesiredSize.Height + this.TimeSpanHeaders.DesiredSize.Height;
            }
            else
            {
                desiredHeight = this.GetVirtualizedExtentHeight() + this.TimeSpanHeaders.DesiredSize.Height;
            }

            return desiredHeight;
        }

        /// <summary>
        /// An IList source gives count times RowHeight without touching the panel. Any other source
        /// falls back to the virtualizing panel's scroll extent, which needs that panel to have
        /// been found in GanttChartView_Loaded.
        /// </summary>
        private double GetVirtualizedExtentHeight()
        {
            if (this.ItemsSource is IList)
            {
                return (this.ItemsSource as IList).Count * this.RowHeight;
            }

            return this.VirtualizedVerticalUIScrollInfo.ExtentHeight;
        }

        /// <summary>
        /// Undoes BeforePrint by binding the container height back to ContentGridHeight, then
        /// forces a layout pass so the change takes effect at once.
        /// </summary>
        internal void AfterPrint()
        {
            Binding bh = new Binding("ContentGridHeight");
            bh.Source = this;
            this.TopContainerGrid.SetBinding(GanttChart.HeightProperty, bh);
            this.TopContainerGrid.UpdateLayout();
        }

        /// <summary>
        /// Flips the view-span flag before raising AnchorTimeChanged, so the computed range is
        /// recalculated before handlers run.
        /// </summary>
        private static void AnchorTimeChangedHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GanttChart.ViewSpanChangedAffected(d, e);
            (d as GanttChart).OnAnchorTimeChanged();
        }

        /// <summary>
        /// Checks the range only for ViewWidth, and only without ResizeToFit. For example, 250 is
        /// allowed while the enclosing GanttBase is printing, 5 throws while printing, 250 throws
        /// when not printing, and 13000 always throws. Below 300 it needs a GanttBase ancestor. For
        /// every listed property it then flips ViewSpanChanged, which recomputes ComputedStartTime
        /// and ComputedEndTime, and raises ViewTimeRangeChanged.
        /// </summary>
        private static void ViewSpanChangedAffected(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GanttChart gc = d as GanttChart;

            if (e.Property == GanttChart.ViewWidthProperty && !gc.ResizeToFit)
            {
                bool outsideRange = false;

                if ((double)e.NewValue < 300)
                {
                    GanttBase gb = gc.FindAncestor<GanttBase>();
                    if (gb.IsPrinting)
                    {
                        if ((double)e.NewValue < 10)
                            throw new Exception("GanttChart.ViewWidth cannot be < 10 while printing.");
                    }
                    else
                        outsideRange = true;
                }
                else if ((double)e.NewValue > 12000)
                    outsideRange = true;

                if (outsideRange)
                    throw new Exception("GanttChart.ViewWidth has to be in the range 300 to 12000");
            }

            gc.ViewSpanChanged = !gc.ViewSpanChanged;
            gc.OnViewTimeRangeChanged();
        }

        /// <summary>
        /// Counts base units from ComputedStartTime to the given time, using WorkTimeSchedule, and
        /// multiplies by the unit width. With Hours and width 25, a time 3 hours after the start
        /// maps to 75.
        /// </summary>
        public double ConvertTimeToX(DateTime time)
        {
            double xPos = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(this.BaseTimeScaleType,
                this.ComputedStartTime, time, this.WorkTimeSchedule) * this.BaseTimeUnitWidth;
            return xPos;
        }

        /// <summary>
        /// Converts the current horizontal scroll offset back to a time. This needs
        /// ScrollViewerElement from the template.
        /// </summary>
        public DateTime GetCurrentLeftMostVisibleTime()
        {
            return this.ConvertXToTime(this.ScrollViewerElement.HorizontalOffset);
        }

        /// <summary>
        /// Same as the left edge, plus the viewport width: offset 400 and viewport 600 at 25 pixels
        /// per hour give start + 40 hours.
        /// </summary>
        public DateTime GetCurrentRightMostVisibleTime()
        {
            return this.ConvertXToTime(this.ScrollViewerElement.HorizontalOffset + this.ScrollViewerElement.ViewportWidth);
        }

        /// <summary>
        /// A plain field read by GetBarRenderStartTime and GetBarRenderEndTime; off by default.
        /// </summary>
        bool applyBarWidthOptimization = false;
        public bool ApplyBarWidthOptimization
        {
            get { return this.applyBarWidthOptimization; }
            set { this.applyBarWidthOptimization = value; }
        }

        /// <summary>
        /// When on, clamps a bar's start to the time 10 pixels left of x = 0, so a bar starting far
        /// before the chart is drawn only from just outside the visible edge. With Hours and width
        /// 25, that is 0.4 hours (24 minutes) before ComputedStartTime.
        /// </summary>
        public DateTime GetBarRenderStartTime(DateTime actualStartTime)
        {
            if (this.ApplyBarWidthOptimization)
            {
                DateTime extremeLeft = ConvertXToTime(-10);
                if (actualStartTime < extremeLeft)
                    return extremeLeft;
            }

            return actualStartTime;
        }

        /// <summary>
        /// The mirror clamp on the right side: ends later than the time 10 pixels past ViewWidth
        /// are cut back to that time.
        /// </summary>
        public DateTime GetBarRenderEndTime(DateTime actualEndTime)
        {
            if (this.ApplyBarWidthOptimization)
            {
                DateTime extremeRight = ConvertXToTime(this.ViewWidth + 10);
                if (actualEndTime > extremeRight)
                    return extremeRight;
            }

            return actualEndTime;
        }

        /// <summary>
        /// Inverse of ConvertTimeToX, without the work schedule. x = 100 at width 25 is 4 base
        /// units, which is 4 hours on the Hours scale, added to ComputedStartTime.
        /// </summary>
        public DateTime ConvertXToTime(double xPos)
        {
            return this.ComputedStartTime + TimeComputingUtils.ConvertTimeUnitsToTimeSpan(this.BaseTimeScaleType,
                xPos / this.BaseTimeUnitWidth);
        }

        /// <summary>
        /// The horizontal scroll viewer from the template; null if the template lacks that part.
        /// Scrolling, paging and the visible-time methods use it directly.
        /// </summary>
        public ScrollViewer ScrollViewerElement { get; private set; }

        internal ScrollViewer VerticalScrollViewerElementUnVirtualized { get; private set; }

        internal ScrollViewer VerticalScrollViewerElementVirtualized { get; private set; }

        /// <summary>
        /// Chooses the vertical scroll viewer that matches the current virtualization mode.
        /// </summary>
        public ScrollViewer VerticalScrollViewerElement
        {
            get
            {
                if (this.UseChartVirtualization)
                    return this.VerticalScrollViewerElementVirtualized;
                else
                    return this.VerticalScrollViewerElementUnVirtualized;
            }
        }

        /// <summary>
        /// Found in GanttChartView_Loaded as the VirtualizingStackPanel inside the virtualized
        /// GanttChartRows.
        /// </summary>
        public VirtualizingPanel VirtualizingPanel { get; private set; }

        /// <summary>
        /// Found in GanttChartView_Loaded as a nested panel inside the non-virtualized
        /// GanttChartRows.
        /// </summary>
        public Panel NonVirtualizingPanel { get; private set; }

        /// <summary>
        /// A VirtualizingStackPanel implements IScrollInfo, so this is null only when the panel was
        /// not found.
        /// </summary>
        public IScrollInfo VirtualizedVerticalUIScrollInfo
        {
            get
            {
                return (this.VirtualizingPanel as IScrollInfo);
            }
        }

        /// <summary>
        /// Chooses the content control that matches the current virtualization mode.
        /// </summary>
        public ChartContentControl TopContentControl
        {
            get
            {
                return this.UseChartVirtualization ? this.VirtualizedContentControl : this.UnvirtualizedContentControl;
            }
        }

        internal ChartContentControl UnvirtualizedContentControl { get; private set; }

        internal ChartContentControl VirtualizedContentControl { get; private set; }

        /// <summary>
        /// With virtualization, this is the first UIElement found under the virtualized vertical
        /// scroll viewer; without it, the non-virtualized content control.
        /// </summary>
        public UIElement MouseWheelHandlingUIElement
        {
            get
            {
                if (this.UseChartVirtualization)
                {
                    return VerticalScrollViewerElementVirtualized.GetChild<UIElement>(false);
                }
                else
                {
                    return this.UnvirtualizedContentControl;
                }
            }
        }

        public ContentControl ScrollingContentControl { get; private set; }
        public RepeatButton TimeScaleShiftRightButton { get; private set; }
        public RepeatButton TimeScaleShiftLeftButton { get; private set; }
        public TimeSpanHeaders TimeSpanHeaders { get; private set; }

        /// <summary>
        /// The grid that the four info popups are added to. It is public and settable, and it is
        /// taken from the template in OnApplyTemplate.
        /// </summary>
        public Grid TopGrid { get; set; }

        Popup _resizeInfoPopup = null;

        /// <summary>
        /// Gets/sets a Popup that appears displaying info about current activity and intermediate results
        /// when a user is interactively editing a task item.
        /// </summary>
        public Popup ResizeInfoPopup
        {
            get
            {
                return this._resizeInfoPopup;
            }
            // A non-null popup must be unparented or already a child of TopGrid; otherwise this
            // throws. A template popup placed anywhere else therefore makes OnApplyTemplate throw
            // here. If TopGrid is still null, an unparented popup is stored but not added
            // anywhere. Assigning null keeps the old popup in TopGrid.
            set
            {
                if (this._resizeInfoPopup != value)
                {
                    this._resizeInfoPopup = value;

                    if (this._resizeInfoPopup != null)
                    {
                        if (this._resizeInfoPopup.Parent != null && this._resizeInfoPopup.Parent != this.TopGrid)
                            throw new Exception("The assigned ResizeInfoPopup is already parented, which is not supported.");

                        if (this._resizeInfoPopup.Parent != this.TopGrid)
                            this.TopGrid.Children.Add(this._resizeInfoPopup);
                    }
                }
            }
        }

        private Popup _progressResizePopup;

        /// <summary>
        /// Gets/sets a Popup that appears displaying info about progress percents, when a user
        /// is interactively editing progress percent of task item.
        /// </summary>
        public Popup ProgressResizePopup
        {
            get
            {
                return this._progressResizePopup;
            }
            // Follows the same parenting rules as ResizeInfoPopup. OnApplyTemplate always replaces
            // this popup with the template part, even when that part is null.
            set
            {
                if (this._progressResizePopup != value)
                {
                    this._progressResizePopup = value;

                    if (this._progressResizePopup != null)
                    {
                        if (this._progressResizePopup.Parent != null && this._progressResizePopup.Parent != this.TopGrid)
                            throw new Exception("The assigned ProgressResizePopup is already parented, which is not supported.");

                        if (this._progressResizePopup.Parent != this.TopGrid)
                            this.TopGrid.Children.Add(this._progressResizePopup);
                    }
                }
            }
        }

        private Popup _movingInfoPopup;
        /// <summary>
        /// Gets/sets a Popup that appears displaying the time segment when a user is interactively
        /// moving a task item.
        /// </summary>
        public Popup MovingInfoPopup
        {
            get
            {
                return this._movingInfoPopup;
            }
            // Follows the same parenting rules as ResizeInfoPopup. OnApplyTemplate replaces it
            // from the template and clears its DataContext.
            set
            {
                if (this._movingInfoPopup != value)
                {
                    this._movingInfoPopup = value;

                    if (this._movingInfoPopup != null)
                    {
                        if (this._movingInfoPopup.Parent != null && this._movingInfoPopup.Parent != this.TopGrid)
                            throw new Exception("The assigned MovingInfoPopup is already parented, which is not supported.");

                        if (this._movingInfoPopup.Parent != this.TopGrid)
                            this.TopGrid.Children.Add(this._movingInfoPopup);
                    }
                }
            }
        }

        private Popup _connectingInfoPopup;
        /// <summary>
        /// Gets/sets a Popup that appears displaying the source and destination items and link type.
        /// </summary>
        public Popup ConnectingInfoPopup
        {
            get
            {
                return this._connectingInfoPopup;
            }
            // Follows the same parenting rules as ResizeInfoPopup. OnApplyTemplate replaces it
            // from the template and clears its DataContext.
            set
            {
                if (this._connectingInfoPopup != value)
                {
                    this._connectingInfoPopup = value;

                    if (this._connectingInfoPopup != null)
                    {
                        if (this._connectingInfoPopup.Parent != null && this._connectingInfoPopup.Parent != this.TopGrid)
                            throw new Exception("The assigned ConnectingInfoPopup is already parented, which is not supported.");

                        if (this._connectingInfoPopup.Parent != this.TopGrid)
                            this.TopGrid.Children.Add(this._connectingInfoPopup);
                    }
                }
            }
        }

        /// <summary>
        /// Set in GanttChartView_Loaded to the first GanttChartBackground among the direct children
        /// of TopGrid.
        /// </summary>
        public Control BackgroundControl { get; set; }
        /// <summary>
        /// Created by StartPanning and never cleared in this class. Once it exists, ScrollBy in
        /// ResizeToFit mode hands pixel shifts to it instead of converting them itself.
        /// </summary>
        private GanttChartPanningUtil panningUtil;

        #endregion

        #region Constructor
        /// <summary>
        /// Sets the default style key so the theme style and template for GanttChart are used. The
        /// two bindings listen only to ViewSpanChanged; each converter is given the chart itself,
        /// so the flag merely triggers a recalculation from the chart's current state.
        /// </summary>
        public GanttChart()
        {
            this.DefaultStyleKey = typeof(GanttChart);

            this.Self = this;
            this.ShowAssignedResourcesText = true;
            this.TimeUnitHighlightFill = new SolidColorBrush(Color.FromArgb(255, 186, 221, 233));

            Binding bComputedStartTime = new Binding("ViewSpanChanged");
            bComputedStartTime.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            bComputedStartTime.Converter = new AnchorTimeToStartTimeConverter(this);
            SetBinding(GanttChart.ComputedStartTimeProperty, bComputedStartTime);

            Binding bComputedEndTime = new Binding("ViewSpanChanged");
            bComputedEndTime.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            bComputedEndTime.Converter = new AnchorTimeToEndTimeConverter(this);
            SetBinding(GanttChart.ComputedEndTimeProperty, bComputedEndTime);

            this.Loaded += this.GanttChartView_Loaded;
        }

        #endregion Constructor
        /// <summary>
        /// Detaches any previous panning helper so it no longer writes AnchorTime, then starts a
        /// new one from the current anchor, scale type and unit width.
        /// </summary>
        internal void StartPanning()
        {
            if (this.panningUtil != null)
            {
                this.panningUtil.AnchorTimeChanged -= this.panningUtil_AnchorTimeChanged;
            }
            this.panningUtil = new GanttChartPanningUtil(this.AnchorTime, this.BaseTimeScaleType, this.BaseTimeUnitWidth);
            this.panningUtil.AnchorTimeChanged += this.panningUtil_AnchorTimeChanged;
        }

        /// <summary>
        /// Copies the helper's current anchor into AnchorTime, which recomputes the time range and
        /// raises AnchorTimeChanged.
        /// </summary>
        void panningUtil_AnchorTimeChanged(object sender, EventArgs e)
        {
            this.AnchorTime = this.panningUtil.CurAnchorTime;
        }

        /// <summary>
        /// Positive x moves toward later times. Without ResizeToFit it shifts the scroll offset,
        /// and UpdateLayout makes the new offset and visible times current before returning. With
        /// ResizeToFit there is nothing to scroll, so x is converted to time: 50 pixels at width 25
        /// on Hours adds 2 hours to AnchorTime.
        /// </summary>
        public void ScrollBy(double x)
        {
            if (!this.ResizeToFit)
            {
                double curHOffset = this.ScrollViewerElement.HorizontalOffset;
                curHOffset += x;
                this.ScrollViewerElement.ScrollToHorizontalOffset(curHOffset);
                this.ScrollViewerElement.UpdateLayout();
            }
            else
            {
                if (this.panningUtil != null)
                    this.panningUtil.ApplyXChange(x);
                else
                {
                    TimeSpan t = TimeComputingUtils.ConvertTimeUnitsToTimeSpan(BaseTimeScaleType, x / this.BaseTimeUnitWidth);
                    this.AnchorTime += t;
                }
            }
        }

        /// <summary>
        /// Forces the ComputedStartTime binding to rerun its converter without flipping
        /// ViewSpanChanged. ComputedEndTime is not refreshed. This relies on the binding set in the
        /// constructor still being in place.
        /// </summary>
        internal void RefreshComputedStartTime()
        {
            this.GetBindingExpression(GanttChart.ComputedStartTimeProperty).UpdateTarget();
        }

        /// <summary>
        /// Moves AnchorTime by the same amount the start should move, keeping their distance fixed.
        /// With the start at day 0 and the anchor at day 30, asking for day 10 sets the anchor to
        /// day 40. The start that results is whatever the converter then computes.
        /// </summary>
        public void SetStartTime(DateTime startTime)
        {
            DateTime currentStartTime = this.ComputedStartTime;
            if (startTime == currentStartTime)
                return;

            TimeSpan anchorToStartOffset = this.AnchorTime - currentStartTime;
            this.AnchorTime = startTime + anchorToStartOffset;
        }

        /// <summary>
        /// Acts only when the time lies outside the visible range. Without ResizeToFit, the time
        /// becomes the anchor and the view is scrolled as in ScrollToAnchorTime. With ResizeToFit,
        /// the start is placed one unit of the enclosing GanttBase's first bottom header before the
        /// time. With Days as that header, the time then appears one day in from the left edge.
        /// </summary>
        public void BringTimeIntoView(DateTime time)
        {
            if (time < GetCurrentLeftMostVisibleTime() || time > GetCurrentRightMostVisibleTime())
            {
                if (!this.ResizeToFit)
                {
                    this.AnchorTime = time;

                    var scrollViewer = this.ScrollViewerElement;
                    double lastHorizontalOffset = scrollViewer.HorizontalOffset;

                    // Extent 2000 and viewport 600 give a scrollable width of 1400 and an offset
                    // of 700 + 300 - 20 = 980, so the content's midpoint at 1000 lands 20 pixels
                    // from the viewport's left edge.
                    scrollViewer.ScrollToHorizontalOffset(
                        scrollViewer.ScrollableWidth / 2.0 + scrollViewer.ActualWidth / 2.0 - 20.0);
                }
                else
                {
                    TimeSpan offsetForHeaders = TimeSpan.Zero;
                    GanttBase gb = this.FindAncestor<GanttBase>();
                    if (gb != null)
                    {
                        if (gb.BottomTwoHeaders != null)
                        {
                            offsetForHeaders = TimeComputingUtils.ConvertTimeUnitsToTimeSpan(gb.BottomTwoHeaders[0].Type, 1);
                        }
                    }
                    SetStartTime(time - offsetForHeaders);
                }
            }
        }

        /// <summary>
        /// Reaches the requested end by changing the unit width rather than the start. Once loaded,
        /// the current end is read from x = ViewWidth. The same end returns at once, an end before
        /// the start throws, and an end equal to the start does nothing. For example, a current
        /// span of 80 hours at 25 pixels with a new end at start + 100 hours gives 80 * 25 / 100 =
        /// 20. The width is clamped to the GanttBase minimum and maximum and set on that GanttBase,
        /// so the end is only approximate when clamped. The start read beforehand is then applied
        /// again.
        /// </summary>
        public void TrySetEndTime(DateTime endTime)
        {
            DateTime currentStartTime = this.ComputedStartTime;
            DateTime currentEndTime = this.ComputedEndTime;
            if (this.IsLoaded)
            {
                currentEndTime = this.ConvertXToTime(this.ViewWidth);
            }

            if (endTime == currentEndTime)
                return;

            if (endTime < currentStartTime)
                throw new Exception("Specified endTime cannot be less that the current stat time of the chart view.");

            if (endTime > currentStartTime)
            {
                GanttBase gb = this.FindAncestor<GanttBase>();
                if (gb == null)
                    throw new Exception("SetEndTime can be called only when GanttChart is inside a GanttBase instance.");

                TimeScaleType gc = this.BaseTimeScaleType;
                double lastUnits = TimeComputingUtils.ConvertTimeSpanToTimeUnits(gc, (currentEndTime - currentStartTime));
                double newUnits = TimeComputingUtils.ConvertTimeSpanToTimeUnits(gc, (endTime - currentStartTime));
                double lastBaseUnitWidth = this.BaseTimeUnitWidth;
                double newBaseUnitWidth = (lastUnits * lastBaseUnitWidth) / newUnits;

                if (newBaseUnitWidth < gb.BaseTimeUnitWidthMinimum)
                    newBaseUnitWidth = gb.BaseTimeUnitWidthMinimum;

                if (newBaseUnitWidth > gb.BaseTimeUnitWidthMaximum)
                    newBaseUnitWidth = gb.BaseTimeUnitWidthMaximum;

                gb.BaseTimeUnitWidth = newBaseUnitWidth;
                this.SetStartTime(currentStartTime);
            }
        }

        /// <summary>
        /// Uses the same offset formula as BringTimeIntoView. Does nothing before the template
        /// supplies the scroll viewer.
        /// </summary>
        public void ScrollToAnchorTime()
        {
            if (this.ScrollViewerElement != null)
                this.ScrollViewerElement.ScrollToHorizontalOffset(
                    this.ScrollViewerElement.ScrollableWidth / 2.0 + this.ScrollViewerElement.ActualWidth / 2.0 - 20.0);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Order matters: parts are collected first, TemplateApplied handlers then see them, and
        /// ResizeToFit is reapplied last without clearing ViewWidth. ResizeInfoPopup is taken from
        /// the template only if none was assigned earlier. Setting DataContext to null on the
        /// popups stops them inheriting the chart's data context.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The horizontal scroll viewer's DataContext is set to the chart itself; its load
            // handler finds the inner elements and its layout handler tracks the visible time
            // range.
            this.ScrollViewerElement = this.GetTemplateChild("ScrollViewerElement") as ScrollViewer;
            if (this.ScrollViewerElement != null)
            {
                this.ScrollViewerElement.LayoutUpdated += new EventHandler(ScrollViewerElement_LayoutUpdated);
                this.ScrollViewerElement.Loaded += new RoutedEventHandler(ScrollViewerElement_Loaded);
                this.ScrollViewerElement.DataContext = this;
            }

            this.TopGrid = this.GetTemplateChild("TopGrid") as Grid;

            this.VerticalScrollViewerElementUnVirtualized = this.GetTemplateChild("VerticalScrollViewerElement") as ScrollViewer;
            if (this.VerticalScrollViewerElementUnVirtualized != null)
                this.VerticalScrollViewerElementUnVirtualized.PreviewKeyDown += VerticalScrollViewerElement_PreviewKeyDown;

            this.UnvirtualizedContentControl = this.GetTemplateChild("UnvirtualizedContentControl") as ChartContentControl;
            this.VirtualizedContentControl = this.GetTemplateChild("VirtualizedContentControl") as ChartContentControl;

            this.TimeSpanHeaders = this.GetTemplateChild("TimeSpanHeaders") as TimeSpanHeaders;

            if (this.ResizeInfoPopup == null)
            {
                this.ResizeInfoPopup = this.GetTemplateChild("ResizeInfoPopup") as Popup;
                ResizeInfoPopup.DataContext = null;
            }

            this.ProgressResizePopup = this.GetTemplateChild("ProgressResizePopup") as Popup;

            this.MovingInfoPopup = this.GetTemplateChild("MovingInfoPopup") as Popup;
            if (this.MovingInfoPopup != null)
                this.MovingInfoPopup.DataContext = null;

            this.ConnectingInfoPopup = this.GetTemplateChild("ConnectingInfoPopup") as Popup;
            if (this.ConnectingInfoPopup != null)
                this.ConnectingInfoPopup.DataContext = null;

            this.OnTempalteApplied();
            this.OnResizeToFitChanged(false);
        }

        /// <summary>
        /// Marking Up and Down as handled in the preview phase stops the vertical scroll viewer's
        /// own KeyDown handling from scrolling the rows with those keys.
        /// </summary>
        private void VerticalScrollViewerElement_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
                e.Handled = true;
        }

        internal ScrollContentPresenter ScrollContentPresenter { get; set; }

        internal Grid TopContainerGrid { get; private set; }

        /// <summary>
        /// Runs its search only on the first load. It walks the presenter, the first Grid (kept as
        /// TopContainerGrid) and the first inner ScrollViewer, then recomputes the content height
        /// whenever the presenter is resized.
        /// </summary>
        private void ScrollViewerElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.ScrollContentPresenter == null)
            {
                this.ScrollContentPresenter = this.ScrollViewerElement.GetChild<ScrollContentPresenter>(false);
                this.TopContainerGrid = this.ScrollContentPresenter.GetChild<Grid>(false);
                ScrollViewer sv = this.TopContainerGrid.GetChild<ScrollViewer>(false);
                sv.KeyDown += this.scp_KeyDown;

                this.ScrollContentPresenter.SizeChanged += this.ScrollContentPresenter_SizeChanged;
            }
        }

        /// <summary>
        /// Swallows exactly Ctrl+Left, with no other modifier, so ancestors' ordinary KeyDown
        /// handlers do not act on it; Ctrl+Shift+Left passes through.
        /// </summary>
        private void scp_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left && Keyboard.Modifiers == ModifierKeys.Control)
            {
                e.Handled = true;
            }
        }

        #region Event Handling

        /// <summary>
        /// Raised from AnchorTimeChangedHandler after the view-span flag has been flipped.
        /// </summary>
        protected virtual void OnAnchorTimeChanged()
        {
            if (this.AnchorTimeChanged != null)
                this.AnchorTimeChanged(this, EventArgs.Empty);
        }
        public event EventHandler AnchorTimeChanged;

        /// <summary>
        /// Raised by ViewSpanChangedAffected each time the time range is recomputed.
        /// </summary>
        protected virtual void OnViewTimeRangeChanged()
        {
            if (this.ViewTimeRangeChanged != null)
                this.ViewTimeRangeChanged(this, EventArgs.Empty);
        }
        public event EventHandler ViewTimeRangeChanged;

        /// <summary>
        /// Raised by the layout handler only when VisualStartTime or VisualEndTime actually
        /// changed.
        /// </summary>
        protected virtual void OnViewportTimeRangeChanged()
        {
            if (this.ViewportTimeRangeChanged != null)
                this.ViewportTimeRangeChanged(this, EventArgs.Empty);
        }
        public event EventHandler ViewportTimeRangeChanged;

        public event EventHandler TemplateApplied;
        /// <summary>
        /// Raised at the end of OnApplyTemplate's part lookup, before ResizeToFit is reapplied.
        /// </summary>
        protected virtual void OnTempalteApplied()
        {
            if (this.TemplateApplied != null)
                this.TemplateApplied(this, EventArgs.Empty);
        }
        public event EventHandler<GanttChartRowEventArgs> LoadingRow;

        public event EventHandler<GanttChartRowEventArgs> UnloadingRow;

        /// <summary>
        /// Raises LoadingRow for the given row arguments when a handler is attached; internal
        /// callers decide when rows load.
        /// </summary>
        internal void OnLoadingRow(GanttChartRowEventArgs args)
        {
            if (this.LoadingRow != null)
                this.LoadingRow(this, args);
        }

        internal void OnUnloadingRow(GanttChartRowEventArgs args)
        {
            if (this.UnloadingRow != null)
                this.UnloadingRow(this, args);
        }
        #endregion

        #region GridLine

        /// <summary>
        /// Loaded can fire more than once, so the pager buttons are searched for only while the
        /// left one is missing, and the SizeChanged handler is removed before being added so it is
        /// never attached twice. It is then run once directly with null arguments. Later steps find
        /// the row panels and the background, and the grid-visibility step must come after them
        /// because the virtualized scroll viewer is only known from here on.
        /// </summary>
        private void GanttChartView_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.ScrollViewerElement != null)
            {
                if (this.TimeScaleShiftLeftButton == null)
                {
                    List<RepeatButton> buttons = new List<RepeatButton>();
                    this.ScrollViewerElement.GetChildren<RepeatButton>(ref buttons, false, true);
                    foreach (RepeatButton b in buttons)
                    {
                        if (b.Name == "TimeScaleShiftLeftPageButton")
                            this.TimeScaleShiftLeftButton = b;
                        if (b.Name == "TimeScaleShiftRightPageButton")
                            this.TimeScaleShiftRightButton = b;
                    }

                    if (this.TimeScaleShiftLeftButton != null)
                    {
                        this.TimeScaleShiftLeftButton.Click += new RoutedEventHandler(TimeScaleShiftLeftButton_Click);
                        this.TimeScaleShiftLeftButton.ToolTip =
                            new ToolTip() { Content = global::MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("TimeScaleLeftButtonTooltipString") };
                    }

                    if (this.TimeScaleShiftRightButton != null)
                    {
                        this.TimeScaleShiftRightButton.Click += new RoutedEventHandler(TimeScaleShiftRightButton_Click);
                        this.TimeScaleShiftRightButton.ToolTip =
                            new ToolTip() { Content = global::MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("TimeScaleRightButtonTooltipString") };
                    }
                }

                this.ScrollViewerElement.SizeChanged -= new SizeChangedEventHandler(ScrollViewerElement_SizeChanged);
                this.ScrollViewerElement.SizeChanged += new SizeChangedEventHandler(ScrollViewerElement_SizeChanged);
                ScrollViewerElement_SizeChanged(null, null);
            }

            // Searches the first Grid of the virtualized content control for a GanttChartRows
            // element and keeps its scroll viewer and stacking panel.
            if (this.VirtualizedContentControl != null)
            {
                Grid g = this.VirtualizedContentControl.GetChild<Grid>(true);
                foreach (UIElement uie in g.Children)
                {
                    if (uie is GanttChartRows)
                    {
                        this.VerticalScrollViewerElementVirtualized = (uie as GanttChartRows).GetChild<ScrollViewer>(false);
                        this.VirtualizingPanel = (uie as GanttChartRows).GetChild<VirtualizingStackPanel>(false);
                        break;
                    }
                }
            }

            // Follows the presenter of the non-virtualized scroll viewer to its GanttChartRows.
            // Its first nested Panel holds, as a child, the panel whose children are the row
            // visuals.
            if (this.VerticalScrollViewerElementUnVirtualized != null)
            {
                ScrollContentPresenter scp = this.VerticalScrollViewerElementUnVirtualized.GetChild<ScrollContentPresenter>(false);
                GanttChartRows crs = scp.GetChild<GanttChartRows>(false);
                Panel rs = crs.GetChild<Panel>(true);
                if (rs != null)
                    this.NonVirtualizingPanel = rs.GetChild<Panel>(false);
            }

            if (this.TopGrid != null)
            {
                foreach (UIElement uie in this.TopGrid.Children)
                {
                    if (uie is GanttChartBackground)
                    {
                        this.BackgroundControl = uie as GanttChartBackground;
                        break;
                    }
                }
            }

            this.SizeChanged += this.GanttChart_SizeChanged;
            SetBehaviorForGridVisibility();
            UpdateViewWidth();
        }

        /// <summary>
        /// Returns null when the non-virtualized scroll viewer or its vertical bar is not found.
        /// </summary>
        internal ScrollBar GetNonVirtualizedVerticalScrollBar()
        {
            return this.GetScrollBarFromScrollViewerElement(this.VerticalScrollViewerElementUnVirtualized);
        }

        internal ScrollBar GetVirtualizedVerticalScrollBar()
        {
            return this.GetScrollBarFromScrollViewerElement(this.VerticalScrollViewerElementVirtualized);
        }

        /// <summary>
        /// Reads from whichever vertical scroll viewer the current virtualization mode selects.
        /// </summary>
        internal double GetVerticalScrollOffset()
        {
            if (!this.UseChartVirtualization)
                return this.VerticalScrollViewerElementUnVirtualized.VerticalOffset;
            else
                return this.VerticalScrollViewerElementVirtualized.VerticalOffset;
        }

        internal void SetVerticalScrollOffset(double offset)
        {
            if (!this.UseChartVirtualization)
                this.VerticalScrollViewerElementUnVirtualized.ScrollToVerticalOffset(offset);
            else
                this.VerticalScrollViewerElementVirtualized.ScrollToVerticalOffset(offset);
        }

        /// <summary>
        /// Reads the scroll position through UI Automation, reusing the element's existing peer or
        /// creating one. The value follows that API's 0–100 percent scale.
        /// </summary>
        internal double GetVerticalScrollPercent()
        {
            AutomationPeer verticalScrollViewerElementPeer;
            if (this.UseChartVirtualization)
                verticalScrollViewerElementPeer = UIElementAutomationPeer.FromElement(this.VerticalScrollViewerElementVirtualized)
                                                    ?? UIElementAutomationPeer.CreatePeerForElement(this.VerticalScrollViewerElementVirtualized);
            else
                verticalScrollViewerElementPeer = UIElementAutomationPeer.FromElement(this.VerticalScrollViewerElementUnVirtualized)
                                                    ?? UIElementAutomationPeer.CreatePeerForElement(this.VerticalScrollViewerElementUnVirtualized);

            IScrollProvider scrollProvider = verticalScrollViewerElementPeer.
                                 GetPattern(PatternInterface.Scroll) as IScrollProvider;

            return scrollProvider.VerticalScrollPercent;
        }

        /// <summary>
        /// Finds the automation peer the same way as GetVerticalScrollPercent, then writes a
        /// percent on the 0–100 scale.
        /// </summary>
        internal void SetVerticalScrollPercent(double verticalPercent)
        {
            AutomationPeer verticalScrollViewerElementPeer;
            if (this.UseChartVirtualization)
                verticalScrollViewerElementPeer = UIElementAutomationPeer.FromElement(this.VerticalScrollViewerElementVirtualized)
                                                    ?? UIElementAutomationPeer.CreatePeerForElement(this.VerticalScrollViewerElementVirtualized);
            else
                verticalScrollViewerElementPeer = UIElementAutomationPeer.FromElement(this.VerticalScrollViewerElementUnVirtualized)
                                                    ?? UIElementAutomationPeer.CreatePeerForElement(this.VerticalScrollViewerElementUnVirtualized);

            IScrollProvider scrollProvider = verticalScrollViewerElementPeer.
                                 GetPattern(PatternInterface.Scroll) as IScrollProvider;

            // SetScrollPercent is called only when the view scrolls vertically. The horizontal
            // percent is passed as -1 (NoScroll), so that axis is left as it is.
            if (scrollProvider.VerticallyScrollable)
                scrollProvider.SetScrollPercent(-1, verticalPercent);
        }

        /// <summary>
        /// Takes the first Grid in the scroll viewer's template and returns the first vertical
        /// ScrollBar among its direct children, or null if there is none or the scroll viewer is
        /// null.
        /// </summary>
        private ScrollBar GetScrollBarFromScrollViewerElement(ScrollViewer scrollViewer)
        {
            ScrollBar verticalScrollBar = null;

            if (scrollViewer != null)
            {
                Grid svGrid = scrollViewer.GetChild<Grid>(false);
                foreach (UIElement uie in svGrid.Children)
                {
                    if (uie is ScrollBar)
                    {
                        if ((uie as ScrollBar).Orientation == Orientation.Vertical)
                        {
                            verticalScrollBar = (uie as ScrollBar);
                            break;
                        }
                    }
                }
            }

            return verticalScrollBar;
        }

        /// <summary>
        /// Compares each row visual's DataContext with the item by reference. With virtualization,
        /// only rows that have been realised are searched, so an item scrolled far out of view
        /// gives null.
        /// </summary>
        public FrameworkElement GetRowVisualForItem(object item)
        {
            Panel controlForRows = this.UseChartVirtualization ? this.VirtualizingPanel : this.NonVirtualizingPanel;

            foreach (FrameworkElement fe in controlForRows.Children)
                if (fe.DataContext == item)
                    return fe;

            return null;
        }

        private void GanttChart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateViewWidth();
        }

        /// <summary>
        /// Does nothing before the chart has loaded. With ResizeToFit, copying ActualWidth into
        /// ViewWidth skips the range check and recomputes the time range; otherwise ViewWidth is
        /// left as it is. Debug.WriteLine only runs in debug builds.
        /// </summary>
        private void UpdateViewWidth()
        {
            if (!this.IsLoaded)
                return;

            if (this.ResizeToFit)
            {
                this.ViewWidth = this.ActualWidth;
            }

            Debug.WriteLine("ViewWidth is " + this.ViewWidth.ToString());
        }

        private void ScrollContentPresenter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateChartContentHeight();
        }

        private void ScrollViewerElement_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateChartContentHeight();
        }

        /// <summary>
        /// Both the presenter and the horizontal scroll viewer resizing lead here, so
        /// ContentGridHeight tracks either one.
        /// </summary>
        private void UpdateChartContentHeight()
        {
            this.ContentGridHeight = GanttChartViewGridContentHeightProvider.ConvertSVHeightToGanttChartGridContentHeight(this);
        }
        
        #endregion GridLine

        #region Scrolling

        private void TimeScaleShiftRightButton_Click(object sender, RoutedEventArgs e)
        {
            this.PageRight();
        }

        private void TimeScaleShiftLeftButton_Click(object sender, RoutedEventArgs e)
        {
            this.PageLeft();
        }

        /// <summary>
        /// A plain field; no method in this class reads it.
        /// </summary>
        bool enablePagingOnAutoScroll = false;
        public bool EnablePagingOnAutoScroll
        {
            get { return this.enablePagingOnAutoScroll; }
            set { this.enablePagingOnAutoScroll = value; }
        }

        /// <summary>
        /// At offset 0, once no BeforePaging handler cancels, AnchorTime moves back by the whole
        /// computed span and the view jumps to the far right, continuing from the old left edge.
        /// Otherwise it scrolls back one viewport width: visible 10h–20h gives a new left edge at
        /// 0h. ScrollViewer clamps a negative offset to 0.
        /// </summary>
        public void PageLeft()
        {
            TimeScaleType barScaleType = TimeScaleType.Weeks;
            if (this.TimeScaleHeaders.Count > 0)
                barScaleType = this.TimeScaleHeaders[0].Type;

            if (this.ScrollViewerElement.HorizontalOffset == 0.0)
            {
                bool canceled = this.OnBeforePaging(false);
                if (!canceled)
                {
                    this.AnchorTime = this.AnchorTime - (this.ComputedEndTime - this.ComputedStartTime);
                    this.ScrollViewerElement.ScrollToHorizontalOffset(this.ScrollViewerElement.ScrollableWidth);
                }
                return;
            }
            else
            {
                DateTime pageStartTime = this.GetCurrentLeftMostVisibleTime();
                DateTime pageEndTime = this.GetCurrentRightMostVisibleTime();

                TimeSpan pageTimeSpan = pageEndTime - pageStartTime;
                DateTime newStartTime = pageStartTime - pageTimeSpan;

                double newScrollOffset = this.ConvertTimeToX(newStartTime);
                this.ScrollViewerElement.ScrollToHorizontalOffset(newScrollOffset);
            }
        }

        /// <summary>
        /// At the rightmost offset, once BeforePaging is not canceled, AnchorTime moves forward by
        /// the whole span and the view jumps back to offset 0. Otherwise the current right edge
        /// becomes the new left edge. The edge test uses exact equality of the two doubles.
        /// </summary>
        public void PageRight()
        {
            TimeScaleType barScaleType = TimeScaleType.Weeks;
            if (this.TimeScaleHeaders.Count > 0)
                barScaleType = this.TimeScaleHeaders[0].Type;

            if (this.ScrollViewerElement.HorizontalOffset == this.ScrollViewerElement.ScrollableWidth)
            {
                bool canceled = this.OnBeforePaging(true);
                if (!canceled)
                {
                    this.AnchorTime = this.AnchorTime + (this.ComputedEndTime - this.ComputedStartTime);
                    this.ScrollViewerElement.ScrollToHorizontalOffset(0.0);
                }
                return;
            }
            else
            { 
                DateTime curRightMostTime = this.GetCurrentRightMostVisibleTime();
                double newScrollOffset = this.ConvertTimeToX(curRightMostTime);
                this.ScrollViewerElement.ScrollToHorizontalOffset(newScrollOffset);
            }
        }

        /// <summary>
        /// Sends handlers a BeforePagingEventArgs, typed as CancelEventArgs, so they must cast it
        /// to see the paging direction. Returns whatever Cancel they leave set; with no handlers it
        /// returns false.
        /// </summary>
        protected virtual bool OnBeforePaging(bool pagingRight)
        {
            if (this.BeforePaging != null)
            {
                BeforePagingEventArgs bpe = new BeforePagingEventArgs(pagingRight, false);
                this.BeforePaging(this, bpe);
                return bpe.Cancel;
            }

            return false;
        }

        public event EventHandler<CancelEventArgs> BeforePaging;

        /// <summary>
        /// LayoutUpdated fires after every layout pass, so the visible times are recomputed often,
        /// but ViewportTimeRangeChanged is raised only when one of them actually moved.
        /// </summary>
        private void ScrollViewerElement_LayoutUpdated(object sender, EventArgs e)
        {
            DateTime lastVisualStartTime = this.VisualStartTime;
            DateTime lastVisualEndTime = this.VisualEndTime;

            if (this.ResizeToFit)
            {
                this.VisualStartTime = this.ComputedStartTime;
                this.VisualEndTime = this.ComputedEndTime;
            }
            else
            {
                this.VisualStartTime = this.ConvertXToTime(this.ScrollViewerElement.HorizontalOffset);
                this.VisualEndTime = this.ConvertXToTime(this.ScrollViewerElement.HorizontalOffset + this.ScrollViewerElement.ViewportWidth);
            }

            if ((lastVisualStartTime != this.VisualStartTime) || (lastVisualEndTime != this.VisualEndTime))
                this.OnViewportTimeRangeChanged();
        }

        /// <summary>
        /// Only stored on the chart; no method in this class reads it.
        /// </summary>
        public Visibility TimeScalePagerButtonsVisibility
        {
            get { return (Visibility)GetValue(TimeScalePagerButtonsVisibilityProperty); }
            set { SetValue(TimeScalePagerButtonsVisibilityProperty, value); }
        }

        public static readonly DependencyProperty TimeScalePagerButtonsVisibilityProperty =
            DependencyProperty.Register("TimeScalePagerButtonsVisibility", typeof(Visibility), typeof(GanttChart), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Becomes true after the first arrange in which scrolling was possible, so the view is
        /// scrolled to the anchor only once.
        /// </summary>
        bool adjustedScrollPos = false;

        /// <summary>
        /// ScrollableWidth stays 0 until the content is wider than the viewport, so the one-time
        /// scroll to the anchor waits for the first arrange where it can take effect.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Size retVal = base.ArrangeOverride(finalSize);
            if (!this.adjustedScrollPos && this.ScrollViewerElement.ScrollableWidth != 0)
            {
                this.ScrollToAnchorTime();
                this.adjustedScrollPos = true;
            }

            return retVal;
        }

        #endregion

        #region mouse events
        /// <summary>
        /// Shift plus the wheel scrolls horizontally by 100 pixels per 120-unit notch, using
        /// integer division. A delta of 120 gives -1 * 100 = -100, so wheeling up moves left, and a
        /// delta of 60 rounds to 0, which does not move. Marking the event handled stops the
        /// vertical scroll viewers from also scrolling.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                double currentHOffset = ScrollViewerElement.HorizontalOffset;
                currentHOffset += -e.Delta / 120 * 100;
                this.ScrollViewerElement.ScrollToHorizontalOffset(currentHOffset);

                e.Handled = true;
            }

            base.OnPreviewMouseWheel(e);
        }
        #endregion mouse events

        /// <summary>
        /// Creates new pager-button tooltips so they show the current localized text, and asks the
        /// headers to refresh their own strings; elements that are still null are skipped.
        /// </summary>
        internal void UpdateLocalizedStrings()
        {
            if (this.TimeSpanHeaders != null)
                this.TimeSpanHeaders.UpdateLocalizedStrings();

            if (this.TimeScaleShiftLeftButton != null)
            {
                this.TimeScaleShiftLeftButton.ToolTip =
                    new ToolTip() { Content = global::MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("TimeScaleLeftButtonTooltipString") };
            }

            if (this.TimeScaleShiftRightButton != null)
            {
                this.TimeScaleShiftRightButton.ToolTip =
                    new ToolTip() { Content = global::MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("TimeScaleRightButtonTooltipString") };
            }
        }

    }
}
