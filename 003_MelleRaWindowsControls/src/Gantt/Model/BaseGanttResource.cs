using System.ComponentModel;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// A base implementation of <see cref="IGanttResource"/>
    /// </summary>
    public abstract class BaseGanttResource : IGanttResource
    {
        
        /// <summary>Raised when a property on this object is changed.</summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given property name; derived classes call it from their
        /// property setters.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            // Does nothing when no handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region IGanttResource Members

        /// <summary>
        /// Returns <see cref="ResourceName"/>
        /// </summary>
        /// <returns><see cref="ResourceName"/></returns>
        public override string ToString()
        {
            // May return null when no name has been set.
            return ResourceName;
        }

        /// <summary>
        /// Does nothing by default.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Gets/sets the resource name.
        /// </summary>
        public abstract string ResourceName { get; set; }

        /// <summary>
        /// Gets/sets the resource ID.
        /// </summary>
        public abstract string ResourceID { get; set; }

        /// <summary>
        /// Gets/sets the resource schedule. <see cref="WorkTimeSchedule"/>
        /// </summary>
        public abstract WorkTimeSchedule Schedule{get;set;}
        #endregion
    }
}
