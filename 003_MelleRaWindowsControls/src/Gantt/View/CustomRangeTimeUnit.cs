/*
 * Holds one custom range segment's pixel width and left canvas offset with its CustomRangeInfo,
 * and offers that info's DataTemplate for rendering it; all three values are fixed at
 * construction.
 */
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class CustomRangeTimeUnit : DependencyObject
    {
        public double Width { get; private set; }

        public double CanvasLeft { get; private set; }

        /// <summary>
        /// Template to be used for rendering the content.
        /// </summary>
        public DataTemplate ContentTemplate
        {
            get
            {
                // Reads through to the info on every get, so a null CustomRangeInfo makes this
                // getter throw.
                return this.CustomRangeInfo.DataTemplate;
            }
        }

        public CustomRangeInfo CustomRangeInfo { get; private set; }

        public CustomRangeTimeUnit(double width, double canvasLeft, CustomRangeInfo customRangeInfo)
        {
            Width = width;
            CanvasLeft = canvasLeft;
            this.CustomRangeInfo = customRangeInfo;
        }
    }
}
