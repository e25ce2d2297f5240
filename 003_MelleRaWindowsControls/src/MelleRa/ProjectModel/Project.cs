/*
 * Loads a project XML document into an object model of tasks, resources, assignments and
 * calendars, then keeps the XML in step as those collections change. The first Task element
 * becomes the top project task, and the remaining Task elements become ProjectTask objects whose
 * highest ID seeds the counter for new task IDs. Change handlers on the three lists insert or
 * detach the matching XML elements, so objects from the Create methods enter the document only
 * when they are added to a list. Assignment work is kept consistent with each task's effort and
 * remaining work by splitting totals across the task's assignments. When a task has no resources,
 * a placeholder assignment with a negative resource UID carries the work.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using MelleRa.Windows.Controls.Gantt.Model;
using System.Collections.Specialized;

namespace MelleRa.ProjectModel
{
    public class Project
    {
        /// <summary>
        /// Every element lookup and every element created here is qualified with this namespace;
        /// unqualified names would not match the elements of a loaded file.
        /// </summary>
        public static XNamespace ProjectXMLNamespace = "http://schemas.microsoft.com/project";

        /// <summary>
        /// Maps task properties to child element names; filled once in the constructor and handed
        /// to every task built by this project.
        /// </summary>
        private XElementSubElementNames names = null;

        private ProjectTaskList _list = null;
        private AssignmentsList _assgnList = null;
        private ResourceList _resList = null;

        private XDocument doc = null;
        private string taskElemName = "Task";
        private string resElemName = "Resource";

        private XElement tasksElem = null;
        private XElement assgnsElem = null;
        private XElement projectElem = null;
        private XElement _resourcesElem = null;


        /// <summary>
        /// Highest task ID seen while loading, then advanced by GetNextUsableID; a file whose tasks
        /// have IDs 1, 2 and 7 gives the first new task ID 8.
        /// </summary>
        private int usedtaskid = 0;

        /// <summary>
        /// Wraps the first Task element in document order and is kept out of the Tasks list.
        /// </summary>
        private TopProjectTask topProjectTask = null;

        private bool readWBSIDsAsManual = false;

        private ProjectCalendarCollection _calendarCollection = new ProjectCalendarCollection();

        /// <summary>
        /// Resource UID for placeholder assignments; being negative, it is skipped when assignments
        /// are read back in the constructor, and RemoveDummyAssignment finds placeholders by it.
        /// </summary>
        private static int DummyResID = -65535;


        protected XElementSubElementNames Names
        {
            get
            {
                return names;
            }
        }

        public bool ReadWBSIDsAsManual
        {
            get { return readWBSIDsAsManual; }
            set { readWBSIDsAsManual = value; }
        }

        #region private Properties
        /// <summary>
        /// On first access, when the file had no Resources element, creates an empty one and
        /// appends it under Project, so resources can be added to such a file.
        /// </summary>
        private XElement ResourcesElem
        {
            get
            {
                if (_resourcesElem == null)
                {
                    _resourcesElem = new XElement(ProjectXMLNamespace + "Resources");
                    projectElem.Add(_resourcesElem);
                }

                return _resourcesElem; 
            }
        }
        #endregion

        #region public Properties
        public TopProjectTask TopProjectTask
        {
            get { return topProjectTask; }
        }

        public XDocument Document
        {
            get
            {
                return doc;
            }
        }
        #endregion

        /// <summary>
        /// Creates a new project instance wrapping a document representing a new 
        /// project file
        /// </summary>
        protected Project(XDocument doc)
        {
            //assign the property names
            names = new XElementSubElementNames()
            {
                IDField = "UID",
                TaskNameField = "Name",
                IndentLevelField = "OutlineLevel",
                StartDateField = "Start",
                EndDateField = "Finish",
                EffortField = "Work",
                DurationField = "Duration",
                PredecessorIndicesField = "PredecessorLink",
                PreferredStartTimeField = "ConstraintDate",
                ProgressPercentField = "PercentComplete",
                TypeField = "Type",
                WBSField = "WBS",
            };

            ReadWBSIDsAsManual = true;

#region fixed rootnames
            //fixed rootname
            this.doc = doc;
            // The document must have a Project root containing Tasks and Calendars elements in the
            // project namespace; otherwise a null element is dereferenced further down and the
            // constructor throws.
            projectElem = doc.Element(ProjectXMLNamespace + "Project");
            tasksElem = projectElem.Element(ProjectXMLNamespace + "Tasks");
            assgnsElem = projectElem.Element(ProjectXMLNamespace + "Assignments");
#endregion
            // May stay null here; ResourcesElem creates the element on demand.
            _resourcesElem = projectElem.Element(ProjectXMLNamespace + "Resources");

            //read all the tasks in one go and create our collection
            IEnumerable<XElement> elements = tasksElem.Descendants(ProjectXMLNamespace + "Task");
            _list = new ProjectTaskList(this);
            _assgnList = new AssignmentsList();
            _resList = new ResourceList();
            ProjectTaskList list = _list;
            int cnt = 0;
            ProjectTask pt;
            // Descendants yields Task elements in document order, so the first one becomes the top
            // project task and never enters the list.
            foreach (XElement elem in elements)
            {
                if (cnt == 0)
                {
                    topProjectTask = new TopProjectTask(elem, names, ProjectXMLNamespace, doc, this);
                    cnt++;
                }
                else
                {
                    pt = ConstructTask(elem, names, ProjectXMLNamespace, doc);
                    // This Add runs before the change handlers are attached, so the element,
                    // already in the document, is not inserted a second time.
                    list.Add(pt);
                    // Tracking the maximum means GetNextUsableID never returns an ID that a loaded
                    // task already uses.
                    if (pt.ID > usedtaskid)
                        usedtaskid = pt.ID;
                }

            }

            //read Resource
            ProjectResource pr;
            // Resources are collected from anywhere in the document, not only from under the
            // Resources element.
            foreach (var resElem in doc.Descendants(ProjectXMLNamespace + resElemName))
            {
                pr = new ProjectResource(resElem, ProjectXMLNamespace, this.doc);
                _resList.Add(pr);
            }

            //read assignements
            ProjectAssignment pa;
            int taskID;
            ProjectTask curTask;
            int resID;

            // An assignment is kept only when its task UID is not -1 and names a loaded task, and
            // its resource UID is non-negative and names a loaded resource; kept ones are attached
            // to their task and to the assignment list.
            foreach (var assgnElem in doc.Descendants(ProjectXMLNamespace + "Assignment"))
            {
                pa = new ProjectAssignment(this,assgnElem, ProjectXMLNamespace, this.doc);
                taskID = pa.TaskUID;
                if (taskID == -1 || !this.Tasks.ContainsTask(taskID))
                    continue;

                curTask = this.Tasks.GetTaskByID(taskID);
                resID = pa.ResourceUID;
                //skip summary task (which also has assignment, -65535), since we create dummy assignment for it
                if (resID<0 || this.ResourceList.GetResourceByID(resID)==null)
                    continue;

                curTask.AssignedResources += pa;
                _assgnList.Add(pa);
            }

            foreach (var task in this.Tasks)
            {
                pt = task;
                // IsInit is set only after every assignment has been attached to its task.
                pt.IsInit = true;
            }


            //monitor the tasks and assignment collection to detect changes and reflect them to the XML
            this.Tasks.CollectionChanged += new NotifyCollectionChangedEventHandler(Tasks_CollectionChanged);
            // Handlers are attached only after loading, so the Adds above are not mirrored into
            // the XML; from here on, list changes drive the document.
            _assgnList.CollectionChanged += new NotifyCollectionChangedEventHandler(_assgnList_CollectionChanged);
            this.ResourceList.CollectionChanged += new NotifyCollectionChangedEventHandler(ResourceList_CollectionChanged);

            //Construct project calendar
            XElement calendarElem = projectElem.Element(ProjectXMLNamespace + "Calendars");
            var calendarElems = calendarElem.Descendants(ProjectXMLNamespace + "Calendar");
            foreach (var elem in calendarElems)
            {
                _calendarCollection.Add(new ProjectCalendar(elem));
            }

            // Clears the top task's dirty flag once loading is complete, so only later changes
            // mark it dirty.
            if (this.TopProjectTask != null)
                this.TopProjectTask.IsDirty = false;
        }


        private int BaseCalendarID
        {
            get
            {
                // The explicit XElement-to-int conversion throws when CalendarUID is absent or is
                // not an integer.
                return (int)projectElem.Element(ProjectXMLNamespace + "CalendarUID");
            }
        }

        public ProjectCalendar BaseCalendar
        {
            get
            {
                // Looked up on every access, so it follows any change to CalendarUID in the
                // document.
                return _calendarCollection.GetCalendarById(BaseCalendarID);
            }
        }

        /// <summary>
        /// Mirrors assignment list changes into the Assignments element: an item added at the end
        /// is appended, and one added elsewhere is placed before the Assignment element at position
        /// index + 1 in document order. Removed items have their element detached, and other
        /// actions such as Reset or Replace are ignored.
        /// </summary>
        void _assgnList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                XElement curlevel;
                int index;
                IEnumerable<XElement> assigneElems;
                foreach (ProjectAssignment assgn in e.NewItems)
                {
                    index = _assgnList.IndexOf(assgn);
                    if (index == _assgnList.Count - 1 || _assgnList.Count == 0)
                        assgnsElem.Add(assgn.XElement);
                    else
                    {
                        assigneElems = assgnsElem.Descendants(ProjectXMLNamespace + "Assignment");
                        curlevel = assigneElems.ElementAt(index + 1);
                        curlevel.AddBeforeSelf(assgn.XElement);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ProjectAssignment assgn in e.OldItems)
                {
                    assgn.XElement.Remove();
                }
            }
        }

        /// <summary>
        /// The Task elements include the top project task at position 0, so list index i maps to
        /// XML position i + 1. Inserting at index 2 puts the new element before XML position 3,
        /// which holds the task that has just moved to index 3.
        /// </summary>
        void Tasks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                XElement curlevel;
                int index;
                IEnumerable<XElement> tasks;
                foreach (ProjectTask pt in e.NewItems)
                {
                    index = Tasks.IndexOf(pt);
                    if (index == Tasks.Count - 1 || Tasks.Count == 0)
                        tasksElem.Add(pt.XElement);
                    else
                    {
                        tasks = tasksElem.Descendants(ProjectXMLNamespace + "Task");
                        curlevel = tasks.ElementAt(index + 1);
                        curlevel.AddBeforeSelf(pt.XElement);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ProjectTask pt in e.OldItems)
                {
                    pt.XElement.Remove();
                }
            }
        }

        /// <summary>
        /// Unlike the task handler, this one uses the list index without an offset: adding at index
        /// 1 inserts before the Resource element at position 1 under Resources. Appends go through
        /// ResourcesElem, which may first create the container.
        /// </summary>
        void ResourceList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                XElement curlevel;
                int index;
                IEnumerable<XElement> resources;
                foreach (ProjectResource pt in e.NewItems)
                {
                    index = this.ResourceList.IndexOf(pt);
                    if (index == this.ResourceList.Count - 1 || this.ResourceList.Count == 0)
                        ResourcesElem.Add(pt.XElement);
                    else
                    {
                        resources = ResourcesElem.Descendants(ProjectXMLNamespace + "Resource");
                        curlevel = resources.ElementAt(index);
                        curlevel.AddBeforeSelf(pt.XElement);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ProjectResource res in e.OldItems)
                {
                    res.XElement.Remove();
                }
            }
        }

        /// <summary>
        /// Pre-increments, so each call returns an ID one above the previous highest.
        /// </summary>
        private int GetNextUsableID()
        {
            return ++usedtaskid;
        }

        /// <summary>
        /// Returns the collection of Tasks that exist for this project
        /// NOTE: Does NOT return the top level task
        /// </summary>
        public ProjectTaskList Tasks
        {
            get
            {
                return _list;
            }
        }

        public ResourceList ResourceList
        {
            get { return _resList; }
        }

        #region Create custom objects
        private IGanttModel Model { get; set; }
        /// <summary>
        /// Replaces every resource with those of the Gantt model and keeps the model for
        /// working-time lookups in InsertDummyAssignment and UpdateAssignmentRemainingWorks; tasks
        /// and assignments are left as they are.
        /// </summary>
        public void InitFrom(IGanttModel ganttModel)
        {
           
            Model = ganttModel;

            // The change handler reacts only to Add and Remove, so the elements are detached here
            // directly before the list is cleared.
            foreach (ProjectResource oldRes in ResourceList)
                oldRes.XElement.Remove();
            ResourceList.Clear();

            ProjectResource pr;
            foreach (IGanttResource res in ganttModel.GanttResources)
            {
                pr = CreateResource();
                // ID and name are set before the Add, so the element the handler inserts already
                // carries them.
                pr.ID = GetResourceID(res.ResourceID);
                pr.ResourceName = res.ResourceName;
                ResourceList.Add(pr);
            }

        }

        /// <summary>
        /// A numeric ID string is used as it is; any other string gets Count + 1, where Count is
        /// the number of resources already added, so with three in the list "abc" becomes 4.
        /// </summary>
        private int GetResourceID(string idString)
        {
            int id;
            if (int.TryParse(idString, out id))
                return id;
            else
                return ResourceList.Count + 1;
        }

        /// <summary>
        /// Constructs the correct task type that matches the type being managed as a project file
        /// </summary>
        public ProjectTask CreateTask()
        {
            if (tasksElem == null)
                throw new Exception("Project instance is not initialized with a proper XDocument.");

            // The new task is detached; its element enters the Tasks element only when the caller
            // adds the task to Tasks, through Tasks_CollectionChanged.
            XElement taskElem = new XElement(ProjectXMLNamespace + taskElemName);
            ProjectTask newTask = ConstructTask(taskElem, names, ProjectXMLNamespace, doc);
            newTask.TaskName = "New Task";
            newTask.StartDate = TopProjectTask.StartDate;
            // One day of effort; the Effort setter also writes the same value to Duration.
            newTask.Effort = new TimeSpan(1, 0, 0, 0);
            newTask.ID = GetNextUsableID();
            newTask.PreferredStartTime = TopProjectTask.StartDate;
            newTask.SetDateDescendantValue("CreateDate", new DateTime(DateTime.Now.Ticks,DateTimeKind.Utc));
            newTask.SetDescendantValue("IsNull", "0");
            newTask.IsInit = true;
            return newTask;
        }

        /// <summary>
        /// Overridable factory used both while loading and by CreateTask. The base version uses the
        /// instance's names field and the static namespace rather than the matching parameters,
        /// which carry the same values at both call sites.
        /// </summary>
        protected virtual ProjectTask ConstructTask(XElement taskElem,XElementSubElementNames names, XNamespace projectXMLNamespace, XDocument doc)
        {
            return new ProjectTask(taskElem, this.names, ProjectXMLNamespace, doc,this);
        }

        public ProjectResource CreateResource()
        {
            if (tasksElem == null)
                throw new Exception("Project instance is not initialized with a proper XDocument.");

            // The resource starts detached with no ID or name; adding it to ResourceList places
            // its element under Resources.
            XElement resElem = new XElement(ProjectXMLNamespace + resElemName);
            ProjectResource newRes = new ProjectResource(resElem, ProjectXMLNamespace, doc);

            return newRes;
        }

        public ProjectAssignment CreateAssignment()
        {
            if (tasksElem == null)
                throw new Exception("Project instance is not initialized with a proper XDocument.");

            // Detached like a new resource; its element joins Assignments only when the assignment
            // is added to the assignment list.
            XElement assgnElem = new XElement(ProjectXMLNamespace + "Assignment");

            ProjectAssignment pa = new ProjectAssignment(this,assgnElem, ProjectXMLNamespace, doc);
            return pa;
        }

        #endregion

        #region Persistance
        /// <summary>
        /// Saves the file to the specified stream
        /// </summary>
        public void SaveTo(Stream stream)
        {
            // Validation runs before serialisation, so the stream receives the document as that
            // check leaves it.
            this.TopProjectTask.ValidateDates();
            doc.Save(stream);
        }

        /// <summary>
        /// Loads a Project XML file from the specified stream and uses it to initialize
        /// this instance
        /// </summary>
        public static Project FromStream(Stream stream)
        {
            XDocument doc;
            // DTDs are skipped and no resolver is set, so no external entities or schemas are
            // fetched while parsing.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(stream, settings))
                doc = XDocument.Load(reader);
            if (doc == null)
                throw new Exception("The stream passed into FromStream does not contain an Xml Document.");

            // Parse errors from Load and structure errors from the constructor propagate to the
            // caller.
            Project proj = new Project(doc);
            return proj;
        }
        #endregion

        /// <summary>
        /// Reconciles the task's stored assignments with those parsed from its resource text. A
        /// stored assignment whose resource is absent from the parsed set is removed, a matching
        /// one takes the parsed allocation units, and unmatched parsed ones are added; work is then
        /// redistributed.
        /// </summary>
        internal void ValidateAssignmentEntries(ProjectTask pt)
        {
            ProjectAssignment[] curAssigns = _assgnList.GetAssignmentByTaskID(pt.ID);

            AssignmentsList newAssigns = Utils.ConvertResourceTextToAssignments(pt, this);
            ProjectAssignment[] existAssigns;
            foreach (ProjectAssignment curAssign in curAssigns)
            {
                existAssigns = newAssigns.GetAssignmentByResourceID(curAssign.ResourceUID);

                if (existAssigns.Length == 0)
                {
                    _assgnList.Remove(curAssign);
                }
                else
                {
                    ProjectAssignment existAssign = existAssigns[0];
                    curAssign.AllocationUnits = existAssign.AllocationUnits;

                    // Dropping the matched parsed entry keeps it out of the Add loop below; when
                    // several parsed entries share a resource, only the first is used.
                    newAssigns.Remove(existAssign);
                }
            }

            foreach (ProjectAssignment newAssign in newAssigns)
            {
                _assgnList.Add(newAssign);
            }

            UpdateAssignmentWorks(pt);
        }

        /// <summary>
        /// The array is read before any placeholder is dropped. A task with empty AssignedResources
        /// then gets a fresh placeholder carrying all of its effort; otherwise total work and then
        /// remaining work are spread over the array.
        /// </summary>
        internal void UpdateAssignmentWorks(ProjectTask pt)
        {
            ProjectAssignment[] curAssigns = _assgnList.GetAssignmentByTaskID(pt.ID);
            RemoveDummyAssignment(curAssigns);

            if (String.IsNullOrEmpty(pt.AssignedResources))
            {
                InsertDummyAssignment(pt);
            }  
            else
            {
                UpdateAssignmentTotalWorks(pt, curAssigns);
                UpdateAssignmentRemainingWorks(pt, curAssigns);
            }
        }

        /// <summary>
        /// Actual work is effort minus remaining: with 16 h of effort and 10 h remaining, 6 h are
        /// actual. Without a working-time schedule, Stop is Start plus 6 h of clock time; with one,
        /// GetEnd maps those 6 h onto working time.
        /// </summary>
        internal void InsertDummyAssignment(ProjectTask pt)
        {
            //add dummy assignment
            ProjectAssignment pa = CreateAssignment();
            pa.ResourceUID = DummyResID;
            pa.TaskUID = pt.ID;
            pa.AllocationUnits = 100;
            pa.Work = pt.Effort;
            pa.ActualWork = pt.Effort - pt.RemainingWork;
            pa.RemainingWork = pt.RemainingWork;
            pa.Start = pt.StartDate;
            if (Model == null || Model.WorkTimeSchedule == null)
                pa.Stop = pt.StartDate + pa.ActualWork;
            else
                pa.Stop = Model.WorkTimeSchedule.GetEnd(pa.Start, pa.ActualWork);

            // Adding to the list places the element in Assignments through the change handler.
            _assgnList.Add(pa);
        }

        /// <summary>
        /// Removes at most one placeholder, the first one found.
        /// </summary>
        private void RemoveDummyAssignment(ProjectAssignment[] curAssigns)
        {
            foreach (ProjectAssignment assign in curAssigns)
            {
                if (assign.ResourceUID == DummyResID)
                {
                    _assgnList.Remove(assign);
                    break;
                }
            }
        }

        /// <summary>
        /// Splits the task's effort across the assignments in proportion to their current Work, or
        /// evenly when any Work is zero. Nothing changes when the Work values already add up to the
        /// effort; an empty array leaves the loop below with nothing to do.
        /// </summary>
        internal void UpdateAssignmentTotalWorks(ProjectTask pt, ProjectAssignment[] curAssigns)
        {
            TimeSpan totalwork = pt.Effort;
            TimeSpan totalassignwork = TimeSpan.Zero;

            foreach (var assgn in curAssigns)
            {
                if (assgn.Work== TimeSpan.Zero)
                {
                    //if one of its Assignment is zero, set it to zero to cancel distributing work
                    totalassignwork = TimeSpan.Zero;
                    break;
                }
                totalassignwork +=assgn.Work;
            }

            if (totalassignwork == totalwork)
                return;


            int index = 0;
            TimeSpan processedtime = TimeSpan.Zero;
            foreach (ProjectAssignment assgn in curAssigns)
            {
                index++;
                // Proportional case: with 10 h of effort and assignments of 2 h and 3 h, the
                // shares are 0.4 and 0.6, so the first gets 4 h. Zero case: three assignments and
                // 9 h give 3 h each.
                double percent = 1.0 / curAssigns.Length;
                if (totalassignwork > TimeSpan.Zero)
                {
                    percent = ((double)assgn.Work.Ticks / (double)totalassignwork.Ticks);
                }

                // The last assignment takes what is left, so tick truncation in the earlier shares
                // never makes the sum differ from the effort; in the example above it gets 10 h -
                // 4 h = 6 h.
                if (index == curAssigns.Length)
                    assgn.Work = totalwork - processedtime;
                else
                    assgn.Work = TimeSpan.FromTicks((long)(totalwork.Ticks * percent));
                processedtime += assgn.Work;                
            }
        }

        /// <summary>
        /// Applies the same split to remaining work, then recomputes each assignment's actual work,
        /// start and stop. When the remaining values already sum to the task's, the early return
        /// leaves actual work, start and stop untouched.
        /// </summary>
        internal void UpdateAssignmentRemainingWorks(ProjectTask pt, ProjectAssignment[] curAssigns)
        {
            TimeSpan totalworkRemain = pt.RemainingWork;
            TimeSpan totakworkProcessed = pt.Effort;

            TimeSpan totalassignworkRemain = TimeSpan.Zero;

            foreach (var assgn in curAssigns)
            {
                if (assgn.RemainingWork == TimeSpan.Zero)
                {
                    //if one of its Assignment is zero, set it to zero to cancel distributing remaining work
                    totalassignworkRemain = TimeSpan.Zero;
                    break;
                }
                totalassignworkRemain += assgn.RemainingWork;
            }

            if (totalassignworkRemain == totalworkRemain)
                return;

            int index = 0;
            TimeSpan processedtime = TimeSpan.Zero;
            foreach (ProjectAssignment assgn in curAssigns)
            {
                index++;
      
                double percent = 1.0 / curAssigns.Length;
                if (totalassignworkRemain > TimeSpan.Zero)
                {
                    percent = ((double)assgn.RemainingWork.Ticks / (double)totalassignworkRemain.Ticks);
                }

                if (index == curAssigns.Length)
                    assgn.RemainingWork = totalworkRemain - processedtime;
                else
                    assgn.RemainingWork = TimeSpan.FromTicks((long)(totalworkRemain.Ticks * percent));

                // Uses Work as set by UpdateAssignmentTotalWorks, which UpdateAssignmentWorks
                // calls first.
                assgn.ActualWork = assgn.Work - assgn.RemainingWork;

                assgn.Start = pt.StartDate;
                if (Model == null||Model.WorkTimeSchedule == null)
                    assgn.Stop = pt.StartDate + assgn.ActualWork;
                else
                    assgn.Stop = Model.WorkTimeSchedule.GetEnd(assgn.Start, assgn.ActualWork);
                assgn.Resume = DateTime.MinValue;

                processedtime += assgn.RemainingWork;
                

            }
        }
    }
}
