/*
 * Turns a user's deletion of a dependency line into a DeleteDependencyAction on the owning
 * GanttControl's model and records it through that control's ActionManager.
 */
using System.Windows;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.View;


namespace MelleRa.Windows.Controls.Gantt
{
    public class GanttModelDependenciesControl : GanttDependenciesControl
    {
        GanttControl GanttControl
        {
            // Yields null when the ancestor found is not a GanttControl.
            get { return ((GanttChartRows)this).GC as GanttControl; }
        }

        protected override void OnRemoveDependencyLine(object depLineSource)
        {
            var action = new DeleteDependencyAction(GanttControl.Model, depLineSource as IActivityDependency, false);
            this.GanttControl.ActionManager.RecordAction(action);
        }
    }
}
