using System.Collections.Generic;
using System.Linq;
using Elvedex.RPM.Data.Models;

namespace Elvedex.RPM.Reports.BaseReport
{
	/// <summary>
	/// A task report: keeps the tasks that its rule accepts, as the same items and in their order.
	/// </summary>
	public abstract class ReportBase
	{
		/// <summary>
		/// The tasks that the report is made from.
		/// </summary>
		protected readonly IEnumerable<Work> Tasks;

		protected ReportBase(IEnumerable<Work> tasks)
		{
			Tasks = tasks;
		}

		public IEnumerable<Work> FilterTasks(IEnumerable<Work> tasks)
		{
			return tasks.Where(IsInReport).ToList();
		}

		protected abstract bool IsInReport(Work task);
	}
}
