/*
 * Formats a slider value as its position between the slider's Minimum and Maximum, in whole
 * percent. The range is read from the slider passed to the constructor each time a value is
 * converted.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    /// <summary>
    /// Shows the zoom slider's position as a percentage of its range.
    /// </summary>
    public class ZoomSliderTooltipText : IValueConverter
    {
        private Slider _slider;

        public ZoomSliderTooltipText(Slider slider)
        {
            _slider = slider;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double range = _slider.Maximum - _slider.Minimum;
            // An empty or inverted range gives null, so there is no division by zero.
            if (range <= 0)
                return null;
            // With Minimum 10, Maximum 50 and value 30: (30 - 10) / 40 * 100 gives "50%".
            return string.Format(culture, "{0:0}%", ((double)value - _slider.Minimum) / range * 100);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
