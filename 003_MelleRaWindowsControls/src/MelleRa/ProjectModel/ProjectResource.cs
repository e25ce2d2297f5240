/*
 * Wraps resource and assignment XML elements as bindable objects and keeps indexed collections of
 * them. Each setter writes its sub-element with SetElementValue and raises PropertyChanged when
 * the value differs or the element is absent, so a first assignment always creates the element.
 * ResourceList, AssignmentsList and ProjectTaskList update lookup dictionaries in
 * OnCollectionChanged before calling the base, so event handlers already see the maps updated.
 * ProjectTaskList also subscribes to each task it holds, marks the top project task dirty on date
 * and effort changes, and moves a task when it asks for a new sort order.
 */
namespace MelleRa.ProjectModel
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Xml;
	using System.Xml.Linq;
	using System.Collections.Specialized;

	public class ProjectResource : XElementWrapper
	{
		public ProjectResource(XElement element, XNamespace ns, XDocument doc)
			: base(element, ns, doc)
		{
		}

		public int ID
		{
			get
			{
				// Reads the UID sub-element and returns -1 when it is absent.
				return GetIntDescendantValue("UID", -1);
			}
			set
			{
				// Adding the element if it is not present in the document
				if (ID != value || XElement.Element(Namespace + "UID") == null)
				{
					XElement.SetElementValue(Namespace + "UID", value);
					OnPropertyChanged("ID");
				}
			}
		}

		public string ResourceName
		{
			get
			{
				return GetDescendantValue("Name");
			}
			set
			{
                // Adding the element if it is not present in the document
                if (ResourceName != value || XElement.Element(Namespace + "Name") == null)
				{
					XElement.SetElementValue(Namespace + "Name", value);
					// The notification uses the property name "ResourceName", so bindings on
					// ResourceName are notified by it.
					OnPropertyChanged("ResourceName");
                }
			}
		}

		public override string ToString()
		{
			return string.Format("Name: {0}, ID: {1}",ResourceName, ID);
		}
	}

	public class ResourceList : ObservableCollection<ProjectResource>
	{
		/// <summary>
		/// Keys are read when a resource is added and again when it is removed. ID and ResourceName
		/// must therefore keep their values while the resource is listed, or removal looks up a key
		/// that is not in the map.
		/// </summary>
		private Dictionary<int, ProjectResource> resourcesByID = new Dictionary<int, ProjectResource>();

		private Dictionary<string, ProjectResource> resourcesByName = new Dictionary<string, ProjectResource>();

		public ProjectResource GetResourceByID(int id)
		{
			if (resourcesByID.ContainsKey(id))
				return resourcesByID[id];
			else
				return null;
		}

		public ProjectResource GetResourceByName(string name)
		{
			if (resourcesByName.ContainsKey(name))
				return resourcesByName[name];
			else
				return null;
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			// Only Add and Remove touch the maps; Replace, Move and Reset leave them as they are.
			// A later resource with a duplicate ID or name overwrites the earlier entry.
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (ProjectResource res in e.NewItems)
				{
					resourcesByID[res.ID] = res;
					resourcesByName[res.ResourceName] = res;
				}
			}
			else if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				foreach (ProjectResource res in e.OldItems)
				{
					resourcesByID.Remove(res.ID);
					resourcesByName.Remove(res.ResourceName);
				}
			}
			base.OnCollectionChanged(e);
		}
	}

	public class ProjectAssignment : XElementWrapper
	{
		public ProjectAssignment(Project project, XElement element, XNamespace ns, XDocument doc)
			: base(element, ns, doc)
		{
			// The implicit string conversion reads the resource name through this project's
			// ResourceList.
			this.Project = project;
		}

		public Project Project { get; private set; }

		public int TaskUID
		{
			get
			{
				// Returns -1 when TaskUID is absent, the same default the other UID getters use.
				return GetIntDescendantValue("TaskUID", -1);
			}
			set
			{
				// It is added if it is not present in the document
				if (TaskUID != value || XElement.Element(Namespace + "TaskUID") == null)
				{
					XElement.SetElementValue(Namespace + "TaskUID", value);
					OnPropertyChanged("TaskUID");
				}
			}
		}

		public int ResourceUID
		{
			get
			{
				return GetIntDescendantValue("ResourceUID", -1);
			}
			set
			{
                // Adding the element if it is not present in the document
                if (ResourceUID != value || XElement.Element(Namespace + "ResourceUID") == null)
				{
					XElement.SetElementValue(Namespace + "ResourceUID", value);
					OnPropertyChanged("ResourceUID");
                }
			}
		}

		public int AllocationUnits
		{
			// Units is stored as a fraction, and a missing element reads as 1, which is 100.
			// Example: 0.755 becomes 75.5, and Floor gives 75.
			get
			{
				// Computing Floor instead of Round to guarantee that the value never exceeds 100
				// as Project Server imports clamp units of more than 100 and it shows error in import
				return (int)Math.Floor((decimal)GetDoubleDescendantValue("Units", 1) * 100);
			}
			set
			{
				// Stored as a fraction: 50 becomes 0.5. The comparison below uses the integer
				// percent read back through the getter.
				double val = value / 100.0;

                // Adding the element if it is not present in the document
                if (AllocationUnits != value || XElement.Element(Namespace + "Units") == null)
				{
					XElement.SetElementValue(Namespace + "Units", val);
					OnPropertyChanged("AllocationUnits");
                }
			}
		}

		public TimeSpan RemainingWork
		{
			get
			{
				return GetTimeSpanDescendantValue("RemainingWork");
			}
			set
			{
                // Adding the element if it is not present in the document
                if (RemainingWork != value || XElement.Element(Namespace + "RemainingWork") == null)
				{
					// Utils.ToString gives the text form written to the XML, and the getter reads
					// that form back through GetTimeSpanDescendantValue.
					string str = Utils.ToString(value);
					XElement.SetElementValue(Namespace + "RemainingWork", str);
					OnPropertyChanged("RemainingWork");
                }
			}
		}

		public TimeSpan ActualWork
		{
			get
			{
				return GetTimeSpanDescendantValue("ActualWork");
			}
			set
			{
                // Adding the element if it is not present in the document
                if (ActualWork != value || XElement.Element(Namespace + "ActualWork") == null)
				{
					string str = Utils.ToString(value);
					XElement.SetElementValue(Namespace + "ActualWork", str);
					OnPropertyChanged("ActualWork");
                }
			}
		}

		public TimeSpan Work
		{
			get
			{
				return GetTimeSpanDescendantValue("Work");
			}
			set
			{
                // Adding the element if it is not present in the document
                if (Work != value || XElement.Element(Namespace + "Work") == null)
				{
					string str = Utils.ToString(value);
					XElement.SetElementValue(Namespace + "Work", str);
					OnPropertyChanged("Work");
                }
			}
		}

		public DateTime Start
		{
			get
			{
				return GetDateDescendantValue("Start");
			}
			set
			{
                // Adding the element if it is not present in the document
                if (Start != value || XElement.Element(Namespace + "Start") == null)
				{
					// Unspecified mode writes the date and time without a time-zone offset.
					string str = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Unspecified);
					XElement.SetElementValue(Namespace + "Start", str);
					OnPropertyChanged("Start");
                }
			}
		}

		public DateTime Stop
		{
			get
			{
				return GetDateDescendantValue("Stop");
			}
			set
			{
                // Adding the element if it is not present in the document
                if (Stop != value || XElement.Element(Namespace + "Stop") == null)
				{
					string str = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Unspecified);
					XElement.SetElementValue(Namespace + "Stop", str);
					OnPropertyChanged("Stop");
                }
			}
		}

		public DateTime Resume
		{
			get
			{
				// Reads as MinValue when the Resume element is absent, which pairs with the setter
				// removing the element for MinValue.
				return GetDateDescendantValue("Resume", DateTime.MinValue);
			}
			set
			{
                // Adding the element if it is not present in the document
                if (Resume != value || XElement.Element(Namespace + "Resume") == null)
				{
					// MinValue means no resume date: the element is removed, and the getter's
					// default gives MinValue back.
					string str = (value == DateTime.MinValue) ? null : XmlConvert.ToString(value, XmlDateTimeSerializationMode.Unspecified);
					XElement.SetElementValue(Namespace + "Resume", str);
					OnPropertyChanged("Resume");
                }
			}
		}

		public static implicit operator string (ProjectAssignment assgn)
		{
			// Produces the resource name followed by AllocationUnitText. At 100 units that text is
			// empty, and TrimEnd drops the space left by the format. The resource must be in
			// Project.ResourceList for the name lookup to succeed.
			string strAssg = string.Empty;
			strAssg += string.Format("{0} {1}",
				assgn.Project.ResourceList.GetResourceByID(assgn.ResourceUID).ResourceName, AllocationUnitText(assgn));
			strAssg = strAssg.TrimEnd();
			return strAssg;
		}

		public static string operator + (string source, ProjectAssignment assgn)
		{
			// Adds a comma only when the left side is non-empty, so folding assignments from
			// string.Empty leaves no leading comma. Example: "" + a1 gives a1's text; adding a2 to
			// that gives "a1text,a2text".
			string s = source;
			if (!string.IsNullOrEmpty(s))
				s += ",";
			s += (string)assgn;
			return s;
		}

		private static string AllocationUnitText(ProjectAssignment assgn)
		{
			// Full allocation is shown as nothing. Any other value is divided by 100 and formatted
			// with "P" inside brackets, so 50 units is formatted from 0.5.
			if (assgn.AllocationUnits == 100)
				return string.Empty;
			return string.Format("[{0}]",(assgn.AllocationUnits/100.0).ToString("P"));
		}

		public override string ToString()
		{
			return string.Format("TaskID: {0}, ResourceUID: {1}", TaskUID, ResourceUID);
		}
	}

	public class AssignmentsList : ObservableCollection<ProjectAssignment>
	{
		/// <summary>
		/// Maps each task UID to all its assignments. A list is created on first use and stays in
		/// the map, possibly empty, after its assignments are removed.
		/// </summary>
		private Dictionary<int, List<ProjectAssignment>> assignmentsByTaskID = 
			new Dictionary<int, List<ProjectAssignment>>();

		private Dictionary<int, List<ProjectAssignment>> assignmentsByResID = 
			new Dictionary<int, List<ProjectAssignment>>();

		public ProjectAssignment[] GetAssignmentByTaskID(int id)
		{
			// Returns a copy of the list, so callers cannot change the index; an unknown id gives
			// an empty array.
			return (assignmentsByTaskID.ContainsKey(id) ? assignmentsByTaskID[id].ToArray() : 
				new ProjectAssignment[0]);
		}
		public ProjectAssignment[] GetAssignmentByResourceID(int id)
		{
			return (assignmentsByResID.ContainsKey(id) ? assignmentsByResID[id].ToArray() :
				new ProjectAssignment[0]);
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (ProjectAssignment ass in e.NewItems)
				{
					// TaskUID and ResourceUID are read when the assignment is added. Remove
					// indexes the maps by the values current at that moment, so both must stay
					// unchanged while the assignment is listed.
					if (!assignmentsByTaskID.ContainsKey(ass.TaskUID))
						assignmentsByTaskID[ass.TaskUID] = new List<ProjectAssignment>();
					if (!assignmentsByResID.ContainsKey(ass.ResourceUID))
						assignmentsByResID[ass.ResourceUID] = new List<ProjectAssignment>();

					assignmentsByTaskID[ass.TaskUID].Add(ass);
					assignmentsByResID[ass.ResourceUID].Add(ass);
				}
			}
			else if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				foreach (ProjectAssignment ass in e.OldItems)
				{
					assignmentsByTaskID[ass.TaskUID].Remove(ass);
					assignmentsByResID[ass.ResourceUID].Remove(ass);
				}
			}
			base.OnCollectionChanged(e);
		}
	}

	public class SortOrderChangedEventArgs : EventArgs
	{
		public SortOrderChangedEventArgs(int newOrder)
		{
			NewSortOrder = newOrder;
		}

		public int NewSortOrder { get; private set; }
	}

	public class ProjectTaskList : ObservableCollection<ProjectTask>
	{
		private Project _project;
		internal ProjectTaskList(Project project) { _project = project; }
		/// <summary>
		/// Keyed by ProjectTask.ID and kept up to date by OnCollectionChanged.
		/// </summary>
		private Dictionary<int, ProjectTask> tasksByID = new Dictionary<int, ProjectTask>();
		public ProjectTask GetTaskByID(int id)
		{
			// Throws KeyNotFoundException for an unknown id; callers that may pass one check
			// ContainsTask first.
			return tasksByID[id];
		}
		public bool ContainsTask(int id)
		{
			return tasksByID.ContainsKey(id);
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			// Reset carries no old items, so every task tracked in the map is unhooked before the
			// map is cleared.
			if (e.Action == NotifyCollectionChangedAction.Reset)
			{
				foreach (ProjectTask pt in tasksByID.Values)
				{
					pt.SortOrderChanged -= new SortOrderChangedEventHandler(item_SortOrderChanged);
					pt.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(item_PropertyChanged);
				}
				tasksByID.Clear();
			}
			else if (e.Action == NotifyCollectionChangedAction.Replace)
			{
				// Replace unhooks the outgoing tasks here and then also enters the next block,
				// which hooks the incoming ones.
				foreach (ProjectTask pt in e.OldItems)
				{
					pt.SortOrderChanged -= new SortOrderChangedEventHandler(item_SortOrderChanged);
					pt.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(item_PropertyChanged);
					tasksByID.Remove(pt.ID);
				}
			}
			if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
			{
				foreach (ProjectTask pt in e.NewItems)
				{
					pt.SortOrderChanged += new SortOrderChangedEventHandler(item_SortOrderChanged);
					pt.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(item_PropertyChanged);
					tasksByID[pt.ID] = pt;
                    // Each added task sets IsDirty on the top task, so its span is recomputed on
                    // the next date read.
                    _project.TopProjectTask.IsDirty = true;
				}
			}
			else if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				foreach (ProjectTask pt in e.OldItems)
				{
					pt.SortOrderChanged -= new SortOrderChangedEventHandler(item_SortOrderChanged);
					pt.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(item_PropertyChanged);
					tasksByID.Remove(pt.ID);
				}
			}
			base.OnCollectionChanged(e);
		}

		private void item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Changes to dates or effort can widen the project span, so the top task is marked for
			// recalculation.
			if (e.PropertyName == "StartDate" || e.PropertyName == "EndDate" || e.PropertyName == "Effort")
			{ 
                _project.TopProjectTask.IsDirty = true;
			}

			if (e.PropertyName == "Effort")
			{
				ProjectTask currTask = sender as ProjectTask;
                // ProjectTask starts with IsInit false; until it is set, effort and resource edits
                // leave the assignments untouched.
                if (currTask.IsInit)
                    _project.UpdateAssignmentWorks(currTask);
			}
            if (e.PropertyName == "AssignedResources")
            {
                ProjectTask currTask = sender as ProjectTask;
                if (currTask.IsInit)
                {
                    _project.ValidateAssignmentEntries(currTask);
                }
            }
		}

		private void item_SortOrderChanged(object sender, SortOrderChangedEventArgs args)
		{
			// Moves the sender to NewSortOrder. RemoveAt and Insert raise Remove and Add through
			// OnCollectionChanged, so the task is unhooked, hooked again and marks the top task
			// dirty. Example: with five tasks, one at index 1 asks for 7; after removal four
			// remain, 4 > 7 fails, and the task is appended at index 4.
			int index = this.IndexOf(sender as ProjectTask);
			if (index != args.NewSortOrder)
			{
				this.RemoveAt(index);
				if (!(this.Count > args.NewSortOrder))
				{
					this.Add(sender as ProjectTask);
				}
				else
					this.Insert(args.NewSortOrder, sender as ProjectTask);
			}
		}
	}
}
