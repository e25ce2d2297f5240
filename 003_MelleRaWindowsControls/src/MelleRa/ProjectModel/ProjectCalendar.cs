/*
 * Wraps calendar XML elements and indexes them by UID. For a base calendar, the constructor sorts
 * each WeekDay child into a regular weekday or a dated exception. It expands every exception range
 * into one ExceptionDay per day and packs the results into a CalendarWithExceptions. Schedule
 * turns that into a WorkTimeSchedule on first read and caches it. ProjectCalendarCollection
 * updates a UID map from its Add and Remove notifications, so GetCalendarById is a dictionary
 * lookup.
 */
namespace MelleRa.ProjectModel
{
	using System;
	using System.Collections.Generic;
	using MelleRa.Windows.Controls.Gantt;
	using System.Xml.Linq;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
    
	public class ProjectCalendarCollection : ObservableCollection<ProjectCalendar>
	{
		/// <summary>
		/// Filled only from Add and Remove notifications. A second calendar with the same ID
		/// replaces the first in the map, while both stay in the list.
		/// </summary>
		private Dictionary<int, ProjectCalendar> _dictCalendarsById = new Dictionary<int, ProjectCalendar>();
		public ProjectCalendar GetCalendarById(int id)
		{
			if (!_dictCalendarsById.ContainsKey(id))
				return null;
			return _dictCalendarsById[id];
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach(ProjectCalendar pc in e.NewItems)
				{
					_dictCalendarsById[pc.ID] = pc;
				}
			}
			else if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				foreach (ProjectCalendar pc in e.OldItems)
				{
					_dictCalendarsById.Remove(pc.ID);
				}
			}
			base.OnCollectionChanged(e);
		}
	}

	public class ProjectCalendar
	{
		private XElement _calendarElem;

		/// <summary>
		/// Parsing runs only when IsBaseCalendar holds, and a missing IsBaseCalendar element counts
		/// as true; for any other calendar only ID is set.
		/// </summary>
		internal ProjectCalendar(XElement calendar)
		{
			_calendarElem = calendar;
			ID = GetUID(_calendarElem);
			if (IsBaseCalendar)
			{
				XElement ndWeekDays = _calendarElem.Element(Project.ProjectXMLNamespace + "WeekDays");
				IEnumerable<XElement> weekDays = ndWeekDays.Descendants(Project.ProjectXMLNamespace + "WeekDay");
				List<WeekDay> lstWeekDays = new List<WeekDay>();
				ExceptionList lstWorkingDayExceptions = new ExceptionList();
				ExceptionList lstNonWorkingDayExceptions = new ExceptionList();
				foreach (XElement element in weekDays)
				{
					// A DayType above zero marks a regular weekday. Zero, a missing DayType
					// (GetWeekDay returns 0) and negative numbers all take the exception branch.
					int i = GetWeekDay(element);
					if (i > 0)
					{
						ProjectWeekDay weekDay = new ProjectWeekDay(element);
						lstWeekDays.Add(weekDay as WeekDay);
					}
					else
					{
						// It is an exception element
						bool isWorking = ProjectWeekDay.IsDayWorking(element);
						List<DateTime> dates = GetDaysRangeInWeekDay(element);
						foreach (DateTime dt in dates)
						{
							// Each day of the range gets its own list of the working times.
							List<WorkDayWorkingTime> lstWorkingTimes = new List<WorkDayWorkingTime>();
							// ParseWorkingTimes searches descendants, so passing the WeekDay
							// element itself finds the WorkingTime nodes nested under its
							// WorkingTimes child.
							ProjectWeekDay.ParseWorkingTimes(element, lstWorkingTimes);
							ExceptionDay ed = new ExceptionDay(dt.Date.ToShortDateString(), dt, lstWorkingTimes);
							if (isWorking)
								lstWorkingDayExceptions.Add(ed);
							else
								lstNonWorkingDayExceptions.Add(ed);
						}
					}
				}
				string value = "Calendar ID: " + ID;
				Calendar weekCalendar = new Calendar(ID, lstWeekDays, value);
				List<WeekDay> lstExceptions = new List<WeekDay>();
				// Seven placeholders, one per weekday, fill the weekday-exception slot; the dated
				// exceptions travel in the two lists instead.
				for (int index = 0; index < 7; index++)
					lstExceptions.Add(WeekDay.Undefined);
				_calWithExceptions = new CalendarWithExceptions(weekCalendar, lstExceptions, lstWorkingDayExceptions, lstNonWorkingDayExceptions);
			}
		}

        public int ID { get; private set; }

		private CalendarWithExceptions _calWithExceptions;
		private WorkTimeSchedule _schedule;
		public WorkTimeSchedule Schedule
		{
			get 
			{
				// Built on the first read only; every later read returns the same schedule object.
				if(_schedule == null)
					_schedule = CalendarWithExceptions.CreateWorkTimeSchedule(_calWithExceptions);
				return _schedule;
			}
		}
		private int GetUID(XElement calElem)
		{
			XElement nmUID = calElem.Element(Project.ProjectXMLNamespace + "UID");
			if (nmUID == null)
				return -1;
			// The explicit XElement conversion throws if the UID text is not an integer.
			return (int)nmUID;
		}

		private int GetWeekDay(XElement weekDayElem)
		{
			XElement nmDayType = weekDayElem.Element(Project.ProjectXMLNamespace + "DayType");
			if (nmDayType == null)
				return 0;
			return (int)nmDayType;
		}

		private List<DateTime> GetDaysRangeInWeekDay(XElement weekDayElem)
		{
			List<DateTime> lstDates = new List<DateTime>();
			XElement nmTimePeriod = weekDayElem.Element(Project.ProjectXMLNamespace + "TimePeriod");
			if (nmTimePeriod == null)
				return lstDates;

			// Each listed value keeps FromDate's time of day, and ExceptionDay gets its name from
			// dt.Date. Example: FromDate on day D at 08:00 and ToDate on D+2 at 23:59 give D, D+1
			// and D+2, each at 08:00.
			DateTime fromDate = (DateTime)nmTimePeriod.Element(Project.ProjectXMLNamespace + "FromDate");
			DateTime toDate = (DateTime)nmTimePeriod.Element(Project.ProjectXMLNamespace + "ToDate");
			DateTime dt = fromDate;
			// do-while adds the start date even when the range is empty or reversed, and ends
			// with ToDate's own day (MS Project writes ToDate as that day's 23:59).
			do
			{
				lstDates.Add(dt);
				dt = dt + TimeSpan.FromDays(1);
			}
			while (dt.Date <= toDate.Date);
			return lstDates;
		}

		public bool IsBaseCalendar
		{
			get
			{
				XElement elemIsBase = _calendarElem.Element(Project.ProjectXMLNamespace + "IsBaseCalendar");
				if (elemIsBase == null)
					return true;

				return (bool)elemIsBase;
			}
		}

		public int BaseCalendarID
		{
			get
			{
				XElement elemIsBase = _calendarElem.Element(Project.ProjectXMLNamespace + "BaseCalendarUID");
				if (elemIsBase == null)
					return -1;

				return (int)elemIsBase;
			}
		}
	}
}
