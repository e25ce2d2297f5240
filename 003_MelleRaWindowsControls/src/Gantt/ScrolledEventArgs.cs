/*
 * Event data that reports a scroll: which orientation moved and the new scroll value. Both are
 * fixed at construction.
 */
using System;

namespace MelleRa.Windows.Controls.Gantt
{
    public class ScrolledEventArgs : EventArgs
    {                
        private ScrollOrientation _orientation;
        private double _newValue;

        public ScrollOrientation Orientation
        {
            get => _orientation;
            private set => _orientation = value;
        }
        public double NewValue 
        {
            get => _newValue;
            private set => _newValue = value;
        }

        /// <summary>
        /// Neither argument is validated; both are stored exactly as passed.
        /// </summary>
        public ScrolledEventArgs( ScrollOrientation orientation, double newValue )
        {
            Orientation = orientation;
            NewValue = newValue;
        }
    }
}
