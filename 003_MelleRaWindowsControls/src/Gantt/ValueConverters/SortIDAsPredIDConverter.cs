/*
 * Rewrites a predecessor string between two numberings, using the GanttControl set in GC. Both
 * directions parse the text with DataBoundGanttModel.ProcessPredecessorString and rebuild it entry
 * by entry with CreateDepStringFor, joined by commas. Convert looks each number up through
 * GC.Model's indexer and writes that activity's SortOrder. ConvertBack searches the activity tree
 * for each SortOrder and writes the activity's ID. A value that is null or not a string passes
 * through unchanged.
 */
using System;
using System.Collections.Generic;
using MelleRa.Windows.Controls.Gantt.Model;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
	public class SortIDAsPredIDConverter : IValueConverter
	{
		/// <summary>
		/// The control whose Model and LagStringUnitsInHours both directions read. Convert throws
		/// if it is unset.
		/// </summary>
		GanttControl sr;
		public GanttControl GC
		{
			get { return sr; }
			set { sr = value; }
		}
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (GC == null)
				throw new Exception("SortIDAsPredIDConverter's GC property is not set. Remember to set this to a valid GanttControl instance before the Convert method get called.");

			if (value == null || !(value is string))
				return value;

			int[] predIDs;
			DependencyType[] depTypes;
			TimeSpan[] lags;
			string errorMsg;

			double lagStringUnitsInHours = GC.LagStringUnitsInHours;
			// Fills three parallel arrays: each predecessor number with its dependency type and
			// lag at the same index.
			DataBoundGanttModel.ProcessPredecessorString(value.ToString(), lagStringUnitsInHours, out predIDs, out depTypes, out lags, out errorMsg);

			string retStr = string.Empty;
			if (predIDs.Length > 0)
			{
				for (int i = 0; i < predIDs.Length; i++)
				{
					int sortid = predIDs[i];
					IActivity act = GC.Model[sortid];
					string actIDstr = CreateDepStringFor(act.SortOrder, depTypes[i], lags[i], lagStringUnitsInHours);
					retStr += actIDstr;
					retStr += ",";
				}
			}
			// Every entry was followed by a comma, so the last one is trimmed here. No
			// predecessors gives an empty string.
			return retStr.TrimEnd(new char[] { ',' });
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null || !(value is string))
				return value;

			int[] predIDs;
			DependencyType[] depTypes;
			TimeSpan[] lags;
			string errorMsg;
			
			double lagStringUnitsInHours = GC.LagStringUnitsInHours;
			DataBoundGanttModel.ProcessPredecessorString(value.ToString(), lagStringUnitsInHours, out predIDs, out depTypes, out lags, out errorMsg);

			string retStr = string.Empty;
			if (predIDs.Length > 0)
			{
				for (int i = 0; i < predIDs.Length; i++)
				{
					int sortid = predIDs[i];
					IActivity act = GetActivityFromSortID(sortid);
					// A SortOrder that matches no activity in the tree is left out of the result.
					if (act == null)
						continue;

					string actIDstr = CreateDepStringFor(act.ID, depTypes[i], lags[i], lagStringUnitsInHours);
					retStr += actIDstr;
					retStr += ",";
				}
			}
			return retStr.TrimEnd(new char[] { ',' }); 
		}
		/// <summary>
		/// Writes the number, then FF, SF or SS for those types (any other type adds no suffix),
		/// then any nonzero lag signed and in lag units. For example, 7 with StartToStart and a
		/// 16-hour lag at 8 hours per unit gives "7SS+2".
		/// </summary>
		private string CreateDepStringFor(int id, DependencyType depType, TimeSpan lag, double lagStringUnitsInHours)
		{
			string retStr = id.ToString();
			switch (depType)
			{
				case DependencyType.FinishToFinish: retStr += "FF"; break;
				case DependencyType.StartToFinish: retStr += "SF"; break;
				case DependencyType.StartToStart: retStr += "SS"; break;
				default: break;
			}
			if (lag > TimeSpan.Zero)
			{
				retStr += "+" + (lag.TotalHours / lagStringUnitsInHours).ToString();
			}
			else if (lag < TimeSpan.Zero)
			{
				retStr += "-" + (-(lag.TotalHours / lagStringUnitsInHours)).ToString();
			}
			return retStr;
		}

		private IActivity GetActivityFromSortID(int sortID)
		{
			return RecursivelyFindSortID(GC.Model.Activities, sortID);
		}

		/// <summary>
		/// Depth-first search that checks a parent before its children. Returns the first activity
		/// with that SortOrder, or null when none has it.
		/// </summary>
		IActivity RecursivelyFindSortID(IEnumerable<IActivity> list, int sortID)
		{
			foreach (IActivity act in list)
			{
				if (act.SortOrder == sortID)
					return act;

				if (act.ChildActivities != null && act.ChildActivities.Count > 0)
				{
					IActivity childAct = RecursivelyFindSortID(act.ChildActivities, sortID);
					if (childAct != null)
						return childAct;
				}
			}
			return null;
		}
	}
}
