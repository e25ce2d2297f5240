/*
 * Passes a request to remove a dependency line on to the owning FlexyGantt as a delete-dependency
 * call that carries the line's source object.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class FlexyGanttDependenciesControl : GanttDependenciesControl
    {
        FlexyGantt FG 
        {
            get { return GC as FlexyGantt; }
        }

        protected override void OnRemoveDependencyLine(object depLineSource) 
        {
            FG.OnDeleteDependencyClicked(new DeleteDependencyClickedEventArgs(depLineSource));
        }
    }
}
