using System;
using System.Collections.Generic;
using Elvedex.RPM.Data.Models;
using Elvedex.RPM.Reports.BaseReport;

namespace Elvedex.RPM.Reports.OverdueTasks
{
	/// <summary>
	/// The tasks whose planned end, StartTime + Duration, lies before CurrentTime.
	/// </summary>
	public class OverdueTasksReport : ReportBase
	{
		public OverdueTasksReport(IEnumerable<Work> tasks)
			: base(tasks)
		{
			CurrentTime = DateTime.Now;
		}

		/// <summary>
		/// The time the report is made at.
		/// </summary>
		public DateTime CurrentTime { get; set; }

		protected override bool IsInReport(Work task)
		{
			return task.StartTime + task.Duration < CurrentTime;
		}
	}
}
