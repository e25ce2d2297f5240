using System;
using System.ComponentModel;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// A link between two activities of the model.
    /// </summary>
    public interface IActivityDependency : INotifyPropertyChanged, IDisposable
    {
        IActivity FromActivity { get; }

        IActivity ToActivity { get; }

        DependencyType Type { get; }

        TimeSpan Lag { get; }

        DateTime ComputeLatestToActivityStartTime();

        void EnsureActivityOrder();
    }
}
