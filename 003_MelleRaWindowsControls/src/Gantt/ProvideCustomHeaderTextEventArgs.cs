/*
 * Event data that passes one time to a ProvideCustomHeaderText handler, which answers by setting
 * Text and TooltipText.
 */
using System;

namespace MelleRa.Windows.Controls.Gantt
{
    public class ProvideCustomHeaderTextEventArgs : EventArgs
    {                

        private DateTime _dateTime;

        private string _text;

        private string _tooltipText;

        public DateTime DateTime 
        {
            get => _dateTime;
            private set => _dateTime = value;
        }
        public string Text 
        {
            get => _text;
            set => _text = value;
        }
        public string TooltipText 
        {
            get => _tooltipText;
            set => _tooltipText = value;
        }


        public ProvideCustomHeaderTextEventArgs( DateTime time )
        {
            DateTime = time;
            // Both answers start null and stay null until a handler assigns them.
            Text = null;
            TooltipText = null;
        }
    }
}
