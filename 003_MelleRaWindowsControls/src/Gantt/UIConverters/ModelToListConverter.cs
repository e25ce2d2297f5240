/*
 * Converts a bound model into the flat list of activity views that the table and chart show. A
 * null value or any object that is not a model gives null, and it is one-way only.
 */
using System;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// Turns the model into the flat list of activity views that the table and chart show.
    /// </summary>
    public class ModelToListConverter : IValueConverter
    {
        private GanttControl _ganttControl;

        public ModelToListConverter(GanttControl ganttControl)
        {
            _ganttControl = ganttControl;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            IGanttModel model = value as IGanttModel;
            if (model == null)
                return null;
            // A new flat list is built for each conversion, so a changed model gives the views a
            // fresh list rather than an updated one.
            return new GanttFlatActivitiesList(model, _ganttControl);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
