/*
 * Turns a bound value into an int by formatting it as text with the binding's culture and parsing
 * that text.
 */
using System;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    /// <summary>
    /// A bound number or numeric string becomes an int; anything else gives 0.
    /// </summary>
    public class StringToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int result;
            // Null or text that is not a whole number gives 0. For example, "42" gives 42 and
            // "4.5" gives 0.
            if (value == null || !int.TryParse(System.Convert.ToString(value, culture), out result))
                return 0;
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
