using System;

namespace MelleRa.Windows.Controls.Gantt
{
	/// <summary>
	/// Represents event data for events that raise after adding, removing or changing items in Chart.Rows collection .
	/// </summary>
	public class GanttChartRowEventArgs : EventArgs
	{
		/// <summary>
		/// The new data row being added, or the data row that has been removed, or the data row that
		/// has been changed, in Chart.Rows collection.
		/// </summary>
		public object Row
		{
			get;
			private set;
		}

		/// <summary>
		/// The row is fixed at construction; handlers can read it but not replace it.
		/// </summary>
		public GanttChartRowEventArgs(object newRow)
		{
			Row = newRow;
		}
	}
}
