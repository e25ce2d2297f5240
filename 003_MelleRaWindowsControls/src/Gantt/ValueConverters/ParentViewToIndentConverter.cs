using System;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    /// <summary>
    /// Receives the parent view's IndentLevel: a view is indented one level deeper than its parent;
    /// a view with no parent has level 0.
    /// </summary>
    public class ParentViewToIndentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is int ? (int)value + 1 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
