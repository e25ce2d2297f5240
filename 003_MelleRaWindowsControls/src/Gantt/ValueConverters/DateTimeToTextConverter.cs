/*
 * Shows a DateTime as text through ToStringType.FromDateTime with RoundToOptions.None. The static
 * ToText lets code outside a binding format a time the same way the converter does.
 */
using System;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    /// <summary>
    /// Shows a date and time as the chart shows proposed start and end times.
    /// </summary>
    public class DateTimeToTextConverter : IValueConverter
    {
        /// <summary>
        /// Static, so it can be called without a converter instance.
        /// </summary>
        public static string ToText(DateTime dateTime)
        {
            return ToStringType.FromDateTime(dateTime, RoundToOptions.None);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything that is not a DateTime, null included, gives null instead of text.
            return value is DateTime ? ToText((DateTime)value) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
