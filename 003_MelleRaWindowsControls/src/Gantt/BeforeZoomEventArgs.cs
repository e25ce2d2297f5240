/*
 * Carries the base time unit width a zoom would apply. Because it derives from CancelEventArgs, a
 * handler can also set the inherited Cancel flag.
 */
using System.ComponentModel;

using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt
{
    public class BeforeZoomEventArgs : CancelEventArgs
    {
        private double _newbaseTimeUnitWidth;

        public double NewBaseTimeUnitWidth
        {
            get => _newbaseTimeUnitWidth;
            private set => _newbaseTimeUnitWidth = value;
        }

        public BeforeZoomEventArgs( double newBaseTimeUnitWidth )
        {
            NewBaseTimeUnitWidth = newBaseTimeUnitWidth;
        }
    }
}
