using System;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    /// <summary>
    /// Converts a time span to text.
    /// </summary>
    public class TimeSpanToTextConverter : IValueConverter
    {
        /// <summary>
        /// Gets/Sets a value indicating whether to return empty string instead of "00:00:00" for zero values 
        /// </summary>
        public bool ZeroAsEmpty { get; set; }

        /// <summary>
        /// Gets/Sets a value indicating whether to return the time span as is or round it.
        /// </summary>
        public bool UseRoundToOptions { get; set; }

        /// <summary>
        /// Defaults show zero as text and format through ToStringType rather than the raw TimeSpan
        /// string.
        /// </summary>
        public TimeSpanToTextConverter()
        {
            this.ZeroAsEmpty = false;
            this.UseRoundToOptions = true;
        }

        /// <summary>
        /// Converts the given value to text.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a TimeSpan; any other type throws an invalid-cast exception.
            TimeSpan time = (TimeSpan)value;
            // Zero maps to empty text only when ZeroAsEmpty is set; otherwise it is formatted like
            // any other span.
            if (time.Ticks == 0 && this.ZeroAsEmpty)
                return string.Empty;
            else if (this.UseRoundToOptions)
                return ToStringType.FromTimeSpan(time, RoundToOptions.None);
            else
                return time.ToString();
        }

        /// <summary>
        /// Converting text back to a time span is not supported.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
