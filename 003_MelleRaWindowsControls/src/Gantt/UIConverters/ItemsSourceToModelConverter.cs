/*
 * Converts the Gantt control's ItemsSource into its model by going through the control's data
 * connection. The bound value itself is never read: the converter only uses the change as a signal
 * to rebuild. It is one-way only.
 */
using System;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// Turns the GanttControl's ItemsSource into its model through the control's data connection.
    /// </summary>
    public class ItemsSourceToModelConverter : IValueConverter
    {
        private GanttControl _ganttControl;

        public ItemsSourceToModelConverter(GanttControl ganttControl)
        {
            _ganttControl = ganttControl;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The connection must take in the new source before Model is read, or the binding
            // would get the model built for the old source.
            _ganttControl.DataConnection.OnItemsSourceUpdated();
            return _ganttControl.DataConnection.Model;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; a TwoWay binding would throw.
            throw new NotImplementedException();
        }
    }
}
