/*
 * Converts null to Collapsed and any other value to Visible, so an element shows only while its
 * bound value exists. Collapsed also frees the element's layout space, unlike Hidden. It is
 * one-way only.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// Null gives Collapsed, anything else Visible.
    /// </summary>
    public class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
