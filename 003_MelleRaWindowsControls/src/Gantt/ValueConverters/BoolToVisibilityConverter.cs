/*
 * Maps a bool to Visibility and back, with a subclass that inverts the mapping; false maps to
 * Collapsed unless the constructor asks for Hidden.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Set only by the subclass constructor; the converter parameter is never consulted.
        /// </summary>
        protected bool Reverse { get; set; }
        public BoolToVisibilityConverter() : this(false)
        {
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="BoolToVisibilityConverter"/> class.
		/// </summary>
		/// <param name="useHiddenInsteadOfCollapse">if set to <c>true</c> uses Hidden visibility instead of Collapsed visibility</param>
        private bool useHiddenInsteadOfCollapse = false;
        public BoolToVisibilityConverter(bool useHiddenInsteadOfCollapse)
        {
            this.useHiddenInsteadOfCollapse = useHiddenInsteadOfCollapse;
        }
        
        /// <summary>
        /// Example: false with useHiddenInsteadOfCollapse gives Hidden and without it gives
        /// Collapsed; Reverse swaps which input gets Visible.
        /// </summary>
        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool val = (bool)value;
            if (!Reverse)
                return val ? Visibility.Visible : (this.useHiddenInsteadOfCollapse ? Visibility.Hidden : Visibility.Collapsed);
            else
                return val ? (this.useHiddenInsteadOfCollapse ? Visibility.Hidden : Visibility.Collapsed) : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Visible counts as shown, so Hidden and Collapsed both convert back to false, or
            // to true when reversed.
            Visibility visibility = (Visibility)value;
            if (!Reverse)
                return visibility == Visibility.Visible ? true : false;
            else
                return visibility == Visibility.Visible ? false : true;
        }
    }

    public class ReverseBoolToVisibilityConverter : BoolToVisibilityConverter
    {
        /// <summary>
        /// Chains to the parameterless constructor, so the reversed converter always uses
        /// Collapsed.
        /// </summary>
        public ReverseBoolToVisibilityConverter() : base()
        {
            this.Reverse = true;
        }
    }
}
