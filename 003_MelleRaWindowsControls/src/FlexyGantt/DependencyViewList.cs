/*
 * Keeps one dependency view per item of a dependency source collection. DependencyViewList keys
 * each view by its DataSource. FGDependencyViewList builds an FGDependencyView for every source
 * item and then follows the source's CollectionChanged events: added items get new views, removed
 * items have their views looked up by that item, removed and disposed, and a Reset rebuilds
 * everything. Any assignment of DataSource, including the one in the constructor and the one in
 * Dispose, disposes all current views before refilling from the new source.
 */
using MelleRa.Windows.Controls.Gantt.View;
using System;
using System.Collections.Specialized;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Collections.Generic;
using System.Collections;


namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class DependencyViewList : LookUpList<object, IDependencyView>
    {
        /// <summary>
        /// The key is the data item the view was built from, which is what OnRemoveItem passes to
        /// this[item] when a source item goes away.
        /// </summary>
        protected override object GetKeyFromValue(IDependencyView value)
        {
            return value.DataSource;
        }
    }

    public class FGDependencyViewList : DependencyViewList, IDisposable
    {
        private FlexyGantt _fg;
        /// <summary>
        /// The FlexyGantt is stored before DataSource is assigned because that assignment builds
        /// the views at once, and each view is created with it.
        /// </summary>
        public FGDependencyViewList(IEnumerable dependencyListSource, FlexyGantt fg)
        {
            _fg = fg;
            DataSource = dependencyListSource;
        }


        #region DataSource Property

        IEnumerable _dataSource;
        IEnumerable DataSource
        {
            get { return _dataSource; }
            // Assigning the same reference does nothing, so it neither rewires events nor rebuilds
            // views. Unwiring runs before the field changes because UnwireDataSourceEvents reads
            // DataSource to find the old collection.
            set
            {
                if (_dataSource != value)
                {
                    if (_dataSource != null)
                        UnwireDataSourceEvents();

                    _dataSource = value;

                    if (_dataSource != null)
                        WireDataSourceEvents();

                    UpdateList();
                }
            }
        }

        private void UnwireDataSourceEvents()
        {
            INotifyCollectionChanged notifyingDataSource = DataSource as INotifyCollectionChanged;

            if (notifyingDataSource != null)
            {
                notifyingDataSource.CollectionChanged -= NotifyingDataSource_CollectionChanged;
            }
        }

        private void WireDataSourceEvents()
        {
            INotifyCollectionChanged notifyingDataSource = DataSource as INotifyCollectionChanged;

            if (notifyingDataSource != null)
            {
                notifyingDataSource.CollectionChanged += NotifyingDataSource_CollectionChanged;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Setting DataSource to null detaches from the source and, through UpdateList, disposes
        /// and removes every view.
        /// </summary>
        public void Dispose()
        {
            DataSource = null;
        }

        /// <summary>
        /// Replace is rejected with NotSupportedException, and actions without a case leave the
        /// views unchanged.
        /// </summary>
        private void NotifyingDataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    OnItemsAdded(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    OnItemsRemoved(e.OldItems);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    throw new System.NotSupportedException();
                case NotifyCollectionChangedAction.Reset:
                    UpdateList();
                    break;
            }

        }

        #endregion


        /// <summary>
        /// Existing views are disposed before Clear so that none is dropped undisposed. With a null
        /// source the list stays empty.
        /// </summary>
        private void UpdateList()
        {
            foreach (IDependencyView depView in this)
            {
                depView.Dispose();
            }

            Clear();

            if (DataSource == null)
                return;

            foreach (object item in DataSource)
                OnAddItem(item);
        }

        private void OnItemsAdded(System.Collections.IList newItems)
        {
            foreach (object arg in newItems)
            {
                OnAddItem(arg);
            }
        }

        private void OnAddItem(object item)
        {
            FGDependencyView depView = new FGDependencyView(item, _fg);
            this.Add(depView);
        }

        private void OnItemsRemoved(System.Collections.IList oldItems)
        {
            foreach (object arg in oldItems)
            {
                OnRemoveItem(arg);
            }
        }

        private void OnRemoveItem(object item)
        {
            IDependencyView depView = this[item];

            // Only a view found for the item is removed and disposed; an item with no view is
            // passed over.
            if (depView != null)
            {
                this.Remove(depView);
                depView.Dispose();
            }
        }
    }
}
