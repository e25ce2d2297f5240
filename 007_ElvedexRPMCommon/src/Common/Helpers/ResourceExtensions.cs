using System.Collections.Generic;
using Elvedex.RPM.Data.Models;

namespace Elvedex.RPM.Common.Helpers
{
	public static class ResourceExtensions
	{
		/// <summary>
		/// Every node of the tree in one list, each parent before its children.
		/// </summary>
		public static List<Resource> ResourcesTreeToList(this List<Resource> resources)
		{
			var list = new List<Resource>();
			foreach (var resource in resources)
			{
				list.Add(resource);
				list.AddRange(resource.Children.ResourcesTreeToList());
			}
			return list;
		}

		/// <summary>
		/// The same employee: the same ResourceId.
		/// </summary>
		public static bool IsSameEmployee(this Resource resource, Resource other)
		{
			return resource.ResourceId == other.ResourceId;
		}
	}
}
