/*
 * Declares two option enums: how overlapping task bars are drawn, and which kind of time edit a
 * task bar is undergoing.
 */
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.FlexyGantt;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public enum OverlappedTasksRenderingOptimization
    {
        None,
        ShrinkHeight
    }

    public enum TaskTimeChangingType
    {
        Move,
        ResizeAtEnd,
        ResizeAtStart
    }
}
