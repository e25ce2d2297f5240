/*
 * Event data that carries one GanttDependencyLine; the internal constructor means only this
 * assembly creates it.
 */
using System;

namespace MelleRa.Windows.Controls.Gantt.View
{
	public class DependencyLineEventArgs : EventArgs
	{
		public GanttDependencyLine DependencyLine { get; private set; }

		internal DependencyLineEventArgs(GanttDependencyLine depLine)
		{
			DependencyLine = depLine;
		}
	}
}
