namespace MelleRa.Windows.Controls.Gantt.Printing
{
    /// <summary>
    /// Marks the dependency views of the GanttControl.
    /// </summary>
    public interface IGanttControlDependencyView
    {
    }
}
