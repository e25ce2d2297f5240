/*
 * A report that keeps tasks with RealEndTime set. A task with only a real start time, or none, is
 * left out.
 */
using System.Collections.Generic;
using Elvedex.RPM.Data.Models;
using Elvedex.RPM.Reports.BaseReport;

namespace Elvedex.RPM.Reports.FinishedTasks
{
	/// <summary>
	/// The tasks that have really ended.
	/// </summary>
	public class FinishedTasksReport : ReportBase
	{
		public FinishedTasksReport(IEnumerable<Work> tasks)
			: base(tasks)
		{
		}

		protected override bool IsInReport(Work task)
		{
			return task.RealEndTime.HasValue;
		}
	}
}
