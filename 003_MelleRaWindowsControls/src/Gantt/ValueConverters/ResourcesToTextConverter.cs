/*
 * One-way binding converter that renders a ResourceAssignmentCollection as comma-separated
 * resource names with rounded percentages, such as "Fred [50%],Mary", through
 * ConverterUtils.GetResourcesText.
 */
using System;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    internal class ResourcesToTextConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ResourceAssignmentCollection assgns = value as ResourceAssignmentCollection;

            // false selects names over IDs, and true rounds the percentages to whole numbers.
            return ConverterUtils.GetResourcesText(assgns, false, true);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {       
            throw new NotImplementedException();
        }

        #endregion
    }
}
