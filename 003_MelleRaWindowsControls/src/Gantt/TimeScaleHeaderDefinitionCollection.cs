/*
 * Observable list of header definitions whose ToString reports only its size, for example "3
 * TimeScaleHeaderDefinition objects".
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt
{
    public class TimeScaleHeaderDefinitionCollection : ObservableCollection<TimeScaleHeaderDefinition>
    {
        public override string ToString()
        {
            return Count.ToString() + " TimeScaleHeaderDefinition objects";
        }
    }
}
