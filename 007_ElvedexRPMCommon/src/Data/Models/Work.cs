using System;
using MelleRa.Windows.Controls.Gantt;

namespace Elvedex.RPM.Data.Models
{
	/// <summary>
	/// A scheduled task: its Gantt row, planned start and duration, real start and end once they
	/// happen, and the ids of the resources that do it.
	/// </summary>
	public class Work
	{
		public TaskInfo TaskInfo { get; set; }

		public DateTime StartTime { get; set; }

		public DateTime? RealStartTime { get; set; }

		public DateTime? RealEndTime { get; set; }

		public TimeSpan Duration { get; set; }

		/// <summary>
		/// Comma-separated resource ids; an entry may carry an allocation, as in "2[50%]".
		/// </summary>
		public string Resources { get; set; }
	}
}
