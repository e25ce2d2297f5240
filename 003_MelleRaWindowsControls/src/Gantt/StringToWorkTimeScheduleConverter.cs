/*
 * One-way WPF binding converter that turns a calendar definition string into a WorkTimeSchedule
 * through Calendar.CreateSchedule. Null or empty text gives null, a non-string value fails the
 * cast, malformed text throws from the parser, and ConvertBack is not supported.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    using System;
    using System.Globalization;

    using System.Windows.Controls;
    using System.Windows.Data;

    public class StringToWorkTimeScheduleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string scheduleString = (string)value;
            if (String.IsNullOrEmpty(scheduleString))
                return null;
            else
                return Calendar.CreateSchedule(scheduleString);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
