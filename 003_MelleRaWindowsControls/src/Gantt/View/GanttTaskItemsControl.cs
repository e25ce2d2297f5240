/*
 * Shows Gantt task bars as items of an ItemsControl, wrapping each data item in a GanttTaskItemBar
 * and telling the enclosing GanttChart when a bar is created or released. The chart is found by
 * walking up the visual tree and cached after the first successful lookup, so creating containers
 * assumes this control already sits inside a GanttChart. Two boolean dependency properties decide
 * the control's own visibility, which is recomputed in the constructor and whenever either
 * property changes. The brush and read-only properties only store values; the code here never
 * reads them, so their effect comes from styles, bindings or the bars.
 */
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// An  <see cref="ItemsControl"/> that represents the tasks bars.
    /// </summary>
    public class GanttTaskItemsControl : GanttItemsControlBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GanttTaskItemsControl"/> class.
        /// </summary>
        public GanttTaskItemsControl()
        {
            // Makes the theme lookup use the style keyed by this type instead of the base class's
            // style.
            this.DefaultStyleKey = typeof(GanttTaskItemsControl);
            // Runs while both properties still hold their registered defaults (toggle true,
            // virtualization false), so a new control starts Visible; later changes arrive through
            // VirtualizationSettingChanged.
            UpdateVisibility();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// With the toggle true, the control is visible only when virtualization is off; with the
        /// toggle false, it is visible only when virtualization is on. For example, toggle true
        /// with virtualization true gives Collapsed, while toggle false with virtualization true
        /// gives Visible. Two instances with opposite toggles that read the same
        /// UseChartVirtualization value are therefore never visible at the same time.
        /// </summary>
        private void UpdateVisibility()
        {
            if (ToggleVisibilityForVirtualizationSetting)
                this.Visibility = UseChartVirtualization ? Visibility.Collapsed : Visibility.Visible;
            else
                this.Visibility = UseChartVirtualization ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Chooses which virtualization state shows this control. It defaults to true, and any
        /// change reapplies visibility at once.
        /// </summary>
        public bool ToggleVisibilityForVirtualizationSetting
        {
            get { return (bool)GetValue(ToggleVisibilityForVirtualizationSettingProperty); }
            set { SetValue(ToggleVisibilityForVirtualizationSettingProperty, value); }
        }

        /// <summary>
        /// Defaults to false, and like the toggle, any change re-runs UpdateVisibility.
        /// </summary>
        public bool UseChartVirtualization
        {
            get { return (bool)GetValue(UseChartVirtualizationProperty); }
            set { SetValue(UseChartVirtualizationProperty, value); }
        }

        /// <summary>
        /// Change callback shared by both virtualization properties. It ignores the old and new
        /// values in the event args and recomputes from the current values of both properties.
        /// </summary>
        private static void VirtualizationSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as GanttTaskItemsControl;
            control.UpdateVisibility();
        }

        //--------------------TaskItemBarStroke------------------------------

        /// <summary>
        /// Gets or sets the Stroke used to paint the task item.
        /// </summary>
        public Brush TaskItemBarStroke
        {
            get { return (Brush)GetValue(TaskItemBarStrokeProperty); }
            set { SetValue(TaskItemBarStrokeProperty, value); }
        }

        //--------------------SummaryItemBarStroke------------------------------

        /// <summary>
        /// Gets or sets the Stroke used to paint the summary item.
        /// </summary>
        public Brush SummaryItemBarStroke
        {
            get { return (Brush)GetValue(SummaryItemBarStrokeProperty); }
            set { SetValue(SummaryItemBarStrokeProperty, value); }
        }

        //--------------------TaskItemBarFill------------------------------

        /// <summary>
        /// Gets or sets the Fill used to paint the task item.
        /// </summary>
        public Brush TaskItemBarFill
        {
            get { return (Brush)GetValue(TaskItemBarFillProperty); }
            set { SetValue(TaskItemBarFillProperty, value); }
        }

        //--------------------TaskItemProgressFill------------------------------

        /// <summary>
        /// Gets or sets the Fill used to paint the task item's progress.
        /// </summary>
        public Brush TaskItemProgressFill
        {
            get { return (Brush)GetValue(TaskItemProgressFillProperty); }
            set { SetValue(TaskItemProgressFillProperty, value); }
        }

        //--------------------SummaryItemBarFill------------------------------

        /// <summary>
        /// Gets or sets the Fill used to paint the summary item.
        /// </summary>
        public Brush SummaryItemBarFill
        {
            get { return (Brush)GetValue(SummaryItemBarFillProperty); }
            set { SetValue(SummaryItemBarFillProperty, value); }
        }        

        /// <summary>
        /// Like the other read-only flags below, this defaults to false and has no change callback,
        /// so setting it only updates the stored value for bindings or templates to read.
        /// </summary>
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
        /// Gets / Sets whether the chart is read only.
        /// </summary>
        public bool IsReadOnly
        {
            // Stored separately from the four specific read-only flags; nothing here links them,
            // so setting this leaves those flags unchanged.
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        #endregion Properties

        #region Properties

        /// <summary>
        /// Backing field for the lazy lookup; it stays null until an ancestor GanttChart is found.
        /// </summary>
        GanttChart _gchart;
        /// <summary>
        /// Cache for the GanttChart object
        /// </summary>
        protected internal GanttChart GanttChart
        {
            get
            {
                // A null result is not cached, so the lookup repeats until the control is inside a
                // GanttChart. Once a chart is found, that same chart is returned even if the
                // control is later moved elsewhere.
                if (_gchart == null)
                    _gchart = this.FindAncestor<GanttChart>();
                return _gchart;
            }
        }

        #endregion Properties

        #region Methods
        /// <summary>
        /// Creates or identifies the element that is used to display 
        /// the given item.
        /// </summary>
        /// <returns><seealso cref="GanttTaskItemBar"/></returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            var taskItemBar = new GanttTaskItemBar(this);
            // Raised for each new container before it is returned. This needs a GanttChart
            // ancestor, because the property returns null otherwise and the call is made on that
            // result.
            this.GanttChart.OnLoadingRow(new GanttChartRowEventArgs(taskItemBar));
            return taskItemBar;
        }
        /// <summary>
        /// Undoes the effects of the PrepareContainerForItemOverride method.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="item"></param>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            // Base cleanup runs first, then the bar is disposed and its bindings are cleared, and
            // only then is the unloading event raised, so handlers receive a bar that has already
            // been torn down.
            base.ClearContainerForItemOverride(element, item);
            // The cast expects a GanttTaskItemBar, which is what GetContainerForItemOverride
            // creates and what IsItemItsOwnContainerOverride accepts as its own container.
            var taskItemBar = (GanttTaskItemBar)element;
            taskItemBar.Dispose();
            taskItemBar.ClearBindings();
            // Pairs with the OnLoadingRow call in GetContainerForItemOverride, so the chart is
            // told once for each container that is released.
            this.GanttChart.OnUnloadingRow(new GanttChartRowEventArgs(taskItemBar));
        }
        /// <summary>
        /// Determines if the specified item is its own container.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already GanttTaskItemBar instances are shown directly with no
            // wrapper, so GetContainerForItemOverride and its OnLoadingRow call are skipped for
            // them; any other item gets a new bar.
            if (item is GanttTaskItemBar)
                return true;
            return false;
        }

        #endregion Methods

        #region Fields

        #region DependencyPropertys

        /// <summary>
        /// Both virtualization properties use VirtualizationSettingChanged as their callback, and
        /// changing either one recomputes Visibility from both values.
        /// </summary>
        public static readonly DependencyProperty ToggleVisibilityForVirtualizationSettingProperty =
            DependencyProperty.Register("ToggleVisibilityForVirtualizationSetting", typeof(bool), typeof(GanttTaskItemsControl),
            new PropertyMetadata(true, VirtualizationSettingChanged));

        public static readonly DependencyProperty UseChartVirtualizationProperty =
            DependencyProperty.Register("UseChartVirtualization", typeof(bool), typeof(GanttTaskItemsControl),
            new PropertyMetadata(false, VirtualizationSettingChanged));

        /// <summary>
        /// The brush properties are registered with no metadata, so each defaults to null and
        /// raises no change callback in this class.
        /// </summary>
        public static readonly DependencyProperty TaskItemBarStrokeProperty = DependencyProperty.Register(
       "TaskItemBarStroke",
       typeof(Brush),
       typeof(GanttTaskItemsControl),
       null);

        public static readonly DependencyProperty SummaryItemBarStrokeProperty = DependencyProperty.Register(
       "SummaryItemBarStroke",
       typeof(Brush),
       typeof(GanttTaskItemsControl), null);

        public static readonly DependencyProperty TaskItemBarFillProperty = DependencyProperty.Register(
       "TaskItemBarFill",
       typeof(Brush),
       typeof(GanttTaskItemsControl),
       null);

        public static readonly DependencyProperty TaskItemProgressFillProperty = DependencyProperty.Register(
       "TaskItemProgressFill",
       typeof(Brush),
       typeof(GanttTaskItemsControl),
       null);

        public static readonly DependencyProperty SummaryItemBarFillProperty = DependencyProperty.Register(
       "SummaryItemBarFill",
       typeof(Brush),
       typeof(GanttTaskItemsControl),
       null);        

        /// <summary>
        /// The four specific read-only flags and IsReadOnly all default to false, so every flag
        /// starts off and none has a change callback.
        /// </summary>
        public static readonly DependencyProperty IsDepLinesReadOnlyProperty =
           DependencyProperty.Register("IsDepLinesReadOnly", typeof(bool), typeof(GanttTaskItemsControl),
           new PropertyMetadata(false));

        public static readonly DependencyProperty IsEffortReadOnlyProperty =
           DependencyProperty.Register("IsEffortReadOnly", typeof(bool), typeof(GanttTaskItemsControl),
           new PropertyMetadata(false));

        public static readonly DependencyProperty IsProgressPercentReadOnlyProperty =
           DependencyProperty.Register("IsProgressPercentReadOnly", typeof(bool), typeof(GanttTaskItemsControl),
           new PropertyMetadata(false));

        public static readonly DependencyProperty IsStartTimesReadOnlyProperty =
          DependencyProperty.Register("IsStartTimesReadOnly", typeof(bool), typeof(GanttTaskItemsControl),
          new PropertyMetadata(false));

        public static readonly DependencyProperty IsReadOnlyProperty =
           DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(GanttTaskItemsControl),
           new PropertyMetadata(false));

        #endregion DependencyPropertys        

        #endregion Fields
    }
}
