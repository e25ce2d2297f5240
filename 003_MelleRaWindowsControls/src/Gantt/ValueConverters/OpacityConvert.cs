/*
 * Multiplies the double values of a multi-binding into one opacity. A value that is not a double
 * is skipped and leaves the product unchanged.
 */
using System;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    /// <summary>
    /// Combines the opacities bound to it into one: their product.
    /// </summary>
    public class OpacityConvert : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Starting at 1 makes an empty or all-skipped list give full opacity. For example, 0.5
            // and 0.4 give 0.2.
            double opacity = 1;
            foreach (object value in values)
                if (value is double)
                    opacity *= (double)value;
            return opacity;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
