using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// The TaskInfo class can be used to represent tasks as data in the binding list in the Model of an IGanttModel.  
    /// The default implementation of IGanttModel (BaseGanttModel) creates/maintains a set of BaseActivity instances 
    /// to support drawing.  You can implement IGanttModel.GetActivityAtIndex() etc. to return your own object types
    /// for teh binding list of your IGanttModel and return TaskInfo instances instead.
    /// </summary>
    public class TaskInfo : INotifyPropertyChanged
    {
        #region Constructor

        public TaskInfo()
        {
            // MinValue marks that no preferred start applies; a default DateTime field would hold
            // the same value, so this only makes the rule explicit.
            PreferredStartTime = DateTime.MinValue;
        } 
        #endregion

        #region INotifyPropertyChanged Members

        //data update
        protected void OnPropertyChanged(string name)
        {
            // Each setter below compares first and calls this only on an actual change, so
            // bindings are not refreshed by no-op assignments.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Name of this custom Task/Activity object.
        /// </summary>
        #region Name 
        private string _name;

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        } 
        #endregion

        #region IndentLevel
        private int _indentLevel;

        /// <summary>
        /// Set this to indicate IndentLevel of this task.  The model can read this to determine parent-child relationships.
        /// 
        /// SortOrder of this and the next item should be same and the IndentLevel should be the same.
        /// SortOrder of this should be less than the IndentLevel of its child. 
        /// 
        /// </summary>
        public int IndentLevel
        {
            get
            {
                return _indentLevel;
            }

            set
            {
                if (_indentLevel != value)
                {
                    _indentLevel = value;
                    OnPropertyChanged("IndentLevel");
                }
            }
        } 
        #endregion

        /// <summary>
        /// Not used yet
        /// </summary>
        #region IsOpen 
        private bool _isOpen;

        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }

            set
            {
                if (_isOpen != value)
                {
                    _isOpen = value;
                    OnPropertyChanged("IsOpen");
                }
            }
        }
        #endregion

        #region StartTime
        private DateTime _startTime;

        public DateTime StartTime
        {
            get
            {
                return _startTime;
            }

            set
            {
                if (_startTime != value)
                {
                    _startTime = value;
                    OnPropertyChanged("StartTime");
                }
            }
        }
        #endregion

        #region PreferredStartTime
        /// <summary>
        /// The earliest time this activity can start.  (MinValue = not used)
        /// </summary>
        private DateTime _preferredStartTime;

        public DateTime PreferredStartTime
        {
            get
            {
                return _preferredStartTime;
            }

            set
            {
                if (_preferredStartTime != value)
                {
                    _preferredStartTime = value;
                    OnPropertyChanged("PreferredStartTime");
                }
            }
        }
        #endregion

        #region Effort
        private TimeSpan _effort;

        /// <summary>
        /// The amount of work needed to complete this activity.  (This is used as the initial duration as the activity is scheduled.)
        /// </summary>
        [XmlIgnore()]
        public TimeSpan Effort
        {
            get
            {
                return _effort;
            }

            set
            {
                if (_effort != value)
                {
                    _effort = value;
                    OnPropertyChanged("Effort");
                }
            }
        }

        /// <summary>
        /// Surrogate effort for serialization of TimeSpan which is not serializable by XmlSerializer.
        /// </summary>
        public string XmlEffort
        {
            get
            {
                // Effort is skipped by XmlSerializer, so this string carries it in ISO 8601
                // duration form, e.g. 8 hours becomes "PT8H".
                return XmlConvert.ToString(Effort);
            }
            set
            {
                // Throws FormatException on text that is not a valid XML duration, and
                // ArgumentNullException on null.
                Effort = XmlConvert.ToTimeSpan(value);
            }
        }
        #endregion

        #region Priority

        private int _priority;

        public int Priority
        {
            get
            {
                return _priority;
            }

            set
            {
                if (_priority != value)
                {
                    _priority = value;
                    OnPropertyChanged("Priority");
                }
            }
        }
        #endregion

        #region ProgressPercent
        private double _progressPercent;

        /// <summary>
        /// Set to read/update progress of this task
        /// </summary>
        public double ProgressPercent
        {
            get
            {
                return _progressPercent;
            }

            set
            {
                if (_progressPercent != value)
                {
                    _progressPercent = value;
                    OnPropertyChanged("ProgressPercent");
                }
            }
        }
        #endregion 

        #region Resources
        private string _resources;

        /// <summary>
        /// Comma-delimited list of resource names to assign to this activity.
        /// </summary>
        public string Resources
        {
            get
            {
                return _resources;
            }

            set
            {
                if (_resources != value)
                {
                    _resources = value;
                    OnPropertyChanged("Resources");
                }
            }
        } 
        #endregion

        #region ID
        private int _id;

        /// <summary>
        /// Unique integer identifier for this Task only - not for the resource to which it is assigned.
        /// </summary>
        public int ID
        {
            get
            {
                return _id;
            }

            set
            {
                if (_id != value)
                {
                    _id = value;
                    OnPropertyChanged("ID");
                }
            }
        } 
        #endregion

        #region PredecessorIndices

        private string _predecessorIndices;

        /// <summary>
        /// comma-delimited list of index values (relative to the binding list) which specify the activities which
        /// must be completed before this is to begin.  To determine the index values, inspect
        /// the prevailing IGanttModel.Activities (by default, this is the Root.ChildActivities.  
        /// </summary>
        public string PredecessorIndices
        {
            get
            {
                return _predecessorIndices;
            }

            set
            {
                if (_predecessorIndices != value)
                {
                    _predecessorIndices = value;
                    OnPropertyChanged("PredecessorIndices");
                }
            }
        } 
        #endregion

        #region SortOrder
        private int _sortOrder;

        /// <summary>
        /// Integer value for sort positional order.  You should allow room at the start and between for new ones.  
        /// For example, start with ~(10000 + index) and then if you offer moving between, use this intervening values.
        /// </summary>
        public int SortOrder
        {
            get
            {
                return _sortOrder;
            }

            set
            {
                if (_sortOrder != value)
                {
                    _sortOrder = value;
                    OnPropertyChanged("SortOrder");
                }
            }
        } 
        #endregion

        #region Description
        private string _description;

        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }
        #endregion

        #region Tag (custom)
        private object _tag;

        public object Tag
        {
            get
            {
                return _tag;
            }

            set
            {
                // Compares by reference, so assigning an equal but distinct object still raises
                // Tag.
                if (_tag != value)
                {
                    _tag = value;
                    OnPropertyChanged("Tag");
                }
            }
        } 
        #endregion
    }
}
