using System;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// The bar's height less its standard margins above and below is the height of the item drawn in it.
    /// </summary>
    public class RendererHeightToListViewItemHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Math.Max(0, (double)value - GanttTaskItemBar.MarginForBars * 2);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
