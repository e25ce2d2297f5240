/*
 * Keeps a FlatItemsSourceList mirroring a flat enumerable, with each source item wrapped in a new
 * FlexyTreeViewItem (DataContext set to the item) and then a FlexyNodeData, at the same position.
 * The constructor fills the list once. If the source implements INotifyCollectionChanged, its add,
 * remove, move and reset notifications are then replayed as index-based inserts and removals, and
 * a Replace throws NotSupportedException. Dispose unhooks the source and empties the list.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    class FlatListDataConnection : IDisposable
    {
        FlatItemsSourceList _destList;
        IEnumerable _dataSource;
        public FlatListDataConnection(IEnumerable flatListsource, FlatItemsSourceList destList)
        {
            // _destList must be set before UpdateList runs, because UpdateList clears and fills
            // it.
            _destList = destList;
            DataSource = flatListsource;
            UpdateList();
        }

        IEnumerable DataSource
        {
            get
            {
                return _dataSource;
            }
            set
            {
                // Assigning the same source again does nothing, so handlers are never attached
                // twice, and an old source is unhooked before it is replaced.
                if (_dataSource != value)
                {
                    if (_dataSource != null)
                        UnwireDataSourceEvents();

                    _dataSource = value;

                    if (_dataSource != null)
                        WireDataSourceEvents();
                }
            }
        }

        void UnwireDataSourceEvents()
        {
            var dataSource = DataSource as INotifyCollectionChanged;
            if (dataSource != null)
            {
                dataSource.CollectionChanged -= NotifyingDataSource_CollectionChanged;
            }
        }

        void WireDataSourceEvents()
        {
            var dataSource = DataSource as INotifyCollectionChanged;
            if (dataSource != null)
            {
                dataSource.CollectionChanged += NotifyingDataSource_CollectionChanged;
            }
        }

        void NotifyingDataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    OnItemsAdded(e);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    OnItemsRemoved(e);
                    break;
                case NotifyCollectionChangedAction.Move:
                    // A move becomes a removal at OldStartingIndex followed by an insertion of the
                    // same items at NewStartingIndex.
                    OnItemsRemoved(e);
                    OnItemsAdded(e);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    throw new NotSupportedException();
                case NotifyCollectionChangedAction.Reset:
                    UpdateList();
                    break;
            }
        }

        void UpdateList()
        {
            _destList.Clear();
            if (DataSource == null) return;
            // The running index keeps positions aligned, so a source of [a, b, c] is inserted at
            // 0, 1 and 2.
            int i = 0;
            foreach (var item in DataSource)
            {
                OnAddItem(item, i);
                i++;
            }
        }

        void OnItemsAdded(NotifyCollectionChangedEventArgs e)
        {
            int i = e.NewStartingIndex;
            foreach (var item in e.NewItems)
            {
                OnAddItem(item, i);
                i++;
            }
        }

        void OnAddItem(object item, int index)
        {
            var newVi = new FlexyTreeViewItem(null, null, -1);
            newVi.DataContext = item;
            var newData = new FlexyNodeData(newVi);
            _destList.Insert(index, newData);
        }

        void OnItemsRemoved(NotifyCollectionChangedEventArgs e)
        {
            // The index is not advanced because each RemoveAt shifts later entries down: two items
            // at OldStartingIndex 1 are both removed at position 1, which originally held 1 and 2.
            int i = e.OldStartingIndex;
            foreach (var item in e.OldItems)
            {
                OnRemoveItem(item, i);
            }
        }

        void OnRemoveItem(object item, int index)
        {
            _destList.RemoveAt(index);
        }

        public void Dispose()
        {
            // Setting the source to null unhooks its change handler before the wrappers are
            // cleared.
            DataSource = null;
            _destList.Clear();
        }
    }
}
