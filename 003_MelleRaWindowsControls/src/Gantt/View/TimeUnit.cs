using System.Windows;
using System.Windows.Controls;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Represents a unit of time that should be displayed, where you will find the text, tooltip and width.
    /// </summary>
    public class TimeUnit : DependencyObject
    {
        #region Dependency properties

        /// <summary>
        /// This property can be used at run-time to store extra information, such as a DateTime
        /// indicating the start of the time unit.
        /// </summary>
        public static readonly DependencyProperty TagProperty
            = DependencyProperty.Register("Tag", typeof(object), typeof(TimeUnit), new PropertyMetadata(null));

        /// <summary>
        /// Plain display text. The header cell uses TextFormat with a DateTime Tag instead.
        /// </summary>
        public static readonly DependencyProperty TextProperty
            = DependencyProperty.Register("Text", typeof(string), typeof(TimeUnit), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty TypeProperty
            = DependencyProperty.Register("Type", typeof(TimeScaleType), typeof(TimeUnit), new PropertyMetadata(TimeScaleType.Days));

        public static readonly DependencyProperty IsHighlightedProperty
            = DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(TimeUnit), new PropertyMetadata(false));

        /// <summary>
        /// Defaults to true, so units never marked otherwise are drawn with the working-time brush.
        /// </summary>
        public static readonly DependencyProperty IsWorkingTimeProperty
            = DependencyProperty.Register("IsWorkingTime", typeof(bool), typeof(TimeUnit), new PropertyMetadata(true));

        #endregion


        #region Properties

        public object Tag
        {
            get
            {
                return GetValue(TagProperty);
            }
            set
            {
                SetValue(TagProperty, value);
            }
        }

        /// <summary>
        /// Text to be displayed for the time unit
        /// </summary>
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// A '|'-separated list of DateTime format strings. The first one that fits is used.
        /// </summary>
        public string TextFormat { get; set; }

        /// <summary>
        /// Text to be displayed as tooltip for the time unit
        /// </summary>
        public string ToolTipText { get; set; }

        /// <summary>
        /// Width of the time unit in pixel
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Tells us the specified type of the time unit. This can be used to determine the color of the time units
        /// in the smart time scale and highlight these too.
        /// </summary>
        public TimeScaleType Type
        {
            get
            {
                return (TimeScaleType)GetValue(TypeProperty);
            }
            set
            {
                SetValue(TypeProperty, value);
            }
        }

        /// <summary>
        /// True if the time unit should be highlighted
        /// </summary>
        public bool IsHighlighted
        {
            get
            {
                return (bool)GetValue(IsHighlightedProperty);
            }
            set
            {
                SetValue(IsHighlightedProperty, value);
            }
        }

        /// <summary>
        /// True if this time unit is recognized as working time (not used 
        /// for the time scale but for the background).
        /// </summary>
        public bool IsWorkingTime
        {
            get
            {
                return (bool)GetValue(IsWorkingTimeProperty);
            }
            set
            {
                SetValue(IsWorkingTimeProperty, value);
            }
        }

        #endregion
    }
}
