using System;
using System.Windows.Controls;
using System.Windows;
using MelleRa.Windows.Controls.Gantt.ValueConverters;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Couples a Slider to GanttBase.BaseTimeUnitWidth in both directions, on a logarithmic scale.
    /// </summary>
    public class ZoomSliderBinder
    {
        Slider ZoomSlider;
        GanttBase GanttBase;

        public ZoomSliderBinder(Slider zoomSlider, GanttBase gantt)
        {
            // A null gantt is not checked here. It fails later, when the Zoomed event is
            // subscribed.
            if (zoomSlider == null) throw new Exception("zoomSlider cannot be null in the call to ZoomSliderBinder.");

            this.GanttBase = gantt;

            ZoomSlider = zoomSlider;
            ZoomSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(zoomSlider_ValueChanged);

            // Bind the value presented as a tooltip to the value of the slider.
            Binding b = new Binding("Value");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            b.Converter = new ZoomSliderTooltipText(ZoomSlider);
            ZoomSlider.SetBinding(ToolTipService.ToolTipProperty, b);

            // This binder is coupled to the events of "GanttChart".
            this.GanttBase.Zoomed += new ZoomedEventHandler(GanttBase_Zoomed);

            UpdateZoomValues();
        }

        void GanttBase_Zoomed(object sender, ZoomedEventArgs args)
        {
            // A hidden slider is not resynced. It catches up on the next zoom after it becomes
            // visible.
            if (ZoomSlider.Visibility == Visibility.Visible)
                UpdateZoomValues();
        }

        void zoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double zoomValue = (double)e.NewValue;

            // Skips changes caused by UpdateZoomValues writing to the slider, so the sync does not
            // feed back into the gantt.
            if (GanttBase != null && !_ignoreZoomValueChange)
            {
                zoomValue = ConvertSliderValueToZoomValue(zoomValue);

                GanttBase.ValidateAndSetBaseTimeUnitWidth(zoomValue);
            }
        }

        /// <summary>
        /// The slider is presented in a log scale. So we need to convert the BTUW value in a logarithmic
        /// scale from the BTUWMin and the BTUWMax, into a value in a linear scale from sliderMin and sliderMax.
        /// </summary>
        private double ConvertSliderValueToZoomValue(double sliderVal)
        {
            var sliderMin = ZoomSlider.Minimum;
            var sliderMax = ZoomSlider.Maximum;
            var zoomMin = Math.Log(GanttBase.BaseTimeUnitWidthMinimum);
            var zoomMax = Math.Log(GanttBase.BaseTimeUnitWidthMaximum);
            var scale = (zoomMax - zoomMin) / (sliderMax - sliderMin);

            // Maps linearly in log space. With a minimum of 1, a maximum of 100 and a slider range
            // of 1 to 50, a value of 25.5 gives exp(ln100/2), which is 10.
            return Math.Exp(zoomMin + scale * (sliderVal - sliderMin));
        }

        /// <summary>
        /// The inverse of the function used in ConvertSliderValueToZoomValue.
        /// </summary>
        private double ConvertZoomValueToSliderValue(double zoomVal)
        {
            var sliderMin = ZoomSlider.Minimum;
            var sliderMax = ZoomSlider.Maximum;
            var zoomMin = Math.Log(GanttBase.BaseTimeUnitWidthMinimum);
            var zoomMax = Math.Log(GanttBase.BaseTimeUnitWidthMaximum);
            var scale = (zoomMax - zoomMin) / (sliderMax - sliderMin);

            // Assumes zoomVal is greater than 0 and that the slider Minimum differs from the
            // Maximum. Otherwise Log or the division gives NaN or Infinity.
            return (Math.Log(zoomVal) - zoomMin) / scale + sliderMin;
        }

        bool _ignoreZoomValueChange = false;

        public void UpdateZoomValues()
        {
            var zoomValue = GanttBase.BaseTimeUnitWidth;

            _ignoreZoomValueChange = true;

            try
            {
                // The range is set before Value, so the value is clamped against the final range.
                // Changing the range can itself raise ValueChanged, which the ignore flag also
                // suppresses.
                ZoomSlider.Minimum = 1;
                ZoomSlider.Maximum = 50;

                ZoomSlider.Value = ConvertZoomValueToSliderValue(zoomValue);
            }
            finally
            {
                _ignoreZoomValueChange = false;
            }
        }

    }
}
