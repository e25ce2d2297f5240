using System;
using System.Windows.Media;

namespace MelleRa.Windows.Controls.Gantt.View
{
  /// <summary>
  /// Per-task look overrides; any property left null falls back to the default named in its
  /// summary.
  /// </summary>
  public class TaskSpecificLook
  {
    /// <summary>
    /// Gets or sets the brush that paints the task item's fill.
    /// When not set, it will be the DefaultTaskItemBarFill.
    /// </summary>
    public Brush TaskItemBarFill { get; set; }
    
    /// <summary>
    /// Gets or sets the brush that paints the fill of the part of the task
    /// that represents progress.
    /// When not set, it will be the DefaultTaskItemProgressFill.
    /// </summary>
    public Brush TaskItemProgressFill { get; set; }
    
    /// <summary>
    /// Gets or sets the brush that paints the stroke of the task.
    /// When not set, it will be the DefaultTaskItemBarStroke.
    /// </summary>
    public Brush TaskItemBarStroke { get; set; }
    
    /// <summary>
    /// Gets or sets the brush that paints the stroke of the summary task.
    /// When not set, it will be the DefaultSummaryItemBarStroke.
    /// </summary>
    public Brush SummaryItemBarStroke { get; set; }

    /// <summary>
    /// Gets or sets the points that define the milestone shape.
    /// When not set, it will be the DefaultMilestonePoints.
    /// </summary>
    public PointCollection MilestonePoints { get; set; }

  }

  /// <summary>
  /// Kept only so older code still compiles; it adds nothing to TaskSpecificLook.
  /// </summary>
  [Obsolete("Use the TaskSpecificLook class instead.")]
  public class TaskSpecificColors : TaskSpecificLook
  {
    
  }
}
