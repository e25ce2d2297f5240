using System.Collections.Generic;

namespace Elvedex.RPM.Data.Models
{
	/// <summary>
	/// A node of the resource tree: a department or an employee, with the resources beneath it.
	/// </summary>
	public class Resource
	{
		public Resource()
		{
			Children = new List<Resource>();
		}

		public int ResourceId { get; set; }

		public string Login { get; set; }

		public string Name { get; set; }

		public bool IsAdmin { get; set; }

		public List<Resource> Children { get; set; }
	}
}
