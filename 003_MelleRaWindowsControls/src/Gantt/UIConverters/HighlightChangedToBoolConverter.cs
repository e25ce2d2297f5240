using System;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// HighlightChanged only toggles; the bar is highlighted while the mouse is over it or a related item is highlighted.
    /// </summary>
    public class HighlightChangedToBoolConverter : IValueConverter
    {
        private GanttTaskItemBar _bar;

        public HighlightChangedToBoolConverter(GanttTaskItemBar bar)
        {
            _bar = bar;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return _bar._mouseHover || _bar.IsRelatedItemHighlighted;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
