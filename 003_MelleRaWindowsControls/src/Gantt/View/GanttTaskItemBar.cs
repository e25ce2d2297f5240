/*
 * Draws one task row of a WPF Gantt chart. Regular tasks are a rectangle with a progress fill, and
 * summary (parent) and milestone items are a polygon; each is placed on a canvas by turning the
 * activity's start and end times into pixel offsets. The constructor and OnApplyTemplateDelayed
 * bind this control to its IActivityView content, the owning GanttTaskItemsControl and the
 * ancestor GanttControl. OnContentChanged installs the cached template. Updates then reach
 * OnRecomputeLocation, which sets CanvasLeft, BarWidth and CompletedWidth. Three template thumbs
 * drive resizing, progress editing and shift/connect tracking, Escape cancels a drag in progress,
 * and Dispose unhooks the handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.ValueConverters;
using System.Diagnostics;
using MelleRa.Windows.Controls.Gantt.UIConverters;
using MelleRa.Windows.Controls.Gantt.Resources;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// These part names match the GetTemplateChild lookups in OnApplyTemplateDelayed, and the code
    /// checks the parts it uses for null, so a template can leave out parts it does not need.
    /// </summary>
    [TemplatePart(Name = "BarRectangle", Type = typeof(Rectangle))]
    [TemplatePart(Name = "BarPolygon", Type = typeof(Polygon))]
    [TemplatePart(Name = "ProgressRect", Type = typeof(Rectangle))]
    [TemplatePart(Name = "ResizeCueBorder", Type = typeof(Border))]
    [TemplatePart(Name = "TaskResizeThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "ProgressPercentResizeThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "DepConnectorThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "ConnectorCueLine", Type = typeof(Line))]
    [TemplatePart(Name = "TaskTooltip", Type = typeof(ToolTip))]
    [TemplatePart(Name = "BrowseToTaskCueLeft", Type = typeof(Button))]
    [TemplatePart(Name = "BrowseToTaskCueRight", Type = typeof(Button))]

    public class GanttTaskItemBar : GanttChartViewItemBase, IUIUpdateable, IDisposable
    {
        /// <summary>
        /// Most bindings use RelativeSource Self with paths that start at ActivityView, so they
        /// only give values once OnContentChanged sets ActivityView. Several bindings feed one
        /// another: Height drives TaskItemHeight, which drives both margins, and HighlightChanged
        /// drives IsHighlighted, which drives HighlightEffect.
        /// </summary>
        public GanttTaskItemBar(GanttTaskItemsControl parent)
            : base(parent)
        {
            // The default style is looked up by this type, so the theme's template for
            // GanttTaskItemBar applies unless a style overrides it.
            this.DefaultStyleKey = typeof(GanttTaskItemBar);
            // Exposes this instance through a dependency property so that template bindings can
            // reach the control itself through the Self path.
            Self = this;
            _parent = parent;

            // Default milestone diamond, 14 by 14 with its centre at (7,7). OnRecomputeLocation
            // sets CanvasLeft to x - 7 for milestones, so a milestone at x = 100 spans 93 to 107
            // and is centred on its time. UpdateColors can replace these points with
            // TaskSpecificLook.MilestonePoints.
            PointCollection milestonePoints = new PointCollection();
            milestonePoints.Add(new Point(0, 7));
            milestonePoints.Add(new Point(7, 0));
            milestonePoints.Add(new Point(14, 7));
            milestonePoints.Add(new Point(7, 14));
            ResolvedMilestonePoints = milestonePoints;

            this.Focusable = false;
            // Both template bindings read from GC. OnRecomputeLocation clears them and calls these
            // helpers again whenever GC holds a template of that kind.
            SetTaskBarAdornerTemplateBinding();
            SetTaskBarBackgroundTemplateBinding();

            // StartTime, EndTime and ProgressPercent feed OnBoundPropertyChanged, which refreshes
            // ProgressEndTime when any of them changes.
            Binding startTimeBinding = new Binding("ActivityView.Activity.StartTime");
            startTimeBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            this.SetBinding(StartTimeProperty, startTimeBinding);

            Binding endTimeBinding = new Binding("ActivityView.Activity.EndTime");
            endTimeBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            this.SetBinding(EndTimeProperty, endTimeBinding);

            Binding effortBinding = new Binding("ActivityView.Activity.Effort");
            effortBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            this.SetBinding(EffortProperty, effortBinding);

            // IsParent and IsMilestone choose between the rectangle and the polygon in
            // OnRecomputeLocation and between the task fill and the summary fill in UpdateColors.
            Binding isParentBinding = new Binding("ActivityView.IsParent");
            isParentBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            this.SetBinding(IsParentProperty, isParentBinding);

            // The indicator depends on the row's IsExpanded state, mapped through
            // ReverseBoolToVisibilityConverter. A change also goes to PropertyChangedCallback.
            Binding collapsedIndicatorBinding = new Binding("ActivityView.IsExpanded");
            collapsedIndicatorBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            collapsedIndicatorBinding.Converter = new ReverseBoolToVisibilityConverter();
            this.SetBinding(CollapsedIndicatorVisibilityProperty, collapsedIndicatorBinding);

            Binding isMilestoneBinding = new Binding("ActivityView.Activity.IsMilestone");
            isMilestoneBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            this.SetBinding(IsMilestoneProperty, isMilestoneBinding);

            Binding isRegularTaskBinding = new Binding("ActivityView.IsRegularTask");
            isRegularTaskBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            this.SetBinding(IsRegularTaskProperty, isRegularTaskBinding);

            Binding progressPercentBinding = new Binding("ActivityView.Activity.ProgressPercent");
            progressPercentBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            this.SetBinding(ProgressPercentProperty, progressPercentBinding);

            // The converter turns the activity's assignment list into display text.
            // OnApplyTemplateDelayed collapses the ResourceNameText element when the chart's
            // ShowAssignedResourcesText is false.
            Binding resourceTextBinding = new Binding("ActivityView.Activity.Assignments");
            resourceTextBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            resourceTextBinding.Converter = new ResourcesToTextConverter();
            this.SetBinding(ResourceTextProperty, resourceTextBinding);

            this.HorizontalAlignment = HorizontalAlignment.Left;

            // Row height flows in two steps: the control's Height becomes TaskItemHeight through
            // the converter, and TaskItemHeight then feeds both bar margins below and the polygon
            // and thumb sizes in OnRecomputeLocation.
            Binding taskItemHeightBinding = new Binding("Height");
            taskItemHeightBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            taskItemHeightBinding.Converter = new RendererHeightToListViewItemHeightConverter();
            this.SetBinding(TaskItemHeightProperty, taskItemHeightBinding);

            Binding resolvedBarMarginBinding = new Binding("TaskItemHeight");
            resolvedBarMarginBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            resolvedBarMarginBinding.Converter = new TaskItemHeightToResolvedBarMarginConverter(this);
            this.SetBinding(ResolvedBarMarginProperty, resolvedBarMarginBinding);

            Binding progressBarMarginBinding = new Binding("TaskItemHeight");
            progressBarMarginBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            progressBarMarginBinding.Converter = new TaskItemHeightToCompletedMarginConverter();
            this.SetBinding(ProgressBarMarginProperty, progressBarMarginBinding);

            // The value of HighlightChanged carries no meaning. Each flip of it, on mouse enter or
            // leave, on drags, or when a related item's highlight changes, makes this binding run
            // again. The converter holds this bar, so it can read the bar's current state and work
            // out IsHighlighted.
            Binding isHighlightedBinding = new Binding("HighlightChanged");
            isHighlightedBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            isHighlightedBinding.Converter = new HighlightChangedToBoolConverter(this);
            this.SetBinding(IsHighlightedProperty, isHighlightedBinding);

            Binding highlightEffectBinding = new Binding("IsHighlighted");
            highlightEffectBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            highlightEffectBinding.Converter = new BoolToHighlightEffectConverter();
            this.SetBinding(HighlightEffectProperty, highlightEffectBinding);

            // When ActivityView reports that a related item is highlighted,
            // IsRelatedItemHighlightedChanged flips HighlightChanged, so this bar's highlight is
            // worked out again.
            Binding relatedItemHighlightedBinding = new Binding("ActivityView.IsRelatedItemHighlighted");
            relatedItemHighlightedBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            this.SetBinding(IsRelatedItemHighlightedProperty, relatedItemHighlightedBinding);

            // ViewWidth follows the chart's visible width. OnRecomputeLocation uses it to skip
            // bars that start to its right, GetShiftRectBounds uses it to stretch the cue border,
            // and a bottom border added by AddBottomBorder takes it as its width.
            Binding viewWidthBinding = new Binding("ViewWidth");
            viewWidthBinding.Source = this.GanttChart;
            this.SetBinding(ViewWidthProperty, viewWidthBinding);

            // The browse cue templates come from GC. A change to the left template, like one to
            // the background template, reruns the cue logic through BroseToCueTemplateChanged.
            Binding cueLeftTemplateBinding = new Binding("TaskBarBrowseToCueLeftTemplate");
            cueLeftTemplateBinding.Source = GC;
            this.SetBinding(TaskBarBrowseToCueLeftTemplateProperty, cueLeftTemplateBinding);

            Binding cueRightTemplateBinding = new Binding("TaskBarBrowseToCueRightTemplate");
            cueRightTemplateBinding.Source = GC;
            this.SetBinding(TaskBarBrowseToCueRightTemplateProperty, cueRightTemplateBinding);

            // Clicking anywhere on the bar selects its ActivityView in GC. OnApplyTemplateDelayed
            // hooks the same handler on each thumb.
            this.MouseLeftButtonDown += Common_MouseLeftButtonDown;
            // Keeps the browse cues in line with scrolling. The chart's event holds a reference to
            // this bar until Dispose removes the handler.
            this.GanttChart.ViewportTimeRangeChanged += GanttChart_ViewportTimeRangeChanged;
        }

        /// <summary>
        /// Removes the handlers that the constructor and OnApplyTemplateDelayed attach. Each
        /// template part is checked for null because Dispose can run on a bar whose template was
        /// never applied.
        /// </summary>
        public void Dispose()
        {
            this.MouseLeftButtonDown -= Common_MouseLeftButtonDown;
            // GanttChart is checked here because Dispose can run after the bar is no longer inside
            // a chart. The constructor assumed it was present.
            if (this.GanttChart != null)
                this.GanttChart.ViewportTimeRangeChanged -= GanttChart_ViewportTimeRangeChanged;

            if (TaskResizeThumb != null)
            {
                TaskResizeThumb.DragStarted -= TaskResizeThumb_DragStarted;
                TaskResizeThumb.DragDelta -= TaskResizeThumb_DragDelta;
                TaskResizeThumb.DragCompleted -= TaskResizeThumb_DragCompleted;
                TaskResizeThumb.MouseLeftButtonDown -= Common_MouseLeftButtonDown;
            }
            if (ProgressPercentResizeThumb != null)
            {
                ProgressPercentResizeThumb.DragStarted -= ProgressPercentResizeThumb_DragStarted;
                ProgressPercentResizeThumb.DragDelta -= ProgressPercentResizeThumb_DragDelta;
                ProgressPercentResizeThumb.DragCompleted -= ProgressPercentResizeThumb_DragCompleted;
                ProgressPercentResizeThumb.MouseLeftButtonDown -= Common_MouseLeftButtonDown;
            }
            if (DepConnectorThumb != null)
            {
                DepConnectorThumb.DragStarted -= DepConnectorThumb_DragStarted;
                DepConnectorThumb.DragDelta -= DepConnectorThumb_DragDelta;
                DepConnectorThumb.DragCompleted -= DepConnectorThumb_DragCompleted;
                DepConnectorThumb.MouseLeftButtonDown -= Common_MouseLeftButtonDown;
            }
            if (BrowseToTaskCueLeft != null)
                BrowseToTaskCueLeft.Click -= BrowseToTaskCue_Click;
            if (BrowseToTaskCueRight != null)
                BrowseToTaskCueRight.Click -= BrowseToTaskCue_Click;
        }

        /// <summary>
        /// A template waiting for content. OnContentChanged copies it into Template once an
        /// IActivityView arrives, then resets it to null, so each cached value is applied once. If
        /// it is null at that moment, Template becomes null.
        /// </summary>
        public static readonly DependencyProperty CachedControlTemplateProperty =
             DependencyProperty.Register("CachedControlTemplate", typeof(ControlTemplate), typeof(GanttTaskItemBar), new PropertyMetadata(null));

        public ControlTemplate CachedControlTemplate
        {
            get { return (ControlTemplate)GetValue(CachedControlTemplateProperty); }
            set { SetValue(CachedControlTemplateProperty, value); }
        }
        /// <summary>
        /// Width of the chart view, bound from GanttChart. A change also runs
        /// PropertyChangedCallback.
        /// </summary>
        public static readonly DependencyProperty ViewWidthProperty =
            DependencyProperty.Register("ViewWidth", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata((double)0,PropertyChangedCallback));
        public double ViewWidth
        {
            get { return (double)GetValue(ViewWidthProperty); }
            set { SetValue(ViewWidthProperty, value); }
        }
        /// <summary>
        /// Bound from ActivityView in OnApplyTemplateDelayed, together with SelectionFill below,
        /// for the template to draw the selection look.
        /// </summary>
        public static readonly DependencyProperty SelectionFillOpacityProperty =
            DependencyProperty.Register("SelectionFillOpacity", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata((double)0));
        public double SelectionFillOpacity
        {
            get { return (double)GetValue(SelectionFillOpacityProperty); }
            set { SetValue(SelectionFillOpacityProperty, value); }
        }

        public static readonly DependencyProperty SelectionFillProperty =
            DependencyProperty.Register("SelectionFill", typeof(Brush), typeof(GanttTaskItemBar), new PropertyMetadata(null));
        public Brush SelectionFill
        {
            get { return (Brush)GetValue(SelectionFillProperty); }
            set { SetValue(SelectionFillProperty, value); }
        }
        /// <summary>
        /// Per-item look from the base class's colour binding; the base class finds this property
        /// through GetItemSpecificLookProperty. Any brush or point set that it provides takes
        /// precedence over the defaults in UpdateColors.
        /// </summary>
        private static readonly DependencyProperty TaskSpecificLookProperty =
            DependencyProperty.Register("TaskSpecificLook", typeof(TaskSpecificLook), typeof(GanttTaskItemBar), new PropertyMetadata(null,ItemSpecificColorsChanged));
        protected TaskSpecificLook TaskSpecificLook
        {
            get { return (TaskSpecificLook)GetValue(TaskSpecificLookProperty); }
            set { SetValue(TaskSpecificLookProperty, value); }
        }
        private static readonly Size PopupSize = new Size(250,50);

        /// <summary>
        /// The activity, not the view wrapper, is the source of the per-item colour binding.
        /// Without an ActivityView there is no source, so the binding gives nothing.
        /// </summary>
        protected override object GetDataSourceForColorBinding()
        {
            if (ActivityView == null) return null;
            return ActivityView.Activity;
        }

        /// <summary>
        /// The converter also receives the activity as its parameter, so it can choose colours from
        /// the activity's own data.
        /// </summary>
        protected override object GetConverterParamForColorBinding()
        {
            if (ActivityView == null) return null;
            return ActivityView.Activity;
        }

        /// <summary>
        /// Tells the base class which dependency property receives the per-item look, that is, the
        /// private TaskSpecificLookProperty above.
        /// </summary>
        protected override DependencyProperty GetItemSpecificLookProperty()
        {
            return TaskSpecificLookProperty;
        }

        #region Default bar appearance property

        /// <summary>
        /// Default task fill, bound from the parent items control in OnApplyTemplateDelayed. A
        /// change goes to DefaultColorsChanged.
        /// </summary>
        public static readonly DependencyProperty TaskItemBarFillProperty =
            DependencyProperty.Register("TaskItemBarFill", typeof(Brush), typeof(GanttTaskItemBar), new PropertyMetadata(null, DefaultColorsChanged));
        public Brush TaskItemBarFill
        {
            get { return (Brush)GetValue(TaskItemBarFillProperty); }
            set { SetValue(TaskItemBarFillProperty, value); }
        }

        /// <summary>
        /// Registered without a change callback, so ResolvedBarFill takes a new value when
        /// UpdateColors next runs, for example when IsParent or IsMilestone changes.
        /// </summary>
        public static readonly DependencyProperty SummaryItemBarFillProperty =
            DependencyProperty.Register("SummaryItemBarFill", typeof(Brush), typeof(GanttTaskItemBar), new PropertyMetadata(null));
        public Brush SummaryItemBarFill
        {
            get { return (Brush)GetValue(SummaryItemBarFillProperty); }
            set { SetValue(SummaryItemBarFillProperty, value); }
        }

        #region resolved bar fill / progress fill

        /// <summary>
        /// backing prop to TaskItemBarFill
        /// </summary>
        public static readonly DependencyProperty ResolvedBarFillProperty =
            DependencyProperty.Register("ResolvedBarFill", typeof(Brush), typeof(GanttTaskItemBar), new PropertyMetadata(null));


        /// <summary>
        /// Output of UpdateColors. The per-item TaskItemBarFill wins; otherwise parents and
        /// milestones use SummaryItemBarFill and other items use TaskItemBarFill.
        /// </summary>
        public Brush ResolvedBarFill
        {
            get { return (Brush)GetValue(ResolvedBarFillProperty); }
            set { SetValue(ResolvedBarFillProperty, value); }
        }
        /// <summary>
        /// backing prop to TaskItemBarFill
        /// </summary>
        public static readonly DependencyProperty ResolvedProgressFillProperty =
            DependencyProperty.Register("ResolvedProgressFill", typeof(Brush), typeof(GanttTaskItemBar), new PropertyMetadata(null));

        /// <summary>
        /// Output of UpdateColors: the per-item TaskItemProgressFill if set, else
        /// TaskItemProgressFill.
        /// </summary>
        public Brush ResolvedProgressFill
        {
            get { return (Brush)GetValue(ResolvedProgressFillProperty); }
            set { SetValue(ResolvedProgressFillProperty, value); }
        }
        #endregion
        /// <summary>
        /// Default progress fill, bound from the parent items control. A change goes to
        /// DefaultColorsChanged.
        /// </summary>
        public static readonly DependencyProperty TaskItemProgressFillProperty =
              DependencyProperty.Register("TaskItemProgressFill", typeof(Brush), typeof(GanttTaskItemBar), new PropertyMetadata(null, DefaultColorsChanged));
        public Brush TaskItemProgressFill
        {
            get { return (Brush)GetValue(TaskItemProgressFillProperty); }
            set { SetValue(TaskItemProgressFillProperty, value); }
        }
        #endregion

        #region Bar Templates

        /// <summary>
        /// Bound to GC's adorner template. OnRecomputeLocation rebinds it when GC holds a value.
        /// </summary>
        public static readonly DependencyProperty TaskBarAdornerTemplateProperty =
            DependencyProperty.Register("TaskBarAdornerTemplate", typeof(ControlTemplate), typeof(GanttTaskItemBar), new PropertyMetadata(null));
        public ControlTemplate TaskBarAdornerTemplate
        {
            get { return (ControlTemplate)GetValue(TaskBarAdornerTemplateProperty); }
            set { SetValue(TaskBarAdornerTemplateProperty, value); }
        }

        /// <summary>
        /// Binds TaskBarAdornerTemplate to GC's TaskBarAdornerTemplate. It is called from the
        /// constructor and again after ClearValue in OnRecomputeLocation.
        /// </summary>
        private void SetTaskBarAdornerTemplateBinding()
        {
            Binding adornerTemplateBinding = new Binding("TaskBarAdornerTemplate");
            adornerTemplateBinding.Source = GC;
            SetBinding(TaskBarAdornerTemplateProperty, adornerTemplateBinding);
        }

        private void SetTaskBarBackgroundTemplateBinding()
        {
            Binding backgroundTemplateBinding = new Binding("TaskBarBackgroundTemplate");
            backgroundTemplateBinding.Source = GC;
            SetBinding(TaskBarBackgroundTemplateProperty, backgroundTemplateBinding);
        }

        /// <summary>
        /// Uses the metadata constructor that takes only a callback, so the default is null. Each
        /// change reruns the browse cue update through BroseToCueTemplateChanged.
        /// </summary>
        public static readonly DependencyProperty TaskBarBackgroundTemplateProperty =
            DependencyProperty.Register("TaskBarBackgroundTemplate", typeof(ControlTemplate), typeof(GanttTaskItemBar), new PropertyMetadata(BroseToCueTemplateChanged));
        public ControlTemplate TaskBarBackgroundTemplate
        {
            get { return (ControlTemplate)GetValue(TaskBarBackgroundTemplateProperty); }
            set { SetValue(TaskBarBackgroundTemplateProperty, value); }
        }
        /// <summary>
        /// The left cue shows only while this template is non-null, so a template change reruns the
        /// cue visibility logic.
        /// </summary>
        public static readonly DependencyProperty TaskBarBrowseToCueLeftTemplateProperty =
            DependencyProperty.Register("TaskBarBrowseToCueLeftTemplate", typeof(ControlTemplate), typeof(GanttTaskItemBar), new PropertyMetadata(BroseToCueTemplateChanged));
        public ControlTemplate TaskBarBrowseToCueLeftTemplate
        {
            get { return (ControlTemplate)GetValue(TaskBarBrowseToCueLeftTemplateProperty); }
            set { SetValue(TaskBarBrowseToCueLeftTemplateProperty, value); }
        }
        /// <summary>
        /// Reuses the viewport handler with a null sender, which refreshes cue visibility and the
        /// cue positions from the chart's current scroll offset.
        /// </summary>
        private static void BroseToCueTemplateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((GanttTaskItemBar)sender).GanttChart_ViewportTimeRangeChanged(null, EventArgs.Empty);
        }

        /// <summary>
        /// Registered without a callback. A new right template affects the right cue the next time
        /// the viewport changes or OnRecomputeLocation runs.
        /// </summary>
        public static readonly DependencyProperty TaskBarBrowseToCueRightTemplateProperty =
            DependencyProperty.Register("TaskBarBrowseToCueRightTemplate", typeof(ControlTemplate), typeof(GanttTaskItemBar), new PropertyMetadata(null));
        public ControlTemplate TaskBarBrowseToCueRightTemplate
        {
            get { return (ControlTemplate)GetValue(TaskBarBrowseToCueRightTemplateProperty); }
            set { SetValue(TaskBarBrowseToCueRightTemplateProperty, value); }
        }

        #endregion

        #region Edit related properties

        /// <summary>
        /// All six read-only flags share ReadOnlyStateChangedCallback, so a change to any of them
        /// re-enables or disables the thumbs at once.
        /// </summary>
        public static readonly DependencyProperty IsDepLinesReadOnlyProperty =
            DependencyProperty.Register("IsDepLinesReadOnly", typeof(bool), typeof(GanttTaskItemBar), new PropertyMetadata(false, ReadOnlyStateChangedCallback));

        public bool IsDepLinesReadOnly
        {
            get { return (bool)GetValue(IsDepLinesReadOnlyProperty); }
            set { SetValue(IsDepLinesReadOnlyProperty, value); }
        }

        public bool IsEffortReadOnly
        {
            get { return (bool)GetValue(IsEffortReadOnlyProperty); }
            set { SetValue(IsEffortReadOnlyProperty, value); }
        }

        /// <summary>
        /// Unlike the other flags, which OnApplyTemplateDelayed binds to the parent items control,
        /// this per-task flag is bound to ActivityView.IsReadOnly.
        /// </summary>
        public bool IsTaskReadOnly
        {
            get { return (bool)GetValue(IsTaskReadOnlyProperty); }
            set { SetValue(IsTaskReadOnlyProperty, value); }
        }

        public bool IsProgressPercentReadOnly
        {
            get { return (bool)GetValue(IsProgressPercentReadOnlyProperty); }
            set { SetValue(IsProgressPercentReadOnlyProperty, value); }
        }

        public bool IsStartTimesReadOnly
        {
            get { return (bool)GetValue(IsStartTimesReadOnlyProperty); }
            set { SetValue(IsStartTimesReadOnlyProperty, value); }
        }

        /// <summary>
        /// Bound to the parent items control. When true, it disables all three thumbs whatever the
        /// other flags say.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty IsEffortReadOnlyProperty =
            DependencyProperty.Register("IsEffortReadOnly", typeof(bool), typeof(GanttTaskItemBar), new PropertyMetadata(false, ReadOnlyStateChangedCallback));

        public static readonly DependencyProperty IsTaskReadOnlyProperty =
            DependencyProperty.Register("IsTaskReadOnly", typeof(bool), typeof(GanttTaskItemBar), new PropertyMetadata(false, ReadOnlyStateChangedCallback));

        public static readonly DependencyProperty IsProgressPercentReadOnlyProperty =
            DependencyProperty.Register("IsProgressPercentReadOnly", typeof(bool), typeof(GanttTaskItemBar), new PropertyMetadata(false, ReadOnlyStateChangedCallback));

        public static readonly DependencyProperty IsStartTimesReadOnlyProperty =
            DependencyProperty.Register("IsStartTimesReadOnly", typeof(bool), typeof(GanttTaskItemBar), new PropertyMetadata(false, ReadOnlyStateChangedCallback));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(GanttTaskItemBar), new PropertyMetadata(false, ReadOnlyStateChangedCallback));

        /// <summary>
        /// Stays false until OnActivityViewVisualized runs SetupAndUpdateProgressPercent. Until
        /// then, UpdateProgressPercent does not read the activity's ProgressEndTime.
        /// </summary>
        bool ppSetup = false;

        private static void ReadOnlyStateChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            GanttTaskItemBar gtib = sender as GanttTaskItemBar;
            gtib.UpdateThumbsReadOnlyStates();
        }

        /// <summary>
        /// Works out each thumb's IsEnabled from the flags. It does nothing for thumbs that are
        /// still null, which is why OnApplyTemplateDelayed calls it again after fetching the parts.
        /// </summary>
        private void UpdateThumbsReadOnlyStates()
        {
            // The progress thumb needs global, task and progress editing all allowed.
            if (ProgressPercentResizeThumb != null)
                ProgressPercentResizeThumb.IsEnabled =
                    !IsReadOnly && !IsTaskReadOnly && !IsProgressPercentReadOnly;

            // The resize thumb is governed by the effort flag instead of the start-time flag,
            // because resizing changes duration and not start.
            if (TaskResizeThumb != null)
                TaskResizeThumb.IsEnabled =
                    !IsReadOnly && !IsTaskReadOnly && !IsEffortReadOnly;

            // The connector thumb serves two modes, shifting start times and drawing dependency
            // lines, so it stays enabled if either is allowed. For example, IsStartTimesReadOnly =
            // true with IsDepLinesReadOnly = false still enables it.
            if (DepConnectorThumb != null)
                DepConnectorThumb.IsEnabled =
                    !IsReadOnly && !IsTaskReadOnly && (!IsStartTimesReadOnly || !IsDepLinesReadOnly);
        }
        #endregion

        #region override the mouse events to provide the highlight effect
        public static readonly DependencyProperty HighlightEffectProperty =
            DependencyProperty.Register("HighlightEffect", typeof(Effect), typeof(GanttTaskItemBar), new PropertyMetadata(null));
        public Effect HighlightEffect
        {
            get { return (Effect)GetValue(HighlightEffectProperty); }
            set { SetValue(HighlightEffectProperty, value); }
        }
        /// <summary>
        /// Private setter; the constructor sets it to this instance once.
        /// </summary>
        public static readonly DependencyProperty SelfProperty =
            DependencyProperty.Register("Self", typeof(GanttTaskItemBar), typeof(GanttTaskItemBar), new PropertyMetadata(null));
        public GanttTaskItemBar Self
        {
            get { return (GanttTaskItemBar)GetValue(SelfProperty); }
            private set { SetValue(SelfProperty, value); }
        }
        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(GanttTaskItemBar), new PropertyMetadata(false));

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }
        public static readonly DependencyProperty IsRelatedItemHighlightedProperty =
           DependencyProperty.Register("IsRelatedItemHighlighted", typeof(bool), typeof(GanttTaskItemBar), new UIPropertyMetadata(false, IsRelatedItemHighlightedChanged));
        public bool IsRelatedItemHighlighted
        {
            get { return (bool)GetValue(IsRelatedItemHighlightedProperty); }
            set { SetValue(IsRelatedItemHighlightedProperty, value); }
        }
        /// <summary>
        /// Flips HighlightChanged so the IsHighlighted binding runs its converter again.
        /// </summary>
        private static void IsRelatedItemHighlightedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GanttTaskItemBar)d).HighlightChanged = !((GanttTaskItemBar)d).HighlightChanged;
        }
        /// <summary>
        /// A toggle used only to make bindings run again; its default of true has no meaning of its
        /// own.
        /// </summary>
        public static readonly DependencyProperty HighlightChangedProperty =
           DependencyProperty.Register("HighlightChanged", typeof(bool), typeof(GanttTaskItemBar), new PropertyMetadata(true));
        public bool HighlightChanged
        {
            get { return (bool)GetValue(HighlightChangedProperty); }
            set { SetValue(HighlightChangedProperty, value); }
        }

        /// <summary>
        /// True between OnMouseEnter and OnMouseLeave.
        /// </summary>
        internal bool _mouseHover = false;
        /// <summary>
        /// processDown is set by any mouse move over the bar, and a right-button press converts it
        /// into processUp before clearing it.
        /// </summary>
        private bool processDown = false;
        private bool processUp = false;

        /// <summary>
        /// Marks the view as highlighted and flips HighlightChanged, so the IsHighlighted converter
        /// runs again with the new hover state.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            _mouseHover = true;
            base.OnMouseEnter(e);
            if (ActivityView != null)
                ActivityView.IsHighlighted = true;
            HighlightChanged = !HighlightChanged;
            // The tooltip content binding gets no change notice, so it is re-read on each hover to
            // show current activity values. This is skipped while a shift or connect is being
            // tracked.
            if (!ShiftAndConnectionTracker.Global.IsTracking && TaskTooltip != null)
            {
                BindingExpression tooltipContentExpression = TaskTooltip.GetBindingExpression(ContentControl.ContentProperty);
                if (tooltipContentExpression != null)
                    tooltipContentExpression.UpdateTarget();
            }
        }

        /// <summary>
        /// Mirrors OnMouseEnter: clears the hover and view highlight, and flips HighlightChanged
        /// again so the converter runs once more.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            _mouseHover = false;
            base.OnMouseLeave(e);
            if (ActivityView != null)
                ActivityView.IsHighlighted = false;
            HighlightChanged = !HighlightChanged;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Records that the mouse moved over the bar since the last right-button press.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            processDown = true;
            base.OnMouseMove(e);
        }

        /// <summary>
        /// A right press that follows a move sets processUp.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                if (processDown)
                    processUp = true;
                // Marked handled before the base call, so ancestors further up the route do not
                // process this right-button press.
                e.Handled = true;
                base.OnMouseRightButtonDown(e);
            }
            finally
            {
                // Cleared in finally, so the next right press only sees moves made after this one.
                processDown = false;
            }
        }
        #endregion

        #region Display members
        /// <summary>
        /// Default Collapsed. The constructor binds it to the inverse of ActivityView.IsExpanded.
        /// </summary>
        public static readonly DependencyProperty CollapsedIndicatorVisibilityProperty =
            DependencyProperty.Register("CollapsedIndicatorVisibility", typeof(Visibility), typeof(GanttTaskItemBar), new PropertyMetadata(Visibility.Collapsed, PropertyChangedCallback));
        public System.Windows.Visibility CollapsedIndicatorVisibility
        {
            get { return (System.Windows.Visibility)GetValue(CollapsedIndicatorVisibilityProperty); }
            set { SetValue(CollapsedIndicatorVisibilityProperty, value); }
        }
        /// <summary>
        /// True for summary rows. OnRecomputeLocation then draws the polygon with ParentItemPoints
        /// and adds 14 px of overhang.
        /// </summary>
        public static readonly DependencyProperty IsParentProperty =
            DependencyProperty.Register("IsParent", typeof(bool), typeof(GanttTaskItemBar), new PropertyMetadata(false, PropertyChangedCallback));
        public bool IsParent
        {
            get { return (bool)GetValue(IsParentProperty); }
            set { SetValue(IsParentProperty, value); }
        }
        public static readonly DependencyProperty IsMilestoneProperty =
            DependencyProperty.Register("IsMilestone", typeof(bool), typeof(GanttTaskItemBar), new PropertyMetadata(false, PropertyChangedCallback));
        public bool IsMilestone
        {
            get { return (bool)GetValue(IsMilestoneProperty); }
            set { SetValue(IsMilestoneProperty, value); }
        }
        /// <summary>
        /// Defaults to true and is bound from ActivityView.IsRegularTask.
        /// </summary>
        public static readonly DependencyProperty IsRegularTaskProperty =
            DependencyProperty.Register("IsRegularTask", typeof(bool), typeof(GanttTaskItemBar), new PropertyMetadata(true, PropertyChangedCallback));
        public bool IsRegularTask
        {
            get { return (bool)GetValue(IsRegularTaskProperty); }
            set { SetValue(IsRegularTaskProperty, value); }
        }
        public static readonly DependencyProperty EffortProperty =
            DependencyProperty.Register("Effort", typeof(TimeSpan), typeof(GanttTaskItemBar), new PropertyMetadata(TimeSpan.Zero, PropertyChangedCallback));
        /// <summary>
        /// Percent on a 0–100 scale. OnRecomputeLocation takes OriginalWidth * ProgressPercent /
        /// 100 as the completed width.
        /// </summary>
        public static readonly DependencyProperty ProgressPercentProperty =
            DependencyProperty.Register("ProgressPercent", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata(0d, PropertyChangedCallback));

        public System.TimeSpan Effort
        {
            get { return (TimeSpan)GetValue(EffortProperty); }
            set { SetValue(EffortProperty, value); }
        }
        public double ProgressPercent
        {
            get { return (double)GetValue(ProgressPercentProperty); }
            set { SetValue(ProgressPercentProperty, value); }

        }
        /// <summary>
        /// Shared by every bar because the field is static.
        /// </summary>
        static double marginForBars = 2;
        public static double MarginForBars
        {
            get { return marginForBars; }
            set
            {
                // Negative values are ignored and the previous margin is kept.
                if (value < 0) return;
                marginForBars = value;
            }

        }
        /// <summary>
        /// The default keeps 2 px above and below. The constructor's binding replaces it with a
        /// value the converter works out from TaskItemHeight.
        /// </summary>
        public static readonly DependencyProperty ResolvedBarMarginProperty = DependencyProperty.Register("ResolvedBarMargin", typeof(Thickness), typeof(GanttTaskItemBar), new PropertyMetadata(new Thickness(0, 2, 0, 2)));
        public Thickness ResolvedBarMargin
        {
            get { return (Thickness)GetValue(ResolvedBarMarginProperty); }
            set { SetValue(ResolvedBarMarginProperty, value); }
        }
        /// <summary>
        /// Row height after RendererHeightToListViewItemHeightConverter. It gives the height of the
        /// parent polygon's tips and sets DepConnectorThumbHeight.
        /// </summary>
        public static readonly DependencyProperty TaskItemHeightProperty = DependencyProperty.Register("TaskItemHeight", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata((double)0));
        public double TaskItemHeight
        {
            get { return (double)GetValue(TaskItemHeightProperty); }
            set { SetValue(TaskItemHeightProperty, value); }
        }

        /// <summary>
        /// Completed width in unclipped bar terms, OriginalWidth * ProgressPercent / 100. The
        /// progress drag uses it so that the new percent is measured against OriginalWidth and not
        /// against the possibly clipped BarWidth.
        /// </summary>
        double originalCompletedWidth;
        public double OriginalCompletedWidth
        {
            get { return originalCompletedWidth; }
            private set { originalCompletedWidth = value; }
        }
        /// <summary>
        /// Visible completed width, set to OriginalCompletedWidth minus the amount the bar's left
        /// edge moved right of OriginalLeft, and never below 0.
        /// </summary>
        public static readonly DependencyProperty CompletedWidthProperty = DependencyProperty.Register("CompletedWidth", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata((double)0));
        public double CompletedWidth
        {
            get { return (double)GetValue(CompletedWidthProperty); }
            set { SetValue(CompletedWidthProperty, value); }
        }
        /// <summary>
        /// Private setter. For regular and parent items it is the pixel span of the bar's times;
        /// for milestones it is fixed at 14.
        /// </summary>
        public static readonly DependencyProperty BarWidthProperty = DependencyProperty.Register("BarWidth", typeof(double), typeof(GanttTaskItemBar), new UIPropertyMetadata((double)0));
        public double BarWidth
        {
            get { return (double)GetValue(BarWidthProperty); }
            private set { SetValue(BarWidthProperty, value); }
        }
        public static readonly DependencyProperty ResourceTextProperty = DependencyProperty.Register("ResourceText", typeof(string), typeof(GanttTaskItemBar), new PropertyMetadata(string.Empty));
        public string ResourceText
        {
            get { return (string)GetValue(ResourceTextProperty); }
            set { SetValue(ResourceTextProperty, value); }
        }
        /// <summary>
        /// Collapsed while the bar lies wholly outside 0..ViewWidth, and Visible otherwise.
        /// </summary>
        public static readonly DependencyProperty ContentVisibilityProperty = DependencyProperty.Register("ContentVisibility", typeof(Visibility), typeof(GanttTaskItemBar), new PropertyMetadata(Visibility.Visible));
        public Visibility ContentVisibility
        {
            get { return (Visibility)GetValue(ContentVisibilityProperty); }
            set { SetValue(ContentVisibilityProperty, value); }
        }
        public static readonly DependencyProperty CanvasRightProperty = DependencyProperty.Register("CanvasRight", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata((double)0));
        public double CanvasRight
        {
            get { return (double)GetValue(CanvasRightProperty); }
            set { SetValue(CanvasRightProperty, value); }
        }
        /// <summary>
        /// Left of the drawn shape. It equals x for rectangles and x - 7 for polygons, so the 14 px
        /// polygon overhang is shared 7 px on each side.
        /// </summary>
        public static readonly DependencyProperty CanvasLeftProperty = DependencyProperty.Register("CanvasLeft", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata((double)0));
        public double CanvasLeft
        {
            get { return (double)GetValue(CanvasLeftProperty); }
            set { SetValue(CanvasLeftProperty, value); }
        }
        /// <summary>
        /// Pixel x of StartTime measured from ViewStartTime, before any render-time adjustment.
        /// GetShiftRectBounds compares CanvasLeft with it.
        /// </summary>
        double originalLeft;
        public double OriginalLeft
        {
            get { return originalLeft; }
             private set { originalLeft = value; }
        }
        /// <summary>
        /// Pixel width from StartTime to EndTime before adjustment. It is the denominator for the
        /// progress percent in the progress drag.
        /// </summary>
        double originalWidth;
        public double OriginalWidth
        {
            get { return originalWidth; }
            private set { originalWidth = value; }
        }
        /// <summary>
        /// Set with CueBorderWidth by InitCueBorderBounds from GetShiftRectBounds.
        /// </summary>
        public static readonly DependencyProperty CueBorderCanvasLeftProperty = DependencyProperty.Register("CueBorderCanvasLeft", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata((double)0));
        public double CueBorderCanvasLeft
        {
            get { return (double)GetValue(CueBorderCanvasLeftProperty); }
            set { SetValue(CueBorderCanvasLeftProperty, value); }
        }
        public static readonly DependencyProperty CueBorderWidthProperty = DependencyProperty.Register("CueBorderWidth", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata((double)0));
        public double CueBorderWidth
        {
            get { return (double)GetValue(CueBorderWidthProperty); }
            set { SetValue(CueBorderWidthProperty, value); }
        }
        /// <summary>
        /// Set from Content in OnContentChanged. Each RelativeSource Self binding path that begins
        /// with ActivityView depends on it.
        /// </summary>
        public static readonly DependencyProperty ActivityViewProperty = DependencyProperty.Register("ActivityView", typeof(IActivityView), typeof(GanttTaskItemBar), new PropertyMetadata(null));
        public IActivityView ActivityView
        {
            get { return (IActivityView)GetValue(ActivityViewProperty); }
            set { SetValue(ActivityViewProperty, value); }
        }
        /// <summary>
        /// Polygon outline for parent and milestone items, rebuilt on each OnRecomputeLocation.
        /// </summary>
        public static readonly DependencyProperty ParentItemPointsProperty = DependencyProperty.Register("ParentItemPoints", typeof(PointCollection), typeof(GanttTaskItemBar), new PropertyMetadata(null));
        public PointCollection ParentItemPoints
        {
            get { return (PointCollection)GetValue(ParentItemPointsProperty); }
            set { SetValue(ParentItemPointsProperty, value); }
        }
        /// <summary>
        /// Shown during resize and progress drags, and collapsed when they finish.
        /// </summary>
        public static readonly DependencyProperty ResizeCueVisibilityProperty = DependencyProperty.Register("ResizeCueVisibility", typeof(Visibility), typeof(GanttTaskItemBar), new PropertyMetadata(Visibility.Collapsed));
        public Visibility ResizeCueVisibility
        {
            get { return (Visibility)GetValue(ResizeCueVisibilityProperty); }
            set { SetValue(ResizeCueVisibilityProperty, value); }
        }
        public static readonly DependencyProperty ProgressBarMarginProperty = DependencyProperty.Register("ProgressBarMargin", typeof(Thickness), typeof(GanttTaskItemBar), new PropertyMetadata(new Thickness()));
        public Thickness ProgressBarMargin
        {
            get { return (Thickness)GetValue(ProgressBarMarginProperty); }
            set { SetValue(ProgressBarMarginProperty, value); }
        }
        /// <summary>
        /// Set to TaskItemHeight - 2 for regular tasks, and its width to BarWidth - 2, so the
        /// connector thumb covers the bar less a 2 px margin.
        /// </summary>
        public static readonly DependencyProperty DepConnectorThumbHeightProperty = DependencyProperty.Register("DepConnectorThumbHeight", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata((double)0));
        public double DepConnectorThumbHeight
        {
            get { return (double)GetValue(DepConnectorThumbHeightProperty); }
            set { SetValue(DepConnectorThumbHeightProperty, value); }

        }
        public static readonly DependencyProperty ConnectorCueBorderVisibilityProperty = DependencyProperty.Register("ConnectorCueBorderVisibility", typeof(Visibility), typeof(GanttTaskItemBar), new PropertyMetadata(Visibility.Collapsed));
        public Visibility ConnectorCueBorderVisibility
        {
            get { return (Visibility)GetValue(ConnectorCueBorderVisibilityProperty); }
            set { SetValue(ConnectorCueBorderVisibilityProperty, value); }
        }
        public static readonly DependencyProperty ConnectorCueVisibilityProperty = DependencyProperty.Register("ConnectorCueVisibility", typeof(Visibility), typeof(GanttTaskItemBar), new PropertyMetadata(Visibility.Collapsed));
        public Visibility ConnectorCueVisibility
        {
            get { return (Visibility)GetValue(ConnectorCueVisibilityProperty); }
            set { SetValue(ConnectorCueVisibilityProperty, value); }
        }
        public static readonly DependencyProperty DepConnectorThumbWidthProperty = DependencyProperty.Register("DepConnectorThumbWidth", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata((double)0));
        public double DepConnectorThumbWidth
        {
            get { return (double)GetValue(DepConnectorThumbWidthProperty); }
            set { SetValue(DepConnectorThumbWidthProperty, value); }
        }
        #endregion

            /// <summary>
            /// Resolves brushes with a fixed precedence: a non-null per-item brush from
            /// TaskSpecificLook, then the defaults. For the bar fill the default depends on the
            /// kind of item: summary fill for parents and milestones, task fill otherwise.
            /// OnBoundPropertyChanged calls it again when IsParent or IsMilestone changes.
            /// </summary>
            protected override void UpdateColors()
        {
            if (TaskSpecificLook != null && TaskSpecificLook.TaskItemBarFill != null)
            {
                ResolvedBarFill = TaskSpecificLook.TaskItemBarFill;
            }
            else
            {
                // Parents and milestones share the summary fill, so a task that turns into a
                // milestone changes colour without a per-item look.
                if (IsParent || IsMilestone)
                    ResolvedBarFill = SummaryItemBarFill;
                else
                    ResolvedBarFill = TaskItemBarFill;
            }

            if (TaskSpecificLook != null && TaskSpecificLook.TaskItemProgressFill != null)
                ResolvedProgressFill = TaskSpecificLook.TaskItemProgressFill;
            else
                ResolvedProgressFill = TaskItemProgressFill;

            if (TaskSpecificLook != null)
            {
                ResolvedBarStroke = (TaskSpecificLook.TaskItemBarStroke != null) ? TaskSpecificLook.TaskItemBarStroke : TaskItemBarStroke;
            }
            else
            {
                ResolvedBarStroke = TaskItemBarStroke;
            }

            if (TaskSpecificLook != null)
            {
                ResolvedSummaryItemBarStroke = (TaskSpecificLook.SummaryItemBarStroke != null) ? TaskSpecificLook.SummaryItemBarStroke : SummaryItemBarStroke;
            }
            else
            {
                ResolvedSummaryItemBarStroke = SummaryItemBarStroke;
            }
            //update polygon
            if (TaskSpecificLook != null && TaskSpecificLook.MilestonePoints != null)
            {
                // ResolvedMilestonePoints is a plain field, so new points only show after
                // OnRecomputeLocation runs again. The delayed update asks for that.
                ResolvedMilestonePoints = TaskSpecificLook.MilestonePoints;
               
                DelayUpdateUtil.TryDelayedUpdate(this, null);
            }            

        }
        /// <summary>
        /// A plain field, not a dependency property, so setting it notifies nothing. The
        /// constructor gives it the default diamond.
        /// </summary>
        private PointCollection ResolvedMilestonePoints
        {
            get { return this.resolvedMilestonePoints; }
            set { this.resolvedMilestonePoints = value; }
        }
        /// <summary>
        /// Runs inside a DelayUpdates scope.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            using(new DelayUpdates())
            {
                // The order matters: ActivityView is set first so that every ActivityView-based
                // binding resolves, then the cached template is installed, and only then are the
                // colour binding and progress state set up against the new activity.
                if (newContent != null && newContent is IActivityView)
                {
                ActivityView = newContent as IActivityView;
                // Installing the template leads to OnApplyTemplate, where the template parts are
                // fetched and thumbs wired.
                this.Template = CachedControlTemplate;
                CachedControlTemplate = null;
                OnActivityViewVisualized();
                }
                else
                {
                    // Content that is not an IActivityView clears ActivityView.
                    // OnRecomputeLocation then returns early, and the bindings built on it give no
                    // value.
                    ActivityView = null;
                }
            }
        }
        /// <summary>
        /// Called once an ActivityView and template are in place: it rebuilds the base class's
        /// colour binding and turns on ProgressEndTime tracking.
        /// </summary>
        private void OnActivityViewVisualized()
        {
            UpdateColorBinding();
            SetupAndUpdateProgressPercent();
        }
        /// <summary>
        /// The info popups belong to the chart and are shared by its bars. Each getter returns null
        /// when the bar has no GanttChart.
        /// </summary>
        internal Popup MovingInfoPopup
        {
            get { if (GanttChart != null)return GanttChart.MovingInfoPopup; return null; }
        }
        internal Popup ResizeInfoPopup
        {
            get { if (GanttChart != null)return GanttChart.ResizeInfoPopup; return null; }
        }
        internal Popup ConnectingInfoPopup
        {
            get { if (GanttChart != null)return GanttChart.ConnectingInfoPopup; return null; }
        }
        Popup ProgressResizePopup
        {
            get { if (GanttChart != null)return GanttChart.ProgressResizePopup; return null; }
        }

       

        internal Rectangle BarRectangle
        {
            get { return this.barRectangle; }
            set { this.barRectangle = value; }
        }

        internal Polygon BarPolygon
        {
            get { return this.barPolygon; }
            set { this.barPolygon = value; }
        }

        internal Rectangle ProgressRect
        {
            get { return this.progressRect; }
            set { this.progressRect = value; }
        }

        internal Border ResizeCueBorder
        {
            get { return this.resizeCueBorder; }
            set { this.resizeCueBorder = value; }
        }

        internal Line ConnectorCueLine
        {
            get { return this.connectorCueLine; }
            set { this.connectorCueLine = value; }
        }

        /// <summary>
        /// The three thumbs are private and get their drag and mouse handlers in
        /// OnApplyTemplateDelayed; Dispose removes those handlers.
        /// </summary>
        Thumb TaskResizeThumb
        {
            get { return this.taskResizeThumb; }
            set { this.taskResizeThumb = value; }
        }

        Thumb ProgressPercentResizeThumb
        {
            get { return this.progressPercentResizeThumb; }
            set { this.progressPercentResizeThumb = value; }
        }

        Thumb DepConnectorThumb
        {
            get { return this.depConnectorThumb; }
            set { this.depConnectorThumb = value; }
        }

        ToolTip TaskTooltip
        {
            get { return this.taskTooltip; }
            set { this.taskTooltip = value; }
        }

#region Browse to cues
        Button BrowseToTaskCueLeft
        {
            get { return this.browseToTaskCueLeft; }
            set { this.browseToTaskCueLeft = value; }
        }

        Button BrowseToTaskCueRight
        {
            get { return this.browseToTaskCueRight; }
            set { this.browseToTaskCueRight = value; }
        }
        #endregion
        /// <summary>
        /// Everything that depends on the template is done in OnApplyTemplateDelayed, which runs
        /// straight after the base call.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            OnApplyTemplateDelayed();
        }
        /// <summary>
        /// False until OnApplyTemplateDelayed finishes. OnRecomputeLocation returns early while it
        /// is false, and AddBottomBorder holds its request.
        /// </summary>
        bool IsTemplateApplied
        {
            get { return isTemplateApplied; }
            set { this.isTemplateApplied = value; }
        }
        /// <summary>
        /// Fetches the template parts, wires the thumbs, tooltip and browse cue buttons, and binds
        /// the brushes and read-only flags from the parent items control and GC. It then marks the
        /// template applied, replays any held bottom border and asks for a layout update. The thumb
        /// states and cue states are refreshed last because they depend on the parts fetched here.
        /// </summary>
        private void OnApplyTemplateDelayed()
        {
            BarPolygon = this.GetTemplateChild("BarPolygon") as Polygon;
            BarRectangle = this.GetTemplateChild("BarRectangle") as Rectangle;
            ProgressRect = this.GetTemplateChild("ProgressRect") as Rectangle;
            ResizeCueBorder = this.GetTemplateChild("ResizeCueBorder") as Border;
            TaskResizeThumb = this.GetTemplateChild("TaskResizeThumb") as Thumb;
            ProgressPercentResizeThumb = this.GetTemplateChild("ProgressPercentResizeThumb") as Thumb;
            DepConnectorThumb = this.GetTemplateChild("DepConnectorThumb") as Thumb;
            ConnectorCueLine = this.GetTemplateChild("ConnectorCueLine") as Line;
            TaskTooltip = this.GetTemplateChild("TaskTooltip") as ToolTip;
            BrowseToTaskCueLeft = this.GetTemplateChild("BrowseToTaskCueLeft") as Button;
            BrowseToTaskCueRight = this.GetTemplateChild("BrowseToTaskCueRight") as Button;
            // GanttChart is read without a null check here, so the bar is expected to sit inside a
            // chart when its template is applied.
            if (!GanttChart.ShowAssignedResourcesText)
            {
                var rnBlock = this.GetTemplateChild("ResourceNameText") as TextBlock;
                if(rnBlock!=null)
                    rnBlock.Visibility = Visibility.Collapsed;
            }
            
            // Each thumb gets drag start, delta and completion handlers plus the same left-button
            // selection handler as the bar.
            if (TaskResizeThumb != null)
            {
                TaskResizeThumb.DragStarted += TaskResizeThumb_DragStarted;
                TaskResizeThumb.DragDelta += TaskResizeThumb_DragDelta;
                TaskResizeThumb.DragCompleted += TaskResizeThumb_DragCompleted;
                TaskResizeThumb.MouseLeftButtonDown += Common_MouseLeftButtonDown;
            }

            if (ProgressPercentResizeThumb != null)
            {
                ProgressPercentResizeThumb.DragStarted += ProgressPercentResizeThumb_DragStarted;
                ProgressPercentResizeThumb.DragDelta += ProgressPercentResizeThumb_DragDelta;
                ProgressPercentResizeThumb.DragCompleted += ProgressPercentResizeThumb_DragCompleted;
                ProgressPercentResizeThumb.MouseLeftButtonDown += Common_MouseLeftButtonDown;
            }
            if (DepConnectorThumb != null)
            {
                DepConnectorThumb.DragStarted += DepConnectorThumb_DragStarted;
                DepConnectorThumb.DragDelta += DepConnectorThumb_DragDelta;
                DepConnectorThumb.DragCompleted += DepConnectorThumb_DragCompleted;
                DepConnectorThumb.MouseLeftButtonDown += Common_MouseLeftButtonDown;
            }
            // The tooltip's content binding copies only the converter and path from
            // GC.ToolTipContentBinding and has no source of its own. The converter parameter is
            // the ActivityView present at this moment, so a later content change keeps this one.
            if (TaskTooltip != null)
            {
                if (GC.ToolTipContentBinding != null)
                {
                    Binding b = new Binding();
                    b.Converter = GC.ToolTipContentBinding.Converter;
                    b.ConverterParameter = ActivityView;
                    b.Path = GC.ToolTipContentBinding.Path;
                    TaskTooltip.SetBinding(ContentControl.ContentProperty, b);
                }
                // The tooltip's Visibility follows its own Content through
                // NullToVisibilityConverter.
                Binding contentVisibilityPropertyBinding = new Binding("Content");
                contentVisibilityPropertyBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
                contentVisibilityPropertyBinding.Converter = new NullToVisibilityConverter();
                TaskTooltip.SetBinding(VisibilityProperty, contentVisibilityPropertyBinding);
            }
            // Strokes come from the parent items control; the same local variable is reused for
            // the summary stroke binding.
            Binding taskItemBarStrokeBinding = new Binding("TaskItemBarStroke");
            taskItemBarStrokeBinding.Source = _parent;
            SetBinding(GanttChartViewItemBase.TaskItemBarStrokeProperty, taskItemBarStrokeBinding);
            taskItemBarStrokeBinding = new Binding("SummaryItemBarStroke");
            taskItemBarStrokeBinding.Source = _parent;
            SetBinding(GanttChartViewItemBase.SummaryItemBarStrokeProperty, taskItemBarStrokeBinding);

            // Feeds the base class's custom colour binding from GC's TaskColorsBinding. That
            // binding in turn sets TaskSpecificLook.
            Binding customColorBindingBinding= new Binding("TaskColorsBinding");
            customColorBindingBinding.Source = GC;
            this.SetBinding(GanttChartViewItemBase.CustomColorBindingProperty, customColorBindingBinding);

            // Five flags come from the parent items control and the task-level flag from
            // ActivityView. Each one that changes value runs ReadOnlyStateChangedCallback.
            Binding isReadonlyBinding = new Binding("IsReadOnly");
            isReadonlyBinding.Source = _parent;
            this.SetBinding(IsReadOnlyProperty, isReadonlyBinding);

            isReadonlyBinding = new Binding("IsStartTimesReadOnly");
            isReadonlyBinding.Source = _parent;
            this.SetBinding(IsStartTimesReadOnlyProperty, isReadonlyBinding);

            isReadonlyBinding = new Binding("IsProgressPercentReadOnly");
            isReadonlyBinding.Source = _parent;
            this.SetBinding(IsProgressPercentReadOnlyProperty, isReadonlyBinding);

            isReadonlyBinding = new Binding("IsDepLinesReadOnly");
            isReadonlyBinding.Source = _parent;
            this.SetBinding(IsDepLinesReadOnlyProperty, isReadonlyBinding);

            isReadonlyBinding = new Binding("IsEffortReadOnly");
            isReadonlyBinding.Source = _parent;
            this.SetBinding(IsEffortReadOnlyProperty, isReadonlyBinding);

            isReadonlyBinding = new Binding("ActivityView.IsReadOnly");
            isReadonlyBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            this.SetBinding(IsTaskReadOnlyProperty, isReadonlyBinding);

            // The task and progress fill bindings fire DefaultColorsChanged when their values
            // differ from the current ones. The summary fill binding has no callback.
            Binding taskItemBarFillBinding = new Binding("TaskItemBarFill");
            taskItemBarFillBinding.Source = _parent;
            this.SetBinding(TaskItemBarFillProperty, taskItemBarFillBinding);

            Binding summaryItemBarFillBinding = new Binding("SummaryItemBarFill");
            summaryItemBarFillBinding.Source = _parent;
            this.SetBinding(SummaryItemBarFillProperty, summaryItemBarFillBinding);

            Binding taskItemProgressFillBinding = new Binding("TaskItemProgressFill");
            taskItemProgressFillBinding.Source = _parent;
            this.SetBinding(TaskItemProgressFillProperty, taskItemProgressFillBinding);

            // Background, SelectionFillOpacity and SelectionFill come from the ActivityView, so a
            // view can change them without touching the bar.
            Binding backgroundBinding = new Binding("ActivityView.Background");
            backgroundBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            this.SetBinding(Control.BackgroundProperty, backgroundBinding);

            Binding selectionFillOpacityBinding = new Binding("ActivityView.SelectionFillOpacity");
            selectionFillOpacityBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            this.SetBinding(SelectionFillOpacityProperty, selectionFillOpacityBinding);

            Binding selectionFillBinding = new Binding("ActivityView.SelectionFill");
            selectionFillBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            this.SetBinding(SelectionFillProperty, selectionFillBinding);

            // Run explicitly because the read-only callbacks that fired before the thumbs were
            // fetched found them null.
            UpdateThumbsReadOnlyStates();
            // Both cue buttons share one click handler that scrolls the chart to this task's
            // start, with the same localized tooltip.
            if (BrowseToTaskCueLeft != null)
            {
                BrowseToTaskCueLeft.Click += BrowseToTaskCue_Click;
                ToolTipService.SetToolTip(BrowseToTaskCueLeft, LocalizedStrings.GetLocalizedString("ScrollToTask"));
            }
            if (BrowseToTaskCueRight != null)
            {
                BrowseToTaskCueRight.Click += BrowseToTaskCue_Click;
                ToolTipService.SetToolTip(BrowseToTaskCueRight, LocalizedStrings.GetLocalizedString("ScrollToTask"));
            }

            // Set before OnUpdateUI, because OnRecomputeLocation returns early while it is false.
            IsTemplateApplied = true;

            // Replays a bottom border that AddBottomBorder held back because it was called before
            // the template existed. A thickness of 0 means no border was requested.
            if (tempBottomBorderThickness > 0)
            {
                AddBottomBorderPrivate(tempBottomBorderThickness, tempBottomBorderColor);
            }

            // Asks for the location to be worked out again, so the bar is placed with the parts
            // and bindings set up above.
            OnUpdateUI();

            // Sets cue visibility and positions once the cue buttons are present.
            GanttChart_ViewportTimeRangeChanged(null, EventArgs.Empty);
        }
        /// <summary>
        /// Holds the activity's ProgressEndTime as last read by UpdateProgressPercent.
        /// </summary>
        DateTime progressEndTime;
        DateTime ProgressEndTime
        {
            get { return progressEndTime; }
            set { this.progressEndTime = value; }
        }
        #region Browse to cues

        /// <summary>
        /// Canvas x of the left and right cue buttons. The viewport handler keeps the left one at
        /// the scroll offset and the right one 30 px inside the viewport's right edge.
        /// </summary>
        public static readonly DependencyProperty BrowseToCueLeftProperty =
           DependencyProperty.Register("BrowseToCueLeft", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata((double)0));
        public static readonly DependencyProperty BrowseToCueRightProperty =
           DependencyProperty.Register("BrowseToCueRight", typeof(double), typeof(GanttTaskItemBar), new PropertyMetadata((double)0));

        public double BrowseToCueLeft
        {
            get { return (double)GetValue(BrowseToCueLeftProperty); }
            set { SetValue(BrowseToCueLeftProperty, value); }
        }

        public double BrowseToCueRight
        {
            get { return (double)GetValue(BrowseToCueRightProperty); }
            set { SetValue(BrowseToCueRightProperty, value); }
        }

        /// <summary>
        /// Both default to Collapsed; UpdateBrowseToTaskCuesStates turns a cue on only when the
        /// task lies wholly beyond that side of the visible range.
        /// </summary>
        public static readonly DependencyProperty BrowseToTaskCueRightVisibilityProperty =
            DependencyProperty.Register("BrowseToTaskCueRightVisibility", typeof(Visibility), typeof(GanttTaskItemBar), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty BrowseToTaskCueLeftVisibilityProperty =
            DependencyProperty.Register("BrowseToTaskCueLeftVisibility", typeof(Visibility), typeof(GanttTaskItemBar), new PropertyMetadata(Visibility.Collapsed));


        Visibility BrowseToTaskCueRightVisibility
        {
            get { return (Visibility)GetValue(BrowseToTaskCueRightVisibilityProperty); }
            set { SetValue(BrowseToTaskCueRightVisibilityProperty, value); }
        }
        Visibility BrowseToTaskCueLeftVisibility
        {
            get { return (Visibility)GetValue(BrowseToTaskCueLeftVisibilityProperty); }
            set { SetValue(BrowseToTaskCueLeftVisibilityProperty, value); }
        }

        /// <summary>
        /// Both cues lead to the same place: the chart's anchor becomes this task's StartTime, and
        /// the chart scrolls to it.
        /// </summary>
        private void BrowseToTaskCue_Click(object sender, RoutedEventArgs e)
        {
            GanttChart.AnchorTime = this.StartTime;
            GanttChart.ScrollToAnchorTime();
        }
        #endregion
        /// <summary>
        /// we should recognize when the scrollViewer is scrolled, and it will change the position
        /// of GanttTaskItemBar to display.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void GanttChart_ViewportTimeRangeChanged(object sender, EventArgs e)
        {
            // The sender is ignored because this handler is also called directly with null from
            // the template callback and from OnApplyTemplateDelayed.
            UpdateBrowseToTaskCuesStates();
            // Pins the left cue to the current horizontal scroll offset, so it stays at the
            // visible left edge.
            BrowseToCueLeft = GanttChart.ScrollViewerElement.HorizontalOffset;
            // For example, an offset of 400 and a viewport width of 800 give BrowseToCueLeft = 400
            // and BrowseToCueRight = 1170.
            BrowseToCueRight = BrowseToCueLeft + GanttChart.ScrollViewerElement.ViewportWidth - 30;
        }
        /// <summary>
        /// A cue shows only when its template exists and the task is wholly off that side. The
        /// right cue shows when StartTime is at or after VisualEndTime, and the left cue when
        /// EndTime is at or before VisualStartTime. A task that overlaps the visible range shows
        /// neither.
        /// </summary>
        private void UpdateBrowseToTaskCuesStates()
        {
            BrowseToTaskCueRightVisibility =
            TaskBarBrowseToCueRightTemplate != null && (StartTime >= GanttChart.VisualEndTime)
            ? Visibility.Visible : Visibility.Collapsed;
            BrowseToTaskCueLeftVisibility =
            TaskBarBrowseToCueLeftTemplate != null && (EndTime <= GanttChart.VisualStartTime)
           ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Shared by the bar and its three thumbs: a left press selects this bar's ActivityView in
        /// GC.
        /// </summary>
        private void Common_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GC.SelectItem(ActivityView);
        }

        /// <summary>
        /// Asks GC whether the activity may be moved. It reads ActivityView.Activity directly, so
        /// it needs an ActivityView to be set.
        /// </summary>
        internal bool CanShiftTask()
        {
            return GC.CanShiftActivityInternal(ActivityView.Activity);
        }
        /// <summary>
        /// Begins a shift or connect gesture: Escape is hooked, the item is selected, and the
        /// shared tracker starts from the press offset inside the thumb.
        /// </summary>
        private void DepConnectorThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            ListenToEscape();

            GC.SelectItem(ActivityView);
            // The drag-start offsets give the tracker the press point. The DragDelta changes that
            // follow are measured from it.
            ShiftAndConnectionTracker.Global.StartTracking(this, e.HorizontalOffset, e.VerticalOffset);
            HighlightChanged = !HighlightChanged;
            currentDelta = currentDeltaY = 0;
            this.Focus();
            // Z-index 10 draws this bar above its sibling bars while dragging. DragCompleted sets
            // it to 0.
            this.SetValue(Panel.ZIndexProperty, 10);
        }


        /// <summary>
        /// Latest drag changes, shared by the three drag kinds and reset to 0 at each drag start.
        /// </summary>
        double currentDelta = 0;
        double currentDeltaY = 0;

        private void DepConnectorThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            
            // Each event's change is taken as it stands, in both modes: the thumb reports it from
            // the drag's start point, and the thumb does not move while shifting (only the cue
            // border does).
            currentDelta = e.HorizontalChange;
            currentDeltaY = e.VerticalChange;
            ShiftAndConnectionTracker.Global.MouseMovedTo(currentDelta, currentDeltaY);
            // The cue line ends at its start plus the change. For example, X1 = 50 with a change
            // of (30, -20) gives X2 = 80 and Y2 = Y1 - 20.
            if (ConnectorCueLine != null)
            {
                ConnectorCueLine.X2 = ConnectorCueLine.X1 + currentDelta;
                ConnectorCueLine.Y2 = ConnectorCueLine.Y1 + currentDeltaY;
            }
        }

        /// <summary>
        /// Passing e.Canceled lets the tracker tell an Escape or cancelled drag apart from a
        /// completed one. HighlightChanged is flipped back and the z-index set to 0.
        /// </summary>
        private void DepConnectorThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            StopListeningToEscape();
            ShiftAndConnectionTracker.Global.EndTracking(e.Canceled);
            HighlightChanged = !HighlightChanged;
            e.Handled = true;
            this.SetValue(Panel.ZIndexProperty, 0);
        }

        /// <summary>
        /// Starts a progress edit. The proposed value begins at the current percent, so a drag
        /// released without movement records the same percent. The resize cue border starts at the
        /// current CompletedWidth from CanvasLeft.
        /// </summary>
        private void ProgressPercentResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            ListenToEscape();
            GC.SelectItem(ActivityView);

            _proposedProgress = ProgressPercent;
            if (ResizeCueBorder != null)
            {
                ResizeCueBorder.Width = CompletedWidth;
                Canvas.SetLeft(ResizeCueBorder, CanvasLeft);
            }
            // The popup sits 200 px left of the bar. Its vertical offset comes from the point (0,
            // Height - 50) in bar coordinates mapped into chart coordinates; with Height 24 that
            // is 26 px above the bar's top.
            if (ProgressResizePopup != null)
            {
                Popup p = ProgressResizePopup;
                double x = this.CanvasLeft - 200;
                double y = -50 + Height;
                Point pos = this.TransformToVisual(GanttChart).Transform(
                            new Point(0, y));
                p.HorizontalOffset = x;
                p.VerticalOffset = pos.Y;
                p.DataContext = ActivityView.Activity.ProgressPercent.ToString() + "%";
                p.IsOpen = true;
            }
            currentDelta = 0;
            ResizeCueVisibility = Visibility.Visible;

            this.Focus();
        }

        /// <summary>
        /// Percent proposed by the current progress drag, rounded to a whole number and recorded
        /// when the drag completes.
        /// </summary>
        double _proposedProgress;
        /// <summary>
        /// Each change is the total from the drag start, so both widths are rebuilt from their
        /// starting values and not accumulated.
        /// </summary>
        private void ProgressPercentResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            currentDelta = e.HorizontalChange;
            System.Diagnostics.Debug.WriteLine(string.Format("New Progress Width: {0}",CompletedWidth + currentDelta));
            // The visible cue width is clamped to 0..BarWidth, so the cue never leaves the drawn
            // bar.
            double prop = CompletedWidth + currentDelta;
            if (prop < 0) prop = 0;
            else if (prop > BarWidth) prop = BarWidth;
            // The percent is worked out on the unclipped width. For example, with OriginalWidth
            // 200 and OriginalCompletedWidth 50 (25%), a +30 drag gives 80 / 200, which rounds to
            // 40%. A -70 drag clamps to 0 and gives 0%.
            double orioginNewWidth = OriginalCompletedWidth + currentDelta;
            if (orioginNewWidth > OriginalWidth) orioginNewWidth = OriginalWidth;
            if (orioginNewWidth < 0) orioginNewWidth = 0;
            _proposedProgress = (int)Math.Round((orioginNewWidth / OriginalWidth) * 100d);
            if (ResizeCueBorder != null)
                ResizeCueBorder.Width = prop;
            if (ProgressResizePopup != null)
                ProgressResizePopup.DataContext = _proposedProgress.ToString() + "%";
           
        }

        /// <summary>
        /// Records the change only for a drag that was not cancelled, through GC.ActionManager,
        /// then closes the popup and hides the cue.
        /// </summary>
        private void ProgressPercentResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {

            StopListeningToEscape();
            if (!e.Canceled)
            {
                SetProgressValueAction action = new SetProgressValueAction(ActivityView.Activity, _proposedProgress,false);
                GC.ActionManager.RecordAction(action);
            }
            if (ProgressResizePopup != null)
                ProgressResizePopup.IsOpen = false;
            ResizeCueVisibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Found lazily by walking up the visual tree from this bar, then cached after the first
        /// non-null result.
        /// </summary>
        GanttChartRows _gcRows;
        protected internal GanttChartRows GanttChartRows
        {
            get
            {
                if (_gcRows == null)
                _gcRows = this.FindAncestor<GanttChartRows>();
                return _gcRows; 
            }
        }
        /// <summary>
        /// Unlike _gcRows, it is found from the parent items control rather than from this bar.
        /// This lets GC work in the constructor, before the bar itself is in the tree. A null
        /// result is looked up again on the next access.
        /// </summary>
        GanttControl _gc;
        protected GanttControl GC
        {
            get
            {
                // The first GanttControl ancestor found is kept for the life of the bar.
                if (_gc == null)
                    _gc = _parent.FindAncestor<GanttControl>();
                 return _gc;
            }
        }
        /// <summary>
        /// The items control passed to the constructor. It supplies the brushes, strokes and
        /// read-only flags bound in OnApplyTemplateDelayed.
        /// </summary>
        GanttTaskItemsControl _parent;

        #region Track task resizing
        /// <summary>
        /// Exists only during a resize drag and is null otherwise; TaskResizeThumb_DragCompleted
        /// returns early if it is null.
        /// </summary>
        TaskResizeTracker _resizeTracker;
        /// <summary>
        /// Starts a resize. A new tracker follows this bar; the cue border covers the visual
        /// bounds, which include the 14 px overhang for parents; the popup takes the tracker as
        /// DataContext so it can show its proposed values.
        /// </summary>
        private void TaskResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            ListenToEscape();
            GC.SelectItem(ActivityView);
            // A new tracker is created for each drag, so no state from an earlier resize carries
            // over.
            _resizeTracker = new TaskResizeTracker(this);
            if (ResizeCueBorder != null)
            {
                ResizeCueBorder.Width = GetVisualBoundingWidth();
                Canvas.SetLeft(ResizeCueBorder, GetVisualBoundingLeft());
            }
            if (ResizeInfoPopup != null)
            {
                Popup p = ResizeInfoPopup;
                // The tracker positions the popup before it opens, so it does not first appear at
                // a stale place.
                _resizeTracker.AdjustPopupPosition();
                p.DataContext = _resizeTracker;
                p.IsOpen = true;
            }
            currentDelta = 0;
            ResizeCueVisibility = Visibility.Visible;
            HighlightChanged = !HighlightChanged;
            this.Focus();
        }

        /// <summary>
        /// Passes the total change since the drag start to the tracker, which works out the
        /// proposed duration and end.
        /// </summary>
        private void TaskResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {

            currentDelta = e.HorizontalChange;
            _resizeTracker.ResizeTo(currentDelta);
        }

        /// <summary>
        /// Records a SetDurationAction with the tracker's proposed duration and then raises
        /// ActivityTimeChanged with DurationResized and the proposed end. Both steps run only for a
        /// drag that was not cancelled. The popup, cue and highlight are reset in every case.
        /// </summary>
        private void TaskResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (_resizeTracker == null) return;
            StopListeningToEscape();
            if (!e.Canceled)
            {
                // The action is recorded before the event is raised, so event handlers see the
                // activity after the action has been handed to ActionManager.
                SetDurationAction action = new SetDurationAction(_gc, ActivityView.Activity, _resizeTracker.ProposedDuration);
                GC.ActionManager.RecordAction(action);
                GC.RaiseActivityTimeChanged(ActivityView.Activity, ActivityTimeChangeType.DurationResized, _resizeTracker.ProposedEnd);
            }
            if (ResizeInfoPopup != null)
                ResizeInfoPopup.IsOpen = false;
            ResizeCueVisibility = Visibility.Collapsed;
            HighlightChanged = !HighlightChanged;
            // The tracker is ended and dropped, so the null check at the top ignores a second
            // completion.
            _resizeTracker.EndTracking();
            _resizeTracker = null;
        }
        #endregion
        /// <summary>
        /// Escape is marked handled only when a drag was actually cancelled; otherwise it goes on
        /// to other handlers.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (CancelDrag()) e.Handled = true;
            }
            base.OnKeyDown(e);
        }
        /// <summary>
        /// Looks for a dragging thumb. If more than one reports IsDragging, the last one checked
        /// wins. Thumb.CancelDrag raises DragCompleted with Canceled true, so the completion
        /// handlers skip recording an action.
        /// </summary>
        private bool CancelDrag()
        {
            Thumb dragThumb = null;
            if (TaskResizeThumb != null && TaskResizeThumb.IsDragging)
                dragThumb = TaskResizeThumb;
            if (ProgressPercentResizeThumb != null && ProgressPercentResizeThumb.IsDragging)
                dragThumb = ProgressPercentResizeThumb;
            if (DepConnectorThumb != null && DepConnectorThumb.IsDragging)
                dragThumb = DepConnectorThumb;
            // Returns false when nothing was dragging, which tells OnKeyDown to leave Escape
            // unhandled.
            if (dragThumb != null)
            {
                dragThumb.CancelDrag();
                return true;
            }
            return false;
        }
        /// <summary>
        /// The bar is not focusable, so key events go to whatever holds focus. This method hooks
        /// PreviewKeyDown on the nearest ancestor whose subtree holds keyboard focus, because a
        /// tunnelling preview event passes through that ancestor on its way down. If no ancestor
        /// holds focus, nothing is hooked.
        /// </summary>
        private void ListenToEscape()
        {
            for (UIElement visualParent = VisualTreeHelper.GetParent(this) as UIElement;
                visualParent != null;
                visualParent = VisualTreeHelper.GetParent(visualParent) as UIElement)
            {
                // It stops at the first matching ancestor, so the handler is attached to one
                // element only.
                if (visualParent.IsKeyboardFocusWithin)
                {
                    visualParent.PreviewKeyDown += visualParent_PreviewKeyDown;
                    return;
                }
            }
        }

        void visualParent_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                CancelDrag();
        }
        /// <summary>
        /// Removes the handler by walking the tree the same way, from the nearest ancestor that
        /// holds keyboard focus now. It matches ListenToEscape only while focus stays within the
        /// same ancestor.
        /// </summary>
        private void StopListeningToEscape()
        {
            for (UIElement visualParent = VisualTreeHelper.GetParent(this) as UIElement;
                 visualParent != null;
                 visualParent = VisualTreeHelper.GetParent(visualParent) as UIElement)
            {
                if (visualParent.IsKeyboardFocusWithin)
                {
                    visualParent.PreviewKeyDown -= visualParent_PreviewKeyDown;
                    return;
                }
            }
        }
        /// <summary>
        /// Does not recompute now: it passes this bar to DelayUpdateUtil. The update then comes
        /// through IUIUpdateable and reaches OnRecomputeLocation.
        /// </summary>
        public override void OnUpdateUI()
        {
            DelayUpdateUtil.TryDelayedUpdate(this, null);
        }
        /// <summary>
        /// The tag is ignored; a partial update does the same full recompute as TotalUpdate.
        /// </summary>
        void IUIUpdateable.PartialUpdate(object tag)
        {
            (this as IUIUpdateable).TotalUpdate();
        }
        void IUIUpdateable.TotalUpdate()
        {
            OnRecomputeLocation();
        }

        /// <summary>
        /// Progress tracking is refreshed when the times or percent change, and colours when the
        /// kind of item changes, because the default bar fill depends on it. The base class then
        /// handles the change as well.
        /// </summary>
        protected override void OnBoundPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == StartTimeProperty || e.Property == EndTimeProperty || e.Property == ProgressPercentProperty)
                UpdateProgressPercent();

            if (e.Property == IsParentProperty || e.Property == IsMilestoneProperty)
                UpdateColors();

            base.OnBoundPropertyChanged(e);
        }
        /// <summary>
        /// Turns on ProgressEndTime tracking for this bar and reads the value right away.
        /// </summary>
        private void SetupAndUpdateProgressPercent()
        {
            ppSetup = true;
            UpdateProgressPercent();
        }
        /// <summary>
        /// Reads the activity's ProgressEndTime only after setup and while an ActivityView exists.
        /// </summary>
        private void UpdateProgressPercent()
        {
            if (ppSetup && ActivityView != null)
                ProgressEndTime = ActivityView.Activity.ProgressEndTime;
        }

        /// <summary>
        /// Falls back to the chart-wide WorkTimeSchedule without an ActivityView. Otherwise the
        /// activity chooses a schedule and is given the chart's schedule as its fallback.
        /// </summary>
        internal WorkTimeSchedule GetScheduleToPlotWith()
        {
            if (ActivityView == null) return WorkTimeSchedule;
            return ActivityView.Activity.GetScheduleToPlotWith(WorkTimeSchedule);     
        }
        /// <summary>
        /// Places the bar: it converts times to pixels, hides bars entirely out of view, and
        /// corrects the range using the chart's render start and end times. It then lays out either
        /// the polygon for parents and milestones or the rectangle with its progress fill, sets
        /// each thumb's position and visibility, and refreshes the cue border and browse cues.
        /// </summary>
        public void OnRecomputeLocation()
        {
            // It needs content, a non-inverted time range and an applied template. A call that
            // fails any of these leaves the previous layout in place.
            if (ActivityView == null || StartTime > EndTime || !IsTemplateApplied) return;

            if (ActivityView.Activity.ActivityName == "Activity Pre 1")
            {
                call++;
                System.Diagnostics.Debug.WriteLine(string.Format("Task 1 rendering Called {0} time with ViewStartTime {1}.", call, ViewStartTime.ToShortDateString()));
            }
            // Times are measured under the activity's own schedule where it has one, so gaps that
            // the schedule defines can change the pixel distances.
            var schedule = GetScheduleToPlotWith();

            // Pixels are the base-unit count that TimeComputingUtils returns, multiplied by
            // GC.BaseTimeUnitWidth. For example, 3 units after ViewStartTime and 5 units long at
            // 20 px per unit give x = 60 and width = 100.
            double x = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(BaseTimeScaleType, ViewStartTime,StartTime, schedule) * GC.BaseTimeUnitWidth;
            double width = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(BaseTimeScaleType, StartTime, EndTime, schedule) * GC.BaseTimeUnitWidth;

            // The unadjusted values are kept for culling, progress percent maths and
            // GetShiftRectBounds, before any render correction changes x and width.
            OriginalLeft = x;
            OriginalWidth = width;

            //avoid unnecessary rerendering.
            if (OriginalLeft + OriginalWidth < 0 || OriginalLeft > ViewWidth)
            {
                // A bar that ends left of 0 or starts right of ViewWidth is parked at -10 with
                // zero width and its content collapsed. For example, OriginalLeft -150 and width
                // 100 end at -50 and are hidden.
                x = -10;
                width = 0d;
                ContentVisibility = Visibility.Collapsed;
            }
            else
            {
                // At least part of the bar lies in 0..ViewWidth, so its content is shown.
                ContentVisibility = Visibility.Visible;
                //compare the time when we render the first and last time units of an activity with 
                //what we get when we render those units piecewise, in case they're not the same,
                //we use the later to avoid error.
                DateTime startTimeToUse = GanttChart.GetBarRenderStartTime(this.StartTime);
                DateTime endTimeToUse = GanttChart.GetBarRenderEndTime(this.EndTime);

                // The range is converted again only when the chart changes either end and the
                // corrected range is still non-empty. Otherwise the unadjusted x and width stay.
                if (startTimeToUse != StartTime || endTimeToUse != EndTime)
                {
                    // A corrected range where start is not before end is ignored, so the bar never
                    // takes a negative width from this step.
                    if (startTimeToUse < endTimeToUse)
                    {
                        //reset the x and width
                        width = (TimeComputingUtils.ConvertToUnitsOfBaseScaleType(BaseTimeScaleType, startTimeToUse, endTimeToUse,schedule ) * GC.BaseTimeUnitWidth);

                        x = (TimeComputingUtils.ConvertToUnitsOfBaseScaleType(BaseTimeScaleType, ViewStartTime, startTimeToUse,schedule) * GC.BaseTimeUnitWidth);
                    }
                }
            }
            // Polygons start 7 px left of x, so a milestone diamond is centred on its time and a
            // parent's left tip falls exactly at x.
            if (IsParent || IsMilestone)
            {
                 CanvasLeft = x - 7;
                 PointCollection parentItemPoints;
                 if(IsParent)
                 {
                    // The outline for width 100 and TaskItemHeight 24 is (0,0), (114,0), (114,17),
                    // (107,24), (100,17), (14,17), (7,24), (0,17). That is a 114-wide band with
                    // downward tips at 7 and 107, which are canvas x and x + width, marking the
                    // start and end times.
                    parentItemPoints = new PointCollection();
                    parentItemPoints.Add(new Point(0, 0));
                    parentItemPoints.Add(new Point(width + 14, 0));
                    parentItemPoints.Add(new Point(width + 14, TaskItemHeight - 7));
                    parentItemPoints.Add(new Point(width + 7, TaskItemHeight));
                    parentItemPoints.Add(new Point(width, TaskItemHeight - 7));
                    parentItemPoints.Add(new Point(14, TaskItemHeight - 7));
                    parentItemPoints.Add(new Point(7, TaskItemHeight));
                    parentItemPoints.Add(new Point(0, TaskItemHeight - 7));

                 BarWidth = width;
                 CompletedWidth = 0;
                  OriginalCompletedWidth = 0;
                 }
                 else
                 {
                  // Milestones take the resolved diamond and a fixed BarWidth of 14 whatever their
                  // duration, and draw no progress.
                  parentItemPoints = ResolvedMilestonePoints;
                  BarWidth = 14;
                  CompletedWidth = 0;
                  OriginalCompletedWidth = 0;
                 }
                 ParentItemPoints = parentItemPoints;
                // Polygon items hide the rectangle and show the polygon; the regular branch below
                // does the opposite.
                if (BarPolygon != null)
                    BarPolygon.Visibility = Visibility.Visible;
                if (BarRectangle != null)
                    BarRectangle.Visibility = Visibility.Collapsed;

                // Milestones never get a resize thumb. Parents get one only when GC does not
                // compute summary times itself, placed 4 px inside the right edge of the visual
                // bounds.
                if (TaskResizeThumb != null)
                {
                    if (IsParent)
                    {
                        if (GC.AutoCalculateSummaryTaskTimes)
                            TaskResizeThumb.Visibility = Visibility.Collapsed;
                        else
                        {
                            Canvas.SetLeft(TaskResizeThumb, GetVisualBoundingLeft() + GetVisualBoundingWidth() - 4);
                            TaskResizeThumb.Visibility = Visibility.Visible;
                        }
                    }
                    else
                        TaskResizeThumb.Visibility = Visibility.Collapsed;

                }
                // Neither parents nor milestones offer progress editing.
                if (ProgressPercentResizeThumb != null)
                    ProgressPercentResizeThumb.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Regular tasks draw from x with the pixel width of their span, and the connector
                // thumb covers the bar less 2 px in each direction.
                CanvasLeft = x;
                BarWidth = width;
                DepConnectorThumbHeight = TaskItemHeight - 2;
                DepConnectorThumbWidth = BarWidth - 2;

                if (BarPolygon != null)
                    BarPolygon.Visibility = Visibility.Collapsed;
                if (BarRectangle != null)
                    BarRectangle.Visibility = Visibility.Visible;

                // The resize grip sits 4 px inside the bar's right edge.
                if (TaskResizeThumb != null)
                {
                    TaskResizeThumb.Visibility = Visibility.Visible;
                    Canvas.SetLeft(TaskResizeThumb, CanvasLeft + BarWidth - 4);
                }
                //compute completed width which is the  percent of the bar width complete
                double progWidth = OriginalWidth * ProgressPercent / 100;
                // A zero-width bar, including a hidden off-screen one, shows no progress.
                if (BarWidth == 0) 
                {
                    CompletedWidth = 0;
                    OriginalCompletedWidth = 0;
                }
                else
                {
                    // A negative percent gives no progress.
                    if (progWidth < 0)
                    {
                        CompletedWidth = 0;
                        OriginalCompletedWidth = 0;
                    }
                    else
                    {
                     // OriginalCompletedWidth keeps the unclipped value; the visible
                     // CompletedWidth subtracts how far the corrected x moved right of
                     // OriginalLeft.
                     OriginalCompletedWidth = progWidth;
                     // For example, OriginalWidth 200 at 30% gives 60. If x moved 20 px right of
                     // OriginalLeft, CompletedWidth becomes 40; if it moved 80 px, the result is
                     // clamped to 0.
                     progWidth = progWidth - (x - OriginalLeft);
                     if (progWidth < 0) progWidth = 0;       
                     CompletedWidth = progWidth;
                    }
                }

                // The progress thumb is shown only on bars wider than 10 px, placed 2 px left of
                // the end of the completed part.
                if (ProgressPercentResizeThumb != null)
                {
                    if (BarWidth > 10)
                    {
                        ProgressPercentResizeThumb.Visibility = Visibility.Visible;
                        Canvas.SetLeft(ProgressPercentResizeThumb, CanvasLeft + CompletedWidth - 2);
                    }
                    else
                        ProgressPercentResizeThumb.Visibility = Visibility.Collapsed;
                }
            }
            // CanvasRight is derived here for both branches, so it always matches the CanvasLeft
            // and BarWidth set above.
            CanvasRight = CanvasLeft + BarWidth;
            // While a shift is in progress the tracker drives the cue border, so its bounds are
            // not reset here in the middle of a drag.
            if (!ShiftAndConnectionTracker.Global.IsShifting)
                InitCueBorderBounds();

            // The template bindings are cleared and set again while GC holds a template, so they
            // pick up GC's current value.
            if (GC.TaskBarAdornerTemplate != null)
            {
                this.ClearValue(TaskBarAdornerTemplateProperty);
                SetTaskBarAdornerTemplateBinding();
            }
            if (GC.TaskBarBackgroundTemplate != null)
            {
                this.ClearValue(TaskBarBackgroundTemplateProperty);
                SetTaskBarBackgroundTemplateBinding();
            }

           // StartTime and EndTime may have changed, and with them whether the task lies off
           // either side of the visible range.
           UpdateBrowseToTaskCuesStates();
        }
        /// <summary>
        /// Counter shared by every bar, read only by the debug trace in OnRecomputeLocation.
        /// </summary>
        static int call = 0;
        /// <summary>
        /// Copies the shift bounds into the two properties that position the cue border.
        /// </summary>
        internal void InitCueBorderBounds()
        {
            Rect r = GetShiftRectBounds();
            CueBorderCanvasLeft = r.X;
            CueBorderWidth = r.Width;
        }
        /// <summary>
        /// Uses the same formula as OriginalLeft, so ConvertTimeToX(StartTime) equals OriginalLeft
        /// for the same schedule and view start.
        /// </summary>
        public double ConvertTimeToX(DateTime time)
        {
            var schedule = GetScheduleToPlotWith();
            return TimeComputingUtils.ConvertToUnitsOfBaseScaleType(BaseTimeScaleType, ViewStartTime,time,schedule
             ) * GC.BaseTimeUnitWidth;
        }
        /// <summary>
        /// Returns the unadjusted x of StartTime, which differs from CanvasLeft by 7 px for
        /// polygons and after render correction.
        /// </summary>
        internal double GetStartTimeCanvasLeft()
        {
            return OriginalLeft;

        }
        /// <summary>
        /// Returns CanvasLeft, which for polygons includes the 7 px overhang to the left of the
        /// start time.
        /// </summary>
        internal double GetVisualBoundingLeft()
        {
            return CanvasLeft;
        }
        /// <summary>
        /// Converts CanvasLeft back to a time by counting base units from ViewStartTime with the
        /// chart-wide WorkTimeSchedule. GetRenderEndTime does the same for CanvasRight.
        /// </summary>
        public DateTime GetRenderStartTime()
        {
            return TimeComputingUtils.ConvertToEndTimeInBaseScaleType(BaseTimeScaleType, ViewStartTime, 0, CanvasLeft / BaseTimeUnitWidth, WorkTimeSchedule);
        }

        public DateTime GetRenderEndTime()
        {
            return TimeComputingUtils.ConvertToEndTimeInBaseScaleType(BaseTimeScaleType, ViewStartTime, 0, this.CanvasRight / BaseTimeUnitWidth, WorkTimeSchedule);
        }

        /// <summary>
        /// Widens the visual bounds to cover the unadjusted start and any overflow past ViewWidth,
        /// each stretch capped at the chart's ActualWidth.
        /// </summary>
        internal Rect GetShiftRectBounds()
        {
            double left = GetVisualBoundingLeft();
            double width = GetVisualBoundingWidth();
            double delta = 0;
            // For example, CanvasLeft 120, OriginalLeft 100 and width 80 give left 100 and width
            // 100.
            if (this.CanvasLeft > OriginalLeft)
            {
                delta = this.CanvasLeft - OriginalLeft;
                if (delta > GanttChart.ActualWidth)
                {
                    delta = GanttChart.ActualWidth;
                }
                left = left - delta;
                width = width + delta;
            }
            // Continuing the example with ViewWidth 150: 100 + 100 overflows by 50, so the width
            // grows to 150.
            if (left + width > ViewWidth)
            {
                delta = left + width - ViewWidth;
                if (delta > GanttChart.ActualWidth) delta = GanttChart.ActualWidth;
                width += delta;
            }
            return new Rect { Width = width, X = left };
        }

        /// <summary>
        /// Parents add 14 px for the polygon's overhang, which the rectangle and milestone cases do
        /// not have.
        /// </summary>
        private double GetVisualBoundingWidth()
        {
            if (IsParent) return BarWidth + 14;
            else
                return BarWidth;
        }
        /// <summary>
        /// Holds one bottom-border request made before the template exists. A thickness above 0
        /// makes OnApplyTemplateDelayed replay it.
        /// </summary>
        double tempBottomBorderThickness;
        Color tempBottomBorderColor;
        /// <summary>
        /// Before the template is applied, only the latest request is kept. Afterwards each call
        /// adds a border at once.
        /// </summary>
        public void AddBottomBorder(double bottomBorderThickness, Color color)
        {
            if (IsTemplateApplied)
                AddBottomBorderPrivate(bottomBorderThickness, color);
            else
            {
                this.tempBottomBorderColor = color;
                this.tempBottomBorderThickness = bottomBorderThickness;
            }
        }

        /// <summary>
        /// Adds a border with a 1 px bottom line to the Canvas that GetChild finds in the template,
        /// sized to ViewWidth by this bar's Height through bindings, so it follows both as they
        /// change.
        /// </summary>
        private void AddBottomBorderPrivate(double bottomBorderThickness, Color color)
        {
            // The border goes into this Canvas as an extra child, and the shapes the template
            // defines stay as they are.
            Canvas rootTemplateCanvas = this.GetChild<Canvas>(true);

            Border borderToAdd = new Border();
            borderToAdd.BorderThickness = new Thickness(0, 0, 0, 1);
            borderToAdd.BorderBrush = new SolidColorBrush(color);
            // Z-index -3 puts the line behind the bar shapes in the canvas.
            Panel.SetZIndex(borderToAdd, -3);
            // Width follows ViewWidth, so the line spans the whole visible row and not just the
            // bar.
            Binding b = new Binding("ViewWidth");
            b.Source = this;
            borderToAdd.SetBinding(FrameworkElement.WidthProperty, b);
            b = new Binding("Height");
            b.Source = this;
            borderToAdd.SetBinding(FrameworkElement.HeightProperty, b);

            rootTemplateCanvas.Children.Add(borderToAdd);
        }
       

        #region Child elements
        /// <summary>
        /// Template parts, filled in by OnApplyTemplateDelayed and null until then or when the
        /// template lacks them.
        /// </summary>
        Rectangle barRectangle;
        Polygon barPolygon;
        Rectangle progressRect;
        Border resizeCueBorder;
        Line connectorCueLine;
        /// <summary>
        /// False until OnApplyTemplateDelayed finishes; it gates OnRecomputeLocation and
        /// AddBottomBorder.
        /// </summary>
        bool isTemplateApplied = false;
        #endregion
        
        /// <summary>
        /// Set to the default diamond in the constructor and changed only by UpdateColors.
        /// </summary>
        PointCollection resolvedMilestonePoints;
        Thumb taskResizeThumb, progressPercentResizeThumb, depConnectorThumb;
        ToolTip taskTooltip;
        Button browseToTaskCueLeft, browseToTaskCueRight;


	}
}
