/*
 * Keeps a flat, ordered list of node wrappers that mirrors the tree's rows, and lets each entry be
 * found either by position or by the data object it wraps (its Data). Every insert or removal
 * renumbers SortOrder from the changed index onward, and removed wrappers are disposed. Display
 * indices are recomputed lazily: a request is queued through DelayUpdateUtil and carried out when
 * PartialUpdate later receives the matching tag. Before each insert or removal, a
 * BeforeCollectionChange event tells listeners whether the change came through Remove(item) or
 * through a positional change.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// This is the lowest flat list of data that represents both Lists. 
    /// </summary>
    public class FlatItemsSourceList : LookUpList<object, IFlexyNodeData>, IHierarchicalList, IUIUpdateable
    {
        FlexyTree _parentFT;
        FlexyGantt _fgantt = null;
        
        internal FlatItemsSourceList(FlexyTree flexyTree)
        {
            _parentFT = flexyTree;
        }


        private FlexyTable FlexyTable
        {
            get { return FlexyGantt.FlexyTable; }
        }

        private FlexyGantt FlexyGantt
        {
            get
            {
                if (_fgantt == null)
                {
                    _fgantt = _parentFT.FindAncestor<FlexyGantt>();
                }

                return _fgantt;
            }
        }


        /// <summary>
        /// Entries are keyed by the wrapped data object, so GetItemFromDataSource and RemoveSource
        /// find a node by the same object it carries.
        /// </summary>
        protected override object GetKeyFromValue(IFlexyNodeData value)
        {
            return value.Data;
        }

        /// <summary>
        /// Removed wrappers are disposed here, after they have left the list. Both renumberings run
        /// before base.OnCollectionChanged, so listeners already see the new SortOrder values, and
        /// they start at the first changed position because entries before it keep their order.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                UpdateSortOrderFrom(e.NewStartingIndex);
            }
            if (e.OldItems != null)
            {
                foreach (IFlexyNodeData ngd in e.OldItems)
                {
                    ngd.Dispose();
                }

                UpdateSortOrderFrom(e.OldStartingIndex);
            }
            base.OnCollectionChanged(e);
        }
        /// <summary>
        /// Updates the SortOrderFrom a specific index for all source after that index.(Used when source changed.)
        /// </summary>
        /// <param name="index">The index.</param>
        public void UpdateSortOrderFrom(int index)
        {
            // SortOrder is 1-based and contiguous: the first entry gets 1 and each later entry one
            // more than the one before it. Example: orders 1,2,3,4 and an insert at index 2 give
            // the new item this[1].SortOrder + 1 = 3, then 4 and 5 for the two shifted entries.
            // When index equals Count, as after removing the last entry, the loop does not run.
            int so;
            if (index == 0)
                so = 1;
            else
                so = this[index - 1].SortOrder + 1;
            for (int j = index; j < Count; j++)
            {
                this[j].SortOrder = so;
                so++;
            }
        }
        /// <summary>
        /// Removes the source.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public void RemoveSource(object dataSource)
        {
            
            // A null result leaves the list unchanged.
            IFlexyNodeData fgd = GetItemFromDataSource(dataSource);
            if (fgd != null)
                Remove(fgd);
        }
        
        /// <summary>
        /// Gets the item from the data source.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public IFlexyNodeData GetItemFromDataSource(object dataSource)
        {
            // Calls the base lookup directly, so a boxed int data object is matched by key here
            // rather than taken as a position, as the overriding indexer would do.
            return base[dataSource];
        }


        #region IHierarchicalList Members

        internal void RefreshDisplayIndexOfChildren()
        {
            // The tag passed here is the string PartialUpdate compares against; renaming one
            // without the other stops the refresh from running.
            DelayUpdateUtil.TryDelayedUpdate(this,"RefreshDisplayIndexOfChildren");
        }

        /// <summary>
        /// With chart virtualization on, the table computes display indices itself inside a
        /// DelayUpdates scope, and nothing is updated if FlexyTable is null. Otherwise every entry
        /// gets its list position, 0 to Count - 1.
        /// </summary>
        private void RefreshDisplayIndexOfChildrenPrivate() 
        {
            int visIndx = -1;
            if (FlexyGantt.UseChartVirtualization)
            {
                if (FlexyTable!=null)
                {
                    using (new DelayUpdates())
                    {
                        FlexyTable.RefreshDisplayIndexOfChildrenPrivate();
                    }
                }
            }
            else
            {
                for (int i = 0; i < Count; i++)
                {
                    visIndx++;
                    Items[i].DisplayIndex = visIndx;
                }
            }
        }

        void IUIUpdateable.PartialUpdate(object tag)
        {
            // Only this tag triggers work; any other tag is ignored.
            if (tag.ToString().Equals("RefreshDisplayIndexOfChildren"))
                RefreshDisplayIndexOfChildrenPrivate();
        }

        void IUIUpdateable.TotalUpdate()
        {
            
        }

        

        int IHierarchicalList.VisibleIndexOf(object view)
        {
            IFlexyNodeData fgd = view as IFlexyNodeData;
            // The view must be one of this list's node wrappers; the result is whatever
            // DisplayIndex was last assigned.
            return fgd.DisplayIndex;
        }

        object IHierarchicalList.this[int i]
        {
            get { return Items[i]; }
        }


        #endregion

        #region IList Members
        /// <summary>
        /// Gets the <see cref="MelleRa.Windows.Controls.FlexyGantt.FlexyNodeData"/> at the specified key.
        /// </summary>
        public override IFlexyNodeData this[object key]
        {
            get
            {
                // An int key is taken as a position into Items; any other key is looked up by
                // wrapped data.
                if (key is int)
                    return Items[(int)key];
                else
                    return base[key];
            }
        }
        #endregion

        #region BeforeCollectionChange
        /// <summary>
        /// Occurs when [before collection change].
        /// </summary>
        public virtual event EventHandler<BeforeCollectionChangeEventArgs> BeforeCollectionChange;
        #endregion

        /// <summary>
        /// True only while Remove(item) runs, so RemoveItem can tell that removal apart from a
        /// RemoveAt call.
        /// </summary>
        bool _isItemRemovedBySrc { get; set; }
        public bool Remove(IFlexyNodeData item)
        {
            // The finally block resets the flag even if the base removal throws, so a later
            // positional change is not reported as a removal by source.
            try
            {
                _isItemRemovedBySrc = true;
                return base.Remove(item);
            }
            finally
            {
                _isItemRemovedBySrc = false;
            }
        }
        
        protected override void InsertItem(int index, IFlexyNodeData item)
        {
            // Raised before the base call, so handlers see the list as it was. Inserts always pass
            // false here, which reads as IsItemRemovedByIndex true.
            if (BeforeCollectionChange != null)
                BeforeCollectionChange(this, new BeforeCollectionChangeEventArgs(_isItemRemovedBySrc));
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            if (BeforeCollectionChange != null)
                BeforeCollectionChange(this, new BeforeCollectionChangeEventArgs(_isItemRemovedBySrc));
            base.RemoveItem(index);
        }
    }

    #region BeforeCollectionChangeEventArgs
    /// <summary>
    /// Tells BeforeCollectionChange handlers how a change was made.
    /// </summary>
    public class BeforeCollectionChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Gets a value indicating whether this instance is item removed by index.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is item removed by index; otherwise, <c>false</c>.
        /// </value>
        public bool IsItemRemovedByIndex { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BeforeCollectionChangeEventArgs"/> class.
        /// </summary>
        /// <param name="isItemRemovedBySrc">if set to <c>true</c> [is item removed by SRC].</param>
        public BeforeCollectionChangeEventArgs(bool isItemRemovedBySrc)
        {
            // Stores the inverse, so inserts and RemoveAt both read true and only Remove(item)
            // reads false.
            IsItemRemovedByIndex = !isItemRemovedBySrc;
        }
    }
    #endregion
}
