/*
 * Internal event data that asks handlers whether a proposed NewBTUW value may be used. Allow
 * starts false, so the answer stays false unless some handler sets it to true.
 */
using System;

namespace MelleRa.Windows.Controls.Gantt
{
    class CanAllowBTUWEventArgs : EventArgs
    {
        double _newBTUW = 0;
        public double NewBTUW
        {
            get => _newBTUW;
            private set => _newBTUW = value;
        }

        bool _canAllow = false;
        public bool Allow
        {
            get => _canAllow;
            set => _canAllow = value;
        }

        public CanAllowBTUWEventArgs( double btuw )
        {
            NewBTUW = btuw;
        }
    }
}
