using System;
using System.Windows.Data;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// The progress bar is drawn in the middle half of the task item.
    /// </summary>
    public class TaskItemHeightToCompletedMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double margin = (double)value / 4;
            return new Thickness(0, margin, 0, margin);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
