/*
 * Hosts the stack of time-scale header rows and handles pointer input on them. Left-button drags
 * go to a zoom tracker or a scroll tracker, chosen by GanttBase's ZoomOptions, its ScrollOptions
 * and the held modifier keys. Mouse moves then go to whichever tracker is dragging until the
 * button is released. When the pointer enters and the options allow it, a zoom slider from the
 * template is centered over the visible part of the chart and shown; leaving hides it again. Size
 * changes report the header height back to the enclosing GanttBase.
 */
using System.Windows.Controls;
using System.Windows;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Input;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class TimeSpanHeaders : ScalePanelRendererBase
    {
        private GanttChart gchart;

        private GanttBase gcontrol;

        private Slider zoomSlider;

        private ZoomSliderBinder zoomSliderBinder;

        private TimeSpanHeaderScrollTracker headerScrollTracker = null;

        private TimeSpanHeaderZoomTracker headerZoomTracker = null;
 
        public TimeSpanHeaders()
        {
            DefaultStyleKey = typeof(TimeSpanHeaders);
            this.SizeChanged += new SizeChangedEventHandler(TimeSpanHeaders_SizeChanged);
            this.Cursor = Cursors.Hand;
            headerScrollTracker = new TimeSpanHeaderScrollTracker(this);
            headerZoomTracker = new TimeSpanHeaderZoomTracker(this);
        }

        void TimeSpanHeaders_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Heights of 4 or less are not reported, so a collapsed header does not overwrite
            // ComputedGridHeaderHeight.
            if (e.NewSize != Size.Empty && e.NewSize.Height > 4)
            {
                GanttBase gc = this.FindAncestor<GanttBase>();
                if (gc != null)
                    gc.ComputedGridHeaderHeight = e.NewSize.Height;
            }
        }

        private Slider ZoomSlider
        {
            get { return zoomSlider; }
            set { zoomSlider = value; }
        }

        private ZoomSliderBinder ZoomSliderBinder
        {
            get { return zoomSliderBinder; }
            set { zoomSliderBinder = value; }
        }

        public override void OnApplyTemplate()
        {
           
            // The slider is an optional template part named zoomSlider. Without it no binder is
            // created, and all slider handling below is skipped.
            ZoomSlider = GetTemplateChild("zoomSlider") as Slider;
            if (ZoomSlider != null)
            {
                ZoomSlider.HorizontalAlignment = HorizontalAlignment.Left;
                ZoomSliderBinder = new ZoomSliderBinder(ZoomSlider, this.GanttBase);
            }
            base.OnApplyTemplate();
        }

        internal GanttChart GanttChart
        {
            get
            {
                // Found on first use and kept for later calls; a null result is looked up again
                // the next time.
                if (gchart == null)
                {
                    gchart = this.FindAncestor<GanttChart>();
                }
                return gchart;
            }
        }

        public GanttBase GanttBase
        {
            get
            {
                // Same lazy lookup as GanttChart: kept once found, and retried while it is null.
                if (gcontrol == null)
                {
                    gcontrol = this.FindAncestor<GanttBase>();
                }
                return gcontrol;
            }
        }

        protected override void OnMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
        {
            // Refreshes the slider's values before the base handles the wheel.
            if (ZoomSliderBinder != null)
                ZoomSliderBinder.UpdateZoomValues();
            base.OnMouseWheel(e);
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            if (ZoomSliderBinder != null && this.GanttChart != null && this.GanttBase != null
                && (this.GanttBase.ZoomOptions & ChartZoomOptions.ShowZoomSliderInHeader) == ChartZoomOptions.ShowZoomSliderInHeader)
            {
                var sv = GanttChart.ScrollViewerElement;
                // Centers the slider on the visible viewport. With HorizontalOffset 300,
                // ViewportWidth 800 and a slider 200 wide, left is 300 + 400 - 100 = 600.
                double left = sv.HorizontalOffset + sv.ViewportWidth / 2 - ZoomSlider.Width/2;
                
                ZoomSlider.Margin = new Thickness(left, 0, 0, 0);

                ZoomSliderBinder.UpdateZoomValues();
                ZoomSlider.Visibility = Visibility.Visible;
                SetVisualState(true);
            }

            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            if (ZoomSlider != null)
                ZoomSlider.Visibility = Visibility.Collapsed;
            SetVisualState(false);
            base.OnMouseLeave(e);
        }
        private bool ShouldZoomWithLeftMouse()
        {
            // Zooming needs the LeftMouseButtonDownDrag flag and no modifier keys at all.
            return (GanttBase.ZoomOptions & ChartZoomOptions.LeftMouseButtonDownDrag) == ChartZoomOptions.LeftMouseButtonDownDrag && (Keyboard.Modifiers == ModifierKeys.None);
        }

        private bool ShouldScrollWithLeftMouse()
        {
            // Scrolling is allowed either by a plain drag with its flag set, or by a Ctrl drag
            // with the Ctrl flag set; any other modifier combination disables it.
            return (GanttBase.ScrollOptions & ChartScrollOptions.LeftMouseButtonDownDrag) == ChartScrollOptions.LeftMouseButtonDownDrag && (Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
               || (GanttBase.ScrollOptions & ChartScrollOptions.CtrlAndLeftMouseButtonDownDrag) == ChartScrollOptions.CtrlAndLeftMouseButtonDownDrag && (Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control);
        }
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            bool handled = false;
            // Zoom is tried first. Scrolling starts only when zoom is not enabled or its tracker
            // did not handle the press.
            if (ShouldZoomWithLeftMouse())
                handled = headerZoomTracker.StartDragging(e, true);

            if (!handled && ShouldScrollWithLeftMouse())
                handled = headerScrollTracker.StartDragging(e, true);
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Only one tracker receives moves, and zoom takes precedence.
            if (headerZoomTracker.IsDragging)
                headerZoomTracker.MouseMovedTo(e);
            else  if (headerScrollTracker.IsDragging)
                headerScrollTracker.MouseMovedTo(e);
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Both trackers stop on release, whichever one started the drag.
            headerZoomTracker.IsDragging = false;
            headerScrollTracker.IsDragging = false;
            base.OnMouseLeftButtonUp(e);
        }

        private void SetVisualState(bool fullyVisible)
        {
            bool switchResult;
            if (fullyVisible)
            {
                // The states FullyVisible and FullyTransparent must exist in the control template
                // for these transitions to have any effect.
                switchResult = VisualStateManager.GoToState(this,
                    "FullyVisible",
                    true);
            }
            else
            {
                switchResult = VisualStateManager.GoToState(this,
                    "FullyTransparent", true);
            }
        }

        internal void UpdateLocalizedStrings()
        {
            // Expects each item container to be a ContentPresenter holding a TimeSpanHeader; each
            // of those headers rebuilds its time units.
            for (int i = 0; i < Items.Count; i++)
            {
                var cp = ItemContainerGenerator.ContainerFromIndex(i) as ContentPresenter;
                var tsh = cp.GetChild<TimeSpanHeader>(false);
                tsh.UpdateTimeUnits();
            }
       
        }
    }
}
