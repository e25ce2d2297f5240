namespace MelleRa.Windows.Controls.Gantt.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;

    /// <summary>
    /// LookUpList class - provides easy manipulation of an ObservableCollection by keeping a dictionary of the collection
    /// items indexed on a specific key - made abstract so it has to be inherited from.
    /// </summary>
    /// <typeparam name="T1">The type of key the dictionary uses.</typeparam>
    /// <typeparam name="T2">The type of the collection of objects keep and maintain.</typeparam>
    public abstract class LookUpList<T1, T2> : ObservableCollection<T2>
    {
        /// <summary>
        /// Mirrors the collection contents by key; rebuilt only through OnCollectionChanged, so
        /// items and dictionary stay in step as long as every change raises that event.
        /// </summary>
        private Dictionary<T1, T2> dict;

        public LookUpList()
        {
            dict = new Dictionary<T1, T2>();
        }

        /// <summary>
        /// Provide access to the Dictionary for derived classes.
        /// </summary>
        protected Dictionary<T1, T2> Dictionary
        {
            get { return dict; }
        }

        /// <summary>
        /// Pass back the key value for the specified value.
        /// </summary>
        /// <param name="value">A value object in the collection.</param>
        /// <returns>The key used to identify the object in the dictionary.</returns>
        public T1 GetKeyOf(T2 value)
        {
            return GetKeyFromValue(value);
        }

        /// <summary>
        /// Overriden collection changed event method to update the dictionary too.
        /// </summary>
        /// <param name="e">The event args describing the change event.</param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            T2 value;
            // OldItems are removed before new items are added, so a Move, or a Replace whose new
            // item has the same key as the old one, is not taken for a duplicate.
            if (e.OldItems != null)
            {
                // remove old objects
                foreach (object obj in e.OldItems)
                {
                    value = (T2)obj;
                    // Remove on a missing key returns false rather than throwing, so removing an
                    // item whose key was never recorded is harmless.
                    dict.Remove(GetKeyFromValue(value));
                }
            }

            if (e.NewItems != null)
            {
                T1 key;
                // add in new objects
                foreach (object newObj in e.NewItems)
                {
                    value = (T2)newObj;
                    key = GetKeyFromValue(value);
                    // Keys must be unique across the collection; a second item mapping to an
                    // existing key raises before the base event fires, so listeners never see the
                    // change.
                    if (dict.ContainsKey(key))
                        throw new Exception("Found duplicate key for newly added object in LookUpList.");

                    dict.Add(key, value);
                }
            }

            // Reset carries no OldItems, so the dictionary has to be emptied here or it would keep
            // every cleared item.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                dict.Clear();
            }

            // The dictionary is updated first so handlers of the base event can already look items
            // up by key.
            base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Usually, we identify an object by one property as an index in the dictionary - then simply implementing
        /// this abstract method will handle manipulation of the collection for you.
        /// </summary>
        protected abstract T1 GetKeyFromValue(T2 value);

        /// <summary>
        /// Overriden base indexer property so we can return a value 
        /// based on a specified key to dictionary lookup.
        /// </summary>
        /// <param name="key">The value of the key to lookup</param>
        /// <returns>The value associated with the key.</returns>
        public virtual T2 this[T1 key]
        {
            get
            {
                // An unknown key yields default(T2), null for reference types, instead of throwing
                // KeyNotFoundException.
                if (dict.ContainsKey(key))
                    return dict[key];
                else
                    return default(T2);
            }
        }

        /// <summary>
        /// Determine if an item is already in the dictionary
        /// </summary>
        /// <param name="key">The item identifier to search for.</param>
        /// <returns>True if exists, false otherwise.</returns>
        public bool ContainsKey(T1 key)
        {
            if (dict.ContainsKey(key))
                return true;
            else
                return false;
        }
    }
}
