/*
 * Declares two small contracts for gantt data items: one tells the hierarchy view whether to show
 * an expander, the other carries a settable overlap flag.
 */
using MelleRa.ProjectModel;
using MelleRa.Undo;
using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.Windows.Controls.Gantt;
using System.Windows;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public interface IHasHierarchyViewInfo
    {
        bool AlwaysShowExpander { get; }
    }

    public interface ISupportsOverlapInfo
    {
        bool IsOverlapping { get; set; }
    }
   
}
