using System;
using System.ComponentModel;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// A resource that activities are assigned to.
    /// </summary>
    public interface IGanttResource : INotifyPropertyChanged, IDisposable
    {
        string ResourceID { get; }

        string ResourceName { get; }

        WorkTimeSchedule Schedule { get; }
    }
}
