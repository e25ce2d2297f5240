/*
 * Converts a bound model into the list of dependency views the control draws, paired with the
 * control's current activity views. Anything that is not a model gives null. It is one-way only.
 */
using System;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// Turns the model into the list of dependency views over the control's activity views.
    /// </summary>
    public class ModelToDependenciesListConverter : IValueConverter
    {
        private GanttControl _ganttControl;

        public ModelToDependenciesListConverter(GanttControl ganttControl)
        {
            _ganttControl = ganttControl;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // With as, null or any object that is not a model gives null, so the target shows no
            // dependencies.
            IGanttModel model = value as IGanttModel;
            if (model == null)
                return null;
            // A new list for each conversion, built over the control's ActivityViews at that
            // moment, so dependency lines attach to the views already made.
            return new GanttFlatDependenciesList(model, _ganttControl.ActivityViews, _ganttControl);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
