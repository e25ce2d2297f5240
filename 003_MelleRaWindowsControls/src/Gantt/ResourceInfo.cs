using System.ComponentModel;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// The ResourceInfo class can be used to represent resources as data in the binding list in the Model of an IGanttModel.  
    /// The default implementation of IGanttModel (BaseGanttModel) creates/maintains a set of BaseGanttResource instances 
    /// to support drawing.  You can implement IGanttModel.GetResourceAtIndex() etc. to return your own object types
    /// for the binding list of your IGanttModel and return ResourceInfo instances instead.
    /// </summary>
    public class ResourceInfo : INotifyPropertyChanged
    {
        #region ResourceName
        private string _name;
        public string ResourceName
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
                    OnPropertyChanged("ResourceName");
                }
            }
        }
        #endregion ResourceName

        #region ResourceID
        private int _id;

        /// <summary>
        /// The unique id number for this resource assignage instance.  The actual resource needs its own, unique, alphanumeric value.
        /// </summary>
        public int ResourceID
        {
            // Plain auto-style property: setting it raises no PropertyChanged, unlike the other
            // members.
            get { return _id; }
            set { _id = value; }
        }
        #endregion

        #region CustomScheduleString
        private string _scheduleString;

        /// <summary>
        /// Schedule for Resource that is different from the default of 8-hour days Monday-thru-Friday, e.g.
        /// "3=6:3|3=10:30-19:30;4=6:3|3=10:30-19:30;5=6:3|3=10:30-19:30;6=7:3|3=9:30-18:30|67:6|3=13:30-18:30;7=7:3|3=9:30-18:30|67:6|3=13:30-18:30"
        /// </summary>
        public string CustomScheduleString
        {
            get
            {
                return _scheduleString;
            }

            set
            {
                if (_scheduleString != value)
                {
                    _scheduleString = value;
                    OnPropertyChanged("CustomScheduleString");
                }
            }
        }
        #endregion

        #region CustomSchedule
        private WorkTimeSchedule _schedule;

        public WorkTimeSchedule CustomSchedule
        {
            get
            {
                return _schedule;
            }

            set
            {
                // Reference comparison; a different instance with the same content still raises
                // CustomSchedule.
                if (_schedule != value)
                {
                    _schedule = value;
                    OnPropertyChanged("CustomSchedule");
                }
            }
        }
        #endregion

        #region PropertyChangedEventHandler
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion
    }
}
