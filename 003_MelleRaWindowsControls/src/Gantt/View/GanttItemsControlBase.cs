/*
 * Adds nothing to GanttChartRows and serves as the base of GanttDependenciesControl.
 */
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.View
{
	public class GanttItemsControlBase : GanttChartRows
	{
		public GanttItemsControlBase()
		{
		}
	}
}
