using System;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// HighlightChanged only toggles; the line is highlighted while the mouse is over it or a related item is highlighted.
    /// </summary>
    public class DepLineHighlightChangedToBoolConverter : IValueConverter
    {
        private GanttDependencyLine _line;

        public DepLineHighlightChangedToBoolConverter(GanttDependencyLine line)
        {
            _line = line;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return _line._mouseHover || _line.IsRelatedItemHighlighted;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
