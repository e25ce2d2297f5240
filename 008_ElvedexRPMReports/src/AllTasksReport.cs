/*
 * A report whose rule accepts every task, so FilterTasks returns all the given tasks in their
 * order.
 */
using System.Collections.Generic;
using Elvedex.RPM.Data.Models;
using Elvedex.RPM.Reports.BaseReport;

namespace Elvedex.RPM.Reports.AllTasks
{
	/// <summary>
	/// Every task.
	/// </summary>
	public class AllTasksReport : ReportBase
	{
		public AllTasksReport(IEnumerable<Work> tasks)
			: base(tasks)
		{
		}

		protected override bool IsInReport(Work task)
		{
			return true;
		}
	}
}
