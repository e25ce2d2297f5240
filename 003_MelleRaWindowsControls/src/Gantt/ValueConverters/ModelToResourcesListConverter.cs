/*
 * One-way binding converter from a Gantt model to its GanttResources collection. Null passes
 * through as null, and any non-null value that is not an IGanttModel throws InvalidCastException
 * at the cast.
 */
using System;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    internal class ModelToResourcesListConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                IGanttModel dataModel = (IGanttModel)value;
                return dataModel.GanttResources;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
