/*
 * Per-dependency look: GanttDependencyLine uses a non-null LineBrush or path style here instead of
 * its own defaults.
 */
using System.Windows.Media;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.View
{
	public class DependencySpecificLook
	{
		public Style DependencyLinePathStyle { get; set; }
		public Brush LineBrush { get; set; }
	}
}
