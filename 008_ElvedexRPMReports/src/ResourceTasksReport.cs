using System.Collections.Generic;
using System.Linq;
using Elvedex.RPM.Data.Models;
using Elvedex.RPM.Reports.BaseReport;

namespace Elvedex.RPM.Reports.ResourceTasks
{
	/// <summary>
	/// The tasks whose Resources list names the Resource's id as a whole entry; an entry may carry
	/// an allocation, as in "2[50%]".
	/// </summary>
	public class ResourceTasksReport : ReportBase
	{
		public ResourceTasksReport(IEnumerable<Work> tasks, Resource resource)
			: base(tasks)
		{
			Resource = resource;
		}

		public Resource Resource { get; set; }

		protected override bool IsInReport(Work task)
		{
			if (Resource == null || task.Resources == null)
			{
				return false;
			}
			var id = Resource.ResourceId.ToString();
			return task.Resources.Split(',').Any(entry => entry.Split('[')[0].Trim() == id);
		}
	}
}
