using System.Collections.ObjectModel;
using System.ComponentModel;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Collections.Specialized;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// A collection of <see cref="ResourceAssignment"/> associated with an <see cref="IActivity"/> object.
    /// </summary>
    public class ResourceAssignmentCollection : ObservableCollection<ResourceAssignment>
    {
        /// <summary>
        /// Assignment list owned by one activity. The text conversion goes through that activity,
        /// so AsText needs a non-null activity.
        /// </summary>
        public ResourceAssignmentCollection(IActivity containingActivity)
        {
            ParentActivity = containingActivity;
        }

        /// <summary>
        /// Gets the activity containing this assignment collection.
        /// </summary>
        public IActivity ParentActivity { get; private set; }


        /// <summary>
        /// Gets/sets the string equivalent of the <see cref="ResourceAssignment"/> collection. For example, 
        /// if there are two resources, Fred and Mary are assigned, the AsText should 
        /// be "Fred[100%], Mary[100%]".
        /// </summary>
        public string AsText
        {
            get
            {
                // An empty list gives an empty string without asking the activity.
                if (this.Count == 0) return string.Empty;

                // The second argument marks this as a list-to-text request. The assignments are
                // copied into the args before the activity is called.
                ConvertResourceListFromResourceStringEventArgs args = new ConvertResourceListFromResourceStringEventArgs(string.Empty, true);
                foreach (ResourceAssignment assgn in this) args.Assignments.Add(assgn);

                ParentActivity.OnConvertResourceListFromResourceString(args);
                // The text comes back from whatever handled the conversion on the activity.
                return args.ResourceText;
            }
            set
            {
                // Existing assignments are cleared first, so a null or empty value leaves the list
                // empty.
                this.Clear();
                if (!string.IsNullOrEmpty(value))
                {
                    // Text-to-list request. The parsed assignments are read back from the args
                    // after the activity has handled it.
                    ConvertResourceListFromResourceStringEventArgs args = new ConvertResourceListFromResourceStringEventArgs(value, false);
                    ParentActivity.OnConvertResourceListFromResourceString(args);
                    
                    foreach (ResourceAssignment obj in args.Assignments)
                        this.Add(obj);
                }
            }
        }

        /// <summary>
        /// Determines if this assignment list contains the specified resource.
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        public bool ContainsResource(IGanttResource resource)
        {
            if (GetAssignmentForResource(resource) != null) return true;
            return false;
        }

        /// <summary>
        /// Returns <see cref="ResourceAssignment"/> object associated with the specified resource. If no assignment is found returns null.
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        public ResourceAssignment GetAssignmentForResource(IGanttResource resource)
        {
            foreach (ResourceAssignment obj in this)
            {
                // Matches by reference, not by ID or name.
                if (obj.Resource == resource) return obj;
            }

            return null;
        }


        /// <summary>
        /// Keeps a PropertyChanged subscription on the resource of every assignment held. Removed
        /// items are unsubscribed so a resource does not keep notifying this list.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            ResourceAssignment assgn;
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    assgn = (ResourceAssignment)item;

                    assgn.Resource.PropertyChanged += new PropertyChangedEventHandler(Resource_PropertyChanged);
                }
            }

            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    assgn = (ResourceAssignment)item;

                    assgn.Resource.PropertyChanged -= new PropertyChangedEventHandler(Resource_PropertyChanged);
                }
            }

            base.OnCollectionChanged(e);
        }

        #region IItemObserver Members
        void Resource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change on any assigned resource is reported as a single "ResourceInfo" change on
            // the collection.
            OnPropertyChanged(new PropertyChangedEventArgs("ResourceInfo"));
        }
        #endregion

        protected override void ClearItems()
        {
            // Skips the Reset notification when there is nothing to clear.
            if (this.Count == 0) return;
            
            foreach (ResourceAssignment assgn in this)
                assgn.Resource.PropertyChanged -= new PropertyChangedEventHandler(Resource_PropertyChanged);

            base.ClearItems();
        }
    }
}
