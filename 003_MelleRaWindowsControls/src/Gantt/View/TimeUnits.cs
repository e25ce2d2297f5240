/*
 * Observable TimeUnit collection that raises change notifications on add and remove.
 */
using System.Collections.ObjectModel;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class TimeUnits : ObservableCollection<TimeUnit>
    { }
}
