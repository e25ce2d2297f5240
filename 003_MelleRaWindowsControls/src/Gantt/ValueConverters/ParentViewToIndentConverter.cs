using System;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    /// <summary>
    /// A view is indented one level deeper than its parent view; a view with no parent has level 0.
    /// </summary>
    public class ParentViewToIndentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            IActivityView parentView = value as IActivityView;
            return parentView == null ? 0 : parentView.IndentLevel + 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
