/*
 * Adapts a project-XML task to the Gantt task model. The start and effort setters recompute
 * EndDate, through the project's base-calendar schedule when there is one. Other properties
 * translate between the XML form and the Gantt form: indent offset by one, WBS star prefix,
 * constraint type, and predecessor links versus a text list. Sort-order requests go out as events,
 * which ProjectTaskList handles by moving the task.
 */
namespace MelleRa.ProjectModel
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using MelleRa.Windows.Controls.Gantt;
	using MelleRa.Windows.Controls.Gantt.Model;
	using System.Xml.Linq;

	public class ProjectTask : XElementTask
	{
		public ProjectTask(XElement element, XElementSubElementNames names, XNamespace ns, XDocument doc, Project project)
			: base(element, names, ns, doc)
		{
			_project = project;
			// IsInit stays false here; while it is false, ProjectTaskList skips assignment updates
			// for this task.
			IsInit = false;
			Type = ProjectTaskType.FixedUnits;
		}

		private Project _project;
		public Project Project { get { return _project; } }

		internal bool IsInit { get; set; }


		public override DateTime StartDate
		{
			get
			{
				return base.StartDate;
			}
			set
			{
				if (value != base.StartDate)
				{
					base.StartDate = value;
					UpdateFinish();
				}
			}
		}

		public override TimeSpan Effort
		{
			get
			{
				return base.Effort;
			}
			set
			{
				if (value != base.Effort)
				{
					base.Effort = value;
					UpdateFinish();
				}
			}
		}

		public void UpdateFinish()
		{
			// Without a base calendar, the end is start plus effort on the clock: 08:00 plus 16
			// hours ends at 00:00 the next day. With a base calendar, GetEnd lays the effort over
			// the schedule.
			if (Project.BaseCalendar == null)
				EndDate = StartDate + Effort;
			else
				EndDate = this.Project.BaseCalendar.Schedule.GetEnd(StartDate, Effort);
		}

		public override int SortOrder
		{
			get
			{
				// The getter always returns 0, so setting any nonzero value raises
				// SortOrderChanged, and ProjectTaskList then moves the task.
				return 0;
			}
			set
			{
				if (!(SortOrder == value))
				{
					OnSortOrderChanged(value);
				}
			}
		}

        private string _assignedResources = string.Empty;
        public override string AssignedResources
        {
            get
            {
                return _assignedResources;
            }
            set
            {
                if (AssignedResources != value)
                {
                    // When the XML holds no effort, Duration is copied into Effort first. That
                    // setter runs UpdateFinish before the new resources are stored and announced.
                    if (GetEffortInSource() == TimeSpan.Zero)
                        Effort = this.Duration;
                    _assignedResources = value;
                    OnPropertyChanged("AssignedResources");
                }
            }
        }

        public override DateTime PreferredStartTime
        {
            get
            {
                int ct = GetIntDescendantValue("ConstraintType", 0);
                // Any other constraint type gives today's date at midnight, its local-date ticks
                // labelled as Utc.
                if (ct == 4) // StartNoEarlierThan
                {
                    return base.PreferredStartTime;
                }
                else
                    return new DateTime(DateTime.Today.Ticks, DateTimeKind.Utc);
            }
            set
            {
                // Every write also sets ConstraintType 4, so the getter then returns the stored
                // value.
                base.PreferredStartTime = value;
                
                // StartNoEarlierThan:
                SetIntDescendantValue("ConstraintType", 4);
            }
        }

        public override int IndentLevel
        {
            get
            {
                // The stored level is one deeper than the Gantt level: a stored 2 shows as 1, and
                // setting 1 stores 2.
                return base.IndentLevel - 1;
            }
            set
            {
                base.IndentLevel = value + 1;
            }
        }

        public TimeSpan RemainingWork
        {
            get
            {
                // Effort less the completed share: 10 hours at 30 percent gives 10h - 3h = 7h.
                return Effort - TimeSpan.FromTicks((long)(Effort.Ticks * (ProgressPercent / 100.0)));
            }
        }

		public event SortOrderChangedEventHandler SortOrderChanged;
		private void OnSortOrderChanged(int newOrder)
		{
			if (SortOrderChanged != null)
				SortOrderChanged(this, new SortOrderChangedEventArgs(newOrder));
		}

        private string _predIndices = null;
        public override string PredecessorIndices
        {
            get
            {
                // Built from the XML links on the first read and cached; the setter replaces both
                // the cache and the links.
                if (_predIndices == null)
                    _predIndices = PreparePredIndicesString();

                return _predIndices;
            }
            set
            {
                if (_predIndices != value)
                {
                    _predIndices = value;
                    UpdatePredIndicesString(value);
                }
            }
        }

        public override string WBS
        {
            get
            {
                // Manual WBS codes get a leading '*'. The setter strips all leading stars, so a
                // displayed value written back stores the plain code.
                if (Project.ReadWBSIDsAsManual)
                    return '*' + base.WBS;
                else
                    return base.WBS;
            }
            set
            {
                string v = value.TrimStart('*');
                base.WBS = v;
            }
        }

        private string PreparePredIndicesString()
        {
            // Each link yields its predecessor UID, then a type suffix (FinishToStart, the
            // default, adds none), then the lag in hours with its sign. Example: UID 3,
            // StartToStart, 2 hours of lag gives "3SS+ 2". Links are joined with commas, and the
            // trailing comma is trimmed.
            var predLinks = XElement.Elements(Namespace + SubElemNames.PredecessorIndicesField);
            string predString = string.Empty;
            foreach (var predLink in predLinks)
            {
                predString += (string)predLink.Elements(Namespace + "PredecessorUID").First();

                DependencyType type = DependencyType.FinishToStart;
                var deptypes = predLink.Elements(Namespace + "Type");
                foreach (XElement depType in deptypes)
                {
                    type = Utils.ToDepType((string)depType);
                    break;
                }
                switch (type)
                {
                    case DependencyType.FinishToFinish:
                        predString += "FF";
                        break;
                    case DependencyType.StartToFinish:
                        predString += "SF";
                        break;
                    case DependencyType.StartToStart:
                        predString += "SS";
                        break;
                }

                double lag = 0;
                deptypes = predLink.Elements(Namespace + "LinkLag");
                foreach (XElement depType in deptypes)
                {
                    lag = Utils.TenthOfAMinuteToHours((string)depType);
                    break;
                }
                if (lag > 0)
                {
                    predString += string.Format("+ {0}", lag);
                }
                else if (lag < 0)
                {
                    predString += string.Format("- {0}", -lag);
                }
                predString += ",";
            }
            return predString.Trim(',');
        }

        private void UpdatePredIndicesString(string predString)
        {
            var predLinks = XElement.Elements(Namespace + "PredecessorLink");
            // ToList takes a snapshot first, because removing elements while enumerating the live
            // sequence would end the loop early.
            foreach (XElement predLink in predLinks.ToList())
            {
                predLink.Remove();
            }
            
            if (string.IsNullOrEmpty(predString))
                return;

            int[] isiis;
            DependencyType[] dts;
            TimeSpan[] lds;
            string s;
            // Splits the text into parallel arrays of predecessor numbers, dependency types and
            // lags, one entry per link.
            DataBoundGanttModel.ProcessPredecessorString(predString, 1.0, out isiis, out dts, out lds, out s);

            for (int i = 0; i < isiis.Length; i++)
            {
                int uid = isiis[i];
                // A number found in the project's task map is written as that task's ID; any other
                // number is written as given.
                if (_project.Tasks.ContainsTask(uid))
                    uid = _project.Tasks.GetTaskByID(isiis[i]).ID;
                XElement elemPredecessor =
                    new XElement(Namespace + "PredecessorLink",
                        new XElement(Namespace + "PredecessorUID", uid),
                        new XElement(Namespace + "Type", Utils.ToString(dts[i])),
                        new XElement(Namespace + "LinkLag", Utils.ToLagString(lds[i])));
                this.XElement.Add(elemPredecessor);
            }
        }

        public override string ToString()
        {
            return string.Format("TaskName: {0}, ID: {1}, Start: {2}, End: {3}", TaskName, ID, StartDate, EndDate);
        }		
	}
}
