/*
 * Reads weekday XML into the Gantt WeekDay model. DayWorking sets whether the day works, and each
 * WorkingTime element becomes a span on the day's WorkingTimes list. ProjectCalendar also calls
 * the static helpers for exception entries, which use the same element shape.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using MelleRa.Windows.Controls.Gantt;

namespace MelleRa.ProjectModel
{
	public class ProjectWeekDay : WeekDay
	{
		private XElement _weekDay;

		internal ProjectWeekDay(XElement weekDay)
		{
			_weekDay = weekDay;
			XElement nmIsWorkingDay = _weekDay.Element(Project.ProjectXMLNamespace + "DayWorking");
			IsWorkingDay = IsDayWorking(_weekDay);

			XElement elemWorkTimes = _weekDay.Element(Project.ProjectXMLNamespace + "WorkingTimes");

			ParseWorkingTimes(elemWorkTimes, this.WorkingTimes);
		}

		public static bool IsDayWorking(XElement weekDayElem)
		{
			XElement nmIsWorkingDay = weekDayElem.Element(Project.ProjectXMLNamespace + "DayWorking");
			// A missing DayWorking element counts as a working day.
			if (nmIsWorkingDay == null)
				return true;
			return (bool)nmIsWorkingDay;
		}

		public static void ParseWorkingTimes(XElement elem, List<WorkDayWorkingTime> workingTimes)
		{
			// A null element adds nothing to the list.
			if (elem != null)
			{
				var workTimes = elem.Descendants(Project.ProjectXMLNamespace + "WorkingTime");
				ProjectWorkDayWorkingTime pwwt;
				foreach (XElement wt in workTimes)
				{
					pwwt = new ProjectWorkDayWorkingTime(wt);
					// A span from 00:00 to 00:00 is read as the whole day, 0 to 24 hours.
					if (pwwt.From == TimeSpan.Zero && pwwt.From == pwwt.To)
						workingTimes.Add(new WorkDayWorkingTime(new TimeSpan(0, 0, 0), new TimeSpan(24, 0, 0)));
					else
						workingTimes.Add(pwwt as WorkDayWorkingTime);
				}
			}
		}
	}

	public class ProjectWorkDayWorkingTime : WorkDayWorkingTime
	{
		internal ProjectWorkDayWorkingTime(XElement workTime)
		{
			XElement elemFrom = workTime.Element(Project.ProjectXMLNamespace + "FromTime");
			// A missing FromTime or ToTime element passes null to Utils.ToTimeOfDay.
			From = Utils.ToTimeOfDay((string)elemFrom);

			XElement elemTo = workTime.Element(Project.ProjectXMLNamespace + "ToTime");
			To = Utils.ToTimeOfDay((string)elemTo);
		}
	}
}
