/*
 * An observable list of header definitions with item-by-item comparison, lookup by scale type,
 * ordered insertion and deep cloning. Both the == operator and IsContentEqual compare items
 * pairwise with the item type's != operator, so two separate lists holding equal items compare
 * equal.
 */
using System;
using System.Collections.ObjectModel;

namespace MelleRa.Windows.Controls.Gantt
{
	/// <summary>
	/// This class represents a collection of <see cref="TimeScaleHeaderDefinition"/> objects.
	/// </summary>
	public class TimeScaleHeaderDefinitions : ObservableCollection<TimeScaleHeaderDefinition>
	{
		public TimeScaleHeaderDefinitions()
		{
		}

		public TimeScaleHeaderDefinitions(TimeScaleHeaderDefinition[] defs)
		{
			foreach (TimeScaleHeaderDefinition def in defs)
				Add(def);
		}

		public static bool IsContentEqual(TimeScaleHeaderDefinitions left, TimeScaleHeaderDefinitions right)
		{
			if(left == null && right == null)
				return true;
			
			// Once both-null has returned true, a single null side returns false before Count is
			// read.
			if( left == null && right != null || 
				left != null && right == null ||
				left.Count != right.Count)
				return false;

			for (int i = 0; i < left.Count; i++)
			{
				if (left[i] != right[i])
					return false;
			}
			
			return true;
		}

		/// <summary>
		/// Hides the settable base indexer with a getter only, so writes through this type's
		/// indexer don't compile.
		/// </summary>
		public TimeScaleHeaderDefinition this[int index]
		{
			get { return base[index]; }
		}

		/// <summary>
		/// Returns the first definition whose Type matches, or null if none does.
		/// </summary>
		public TimeScaleHeaderDefinition this[TimeScaleType type]
		{
			get
			{
				foreach (TimeScaleHeaderDefinition def in this)
				{
					if (def.Type == type)
						return def;
				}
				return null;
			}
		}

		public void InsertInOrder(TimeScaleHeaderDefinition def)
		{
			for (int i = 0; i < Count; i++)
			{
				// Inserts before the first item that compares less than def, which keeps a list
				// sorted in descending order by the item type's < operator; items equal to def
				// stay ahead of it, and def goes last if nothing is smaller.
				if (this[i] < def)
				{
					Insert(i, def);
					return;
				}
			}
			Add(def);
		}

		public void RemoveType(TimeScaleType type)
		{
			// Custom throws; other types remove only the first match, and an absent type does
			// nothing.
			if (type == TimeScaleType.Custom)
				throw new Exception("RemoveType is not supported for TimeScaleType.Custom type.");

			for (int i = 0; i < Count; i++)
			{
				TimeScaleHeaderDefinition def = this[i];
				if (def.Type == type)
				{
					Remove(def);
					return;
				}
			}
		}

		public TimeScaleHeaderDefinitions Clone()
		{
			TimeScaleHeaderDefinitions defs = new TimeScaleHeaderDefinitions();
			defs.Clear();

			foreach (TimeScaleHeaderDefinition def in this)
			{
				TimeScaleHeaderDefinition newDef = def.Clone();
				defs.Add(newDef);
			}

			return defs;
		}

		public static bool operator ==(TimeScaleHeaderDefinitions left, TimeScaleHeaderDefinitions right)
		{
			// Casting to object makes the null checks compare references instead of calling this
			// operator again.
			object n1 = left;
			object n2 = right;

			if (n1 == null && n2 == null)
				return true;
			if ((n1 == null && n2 != null) || (n1 != null && n2 == null))
				return false;
			if (left.Count != right.Count)
				return false;
			
			for (int i = 0; i < left.Count; i++)
			{
				if (left[i] != right[i])
					return false;
			}
			
			return true;
		}

		public static bool operator !=(TimeScaleHeaderDefinitions left, TimeScaleHeaderDefinitions right)
		{
			return !(left == right);
		}
	}
}
