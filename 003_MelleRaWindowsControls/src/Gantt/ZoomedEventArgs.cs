/*
 * Event data for a zoom, telling handlers whether the view zoomed in (true) or out (false).
 */
using System;

namespace MelleRa.Windows.Controls.Gantt
{
    public class ZoomedEventArgs : EventArgs
    {                
        private bool _zoomedIn;

        public bool ZoomedIn
        {
            get => _zoomedIn;
            private set => _zoomedIn = value;
        }

        public ZoomedEventArgs( bool zoomedIn )
        {
            ZoomedIn = zoomedIn;
        }
    }
}
