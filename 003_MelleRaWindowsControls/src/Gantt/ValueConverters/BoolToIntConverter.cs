/*
 * Turns a bound bool into 1 for true and 0 for false. A value that is not a bool, null included,
 * counts as false and gives 0.
 */
using System;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    /// <summary>
    /// true gives 1, false gives 0.
    /// </summary>
    public class BoolToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value is bool && (bool)value) ? 1 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
