/*
 * Defines the callback signatures used to find a task's collapsible parent, its visible parent and
 * a parent's grid children, plus the dependency-info contract whose links can be rerouted.
 */
using System.Collections.Generic;
using MelleRa.ProjectModel;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.FlexyGantt;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public delegate object GetCollapsibleParentCallback(object task);
    public delegate object GetVisibleParentCallback(object task, object collapsibleParent);
    public delegate System.Collections.IEnumerable GetGridChildrenOfParentCallback(object collapsibleParent);
    /// <summary>
    /// Builds the dependency-info object for a link between two tasks with the given dependency
    /// type.
    /// </summary>
    public delegate IFGDependencyInfo CreteReroutedDependencyCallback(
        object start, 
        object end, DependencyType dependencyType);

    public interface IFGDependencyInfo
    {
        object StartTask { get;}

        object EndTask { get; }

        DependencyType DependencyType { get;  }

        /// <summary>
        /// Settable, unlike the other three members, so a rerouted link can be attached after the
        /// info object already exists.
        /// </summary>
        object ReroutedDependency { get; set; }
    }
}
