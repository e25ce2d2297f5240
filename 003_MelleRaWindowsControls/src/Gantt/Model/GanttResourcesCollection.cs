using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// <para>A collection of <see cref="IGanttResource" /> objects associated with a <see cref="IGanttModel" />.  It provides support to retrieve a resource based on the <see cref="IGanttResource.ResourceID" />.</para>
    /// </summary>
    public class GanttResourcesCollection : ObservableCollection<IGanttResource>
    {
        /// <summary>
        /// Lookup by ResourceID. It is kept in step with the items on add, remove, replace and
        /// clear.
        /// </summary>
        Dictionary<string, IGanttResource> _resByID;
        /// <summary>
        /// Lookup by ResourceName. Resources with a null or empty name are never indexed here.
        /// </summary>
        Dictionary<string, IGanttResource> _resByName;

        public GanttResourcesCollection()
        {
            _resByID = new Dictionary<string, IGanttResource>();
            _resByName = new Dictionary<string, IGanttResource>();
        }

        protected override void ClearItems()
        {
            // Every resource is disposed before the list is cleared. The Reset event carries no
            // OldItems, so the loop in OnCollectionChanged does not dispose them again.
            foreach(IGanttResource res in this) res.Dispose();
            
            base.ClearItems();

            _resByID.Clear();
            _resByName.Clear();
        }

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            IGanttResource ganttRes;
            if(e.OldItems !=null && e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Move)
            {
                foreach (var item in e.OldItems)
                {
                    ganttRes = (IGanttResource)item;
                    // Removed resources are unindexed and disposed. When two resources share an ID
                    // or a name, the later one overwrote the entry, so removing either drops the
                    // entry.
                    _resByID.Remove(ganttRes.ResourceID);
                    if (!string.IsNullOrEmpty(ganttRes.ResourceName)) _resByName.Remove(ganttRes.ResourceName);
                    // Replaced resources are disposed in SetItem.
                    if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Replace) ganttRes.Dispose();
                }
            }
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    ganttRes = (IGanttResource)item;
                    // Later additions with the same ID or name replace earlier entries in the
                    // index.
                    _resByID[ganttRes.ResourceID] = ganttRes;
                    if (!string.IsNullOrEmpty(ganttRes.ResourceName)) _resByName[ganttRes.ResourceName] = ganttRes;
                }
            }
            base.OnCollectionChanged(e);
        }

        protected override void SetItem(int index, IGanttResource item)
        {
            // The old item is unindexed and, unless it is the same instance, disposed before the
            // replacement is stored, then the new item is indexed.
            _resByID.Remove(this[index].ResourceID);
            if (!string.IsNullOrEmpty(this[index].ResourceName)) _resByName.Remove(this[index].ResourceName);
            if (!ReferenceEquals(this[index], item)) this[index].Dispose();

            base.SetItem(index, item);

            _resByID[this[index].ResourceID] = this[index];
            if (!string.IsNullOrEmpty(this[index].ResourceName)) _resByName[this[index].ResourceName] = this[index];
            
        }

        /// <summary>
        /// Returns an <see cref="IGanttResource"/> by retrieving the item based on it's <see cref="IGanttResource.ResourceID"/> or null if the ID is not found.
        /// </summary>
        /// <param name="id">The ResourceID.</param>
        /// <returns><see cref="IGanttResource"/> with the specified ID.</returns>
        public IGanttResource this[string id]
        {
            get 
            {
                // Returns null for an unknown ID.
                if (_resByID.ContainsKey(id)) return _resByID[id];
                return null;
            }
        }

        /// <summary>
        /// Returns null when no resource with this name is indexed. Names are indexed only when
        /// non-empty.
        /// </summary>
        public IGanttResource GetResourceByName(string name)
        {
            if (_resByName.ContainsKey(name)) return _resByName[name];
            return null;
        }
    }
}
