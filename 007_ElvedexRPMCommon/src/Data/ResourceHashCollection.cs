/*
 * Indexes resources by ResourceId. If two resources share an id, the later one replaces the
 * earlier. The indexer throws for any id that Contains reports as missing.
 */
using System.Collections.Generic;
using Elvedex.RPM.Data.Models;

namespace Elvedex.RPM.Data
{
	/// <summary>
	/// Resources keyed by ResourceId.
	/// </summary>
	public class ResourceHashCollection
	{
		private readonly Dictionary<int, Resource> _resources = new Dictionary<int, Resource>();

		public ResourceHashCollection(List<Resource> resources)
		{
			foreach (var resource in resources)
			{
				_resources[resource.ResourceId] = resource;
			}
		}

		public bool Contains(int id)
		{
			return _resources.ContainsKey(id);
		}

		public Resource this[int id]
		{
			get
			{
				return _resources[id];
			}
		}
	}
}
