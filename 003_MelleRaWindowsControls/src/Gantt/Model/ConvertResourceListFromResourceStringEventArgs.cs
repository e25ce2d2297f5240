/*
 * Event data that pairs a resource string with a list of resource assignments and a settable
 * ConvertBack flag. Assignments starts as an empty list and can be replaced only inside this
 * class, but handlers may add to it.
 */
using System;
using System.Collections.Generic;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class ConvertResourceListFromResourceStringEventArgs : EventArgs
    {
    
        public String ResourceText { get; set; }

        public IList<ResourceAssignment> Assignments { get; private set; }

        public bool ConvertBack { get; set;}

        public ConvertResourceListFromResourceStringEventArgs(string resourceText, bool convertback)
        {
            Assignments = new List<ResourceAssignment>();
            ResourceText = resourceText;
            ConvertBack = convertback;

        }

    }
}
