/*
 * Converts a bound bool into a visual effect: true gives a DodgerBlue glow, and anything else
 * gives no effect. It is one-way only.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// A highlighted element gets a glow; otherwise no effect.
    /// </summary>
    public class BoolToHighlightEffectConverter : IValueConverter
    {
        /// <summary>
        /// Only a boxed bool equal to true gives the glow; null, false or any other type returns
        /// null. ShadowDepth 0 centres the blur, so it shows as a glow rather than a cast shadow,
        /// and each call makes a new effect.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool && (bool)value)
                return new DropShadowEffect { ShadowDepth = 0, BlurRadius = 8, Color = Colors.DodgerBlue };
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; a TwoWay binding on this converter would throw.
            throw new NotImplementedException();
        }
    }
}
