/*
 * Maps a bool to bold or normal font weight for one-way bindings.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    public class BoolToBoldConverter : IValueConverter
    {
        public BoolToBoldConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any non-null converter parameter, whatever its value, swaps the mapping so that true
            // gives normal weight.
            bool reverse = parameter != null;

            // The value must be a boxed bool; anything else makes the cast throw.
            bool val = (bool)value;
            if (!reverse)
                return val ? FontWeights.Bold : FontWeights.Normal;
            else
                return val ? FontWeights.Normal : FontWeights.Bold;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
