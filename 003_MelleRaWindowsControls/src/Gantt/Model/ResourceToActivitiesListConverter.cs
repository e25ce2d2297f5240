/*
 * Binding converter that turns a resource into the model's observable list of that resource's
 * activities. The Model property must be set first, and the conversion is one-way.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class ResourceToActivitiesListConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members
        public BaseGanttModel Model { get; set; }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both checks throw a plain Exception instead of returning a fallback value.
            if (this.Model == null) throw new Exception("ResourceToActivitiesListConverter's Convert is called before setting it's Model property.");

            IGanttResource resource = value as IGanttResource;
            if (resource == null) throw new Exception("value passed to ResourceToActivitiesListConverter's Convert method must be of type IGanttResource.");

            return Model.GetResourceActivityList(resource);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
