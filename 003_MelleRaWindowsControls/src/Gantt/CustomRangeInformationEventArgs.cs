/*
 * Event data for the ProvideRepeatingCustomRanges event. It reports the visible time window and
 * collects the CustomRangeInfo entries that handlers add for that window.
 */
using System;
using System.Collections.Generic;

namespace MelleRa.Windows.Controls.Gantt
{
    public class CustomRangeInformationEventArgs : EventArgs
    {
        private DateTime _viewStartTime;
        public DateTime ViewStartTime
        {
            get => _viewStartTime;
            private set => _viewStartTime = value;
        }

        private DateTime _viewEndTime;
        public DateTime ViewEndTime
        {
            get => _viewEndTime;
            private set => _viewEndTime = value;
        }

        private List<CustomRangeInfo> _customRanges;
        public List<CustomRangeInfo> CustomRanges
        {
            get => _customRanges;
            private set => _customRanges = value;
        }


        public CustomRangeInformationEventArgs(DateTime viewStartTime, DateTime viewEndTime)
        {
            ViewStartTime = viewStartTime;
            ViewEndTime = viewEndTime;
            // The list is created empty so handlers can call Add directly. Only the property
            // reference is read-only; the list itself stays mutable.
            CustomRanges = new List<CustomRangeInfo>();
        }
    }
}
