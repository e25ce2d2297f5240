/*
 * Event data that carries the GanttPrintVisuals for a print operation.
 */
using System;

namespace MelleRa.Windows.Controls.Gantt
{
    public class PrintEventArgs : EventArgs
    {                
        private GanttPrintVisuals _printVisuals;

        public GanttPrintVisuals PrintVisuals
        {
            get => _printVisuals;
            private set => _printVisuals = value;
        }

        public PrintEventArgs( GanttPrintVisuals visuals )
        {
            PrintVisuals = visuals;
        }


        /// <summary>
        /// This constructor leaves PrintVisuals null; only the other constructor sets it.
        /// </summary>
        public PrintEventArgs()
        {

        }
    }
}
