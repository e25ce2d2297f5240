/*
 * Relays Expanded and Collapsed events from the tree items held in this collection to the owning
 * FlexyTree. Items hook these events when added and unhook them when removed. A collapse asks the
 * tree to clear that item's hierarchy from its list. Expanding an initialised item only records
 * it, and its children are prepared on the next layout pass, after which the record and layout
 * handler are removed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class FlexyTreeViewItemEventArgs : EventArgs
    {
        FlexyTreeViewItem _tvi;
        public FlexyTreeViewItem TreeViewItem { get { return _tvi; } private set { _tvi = value; } }
        public FlexyTreeViewItemEventArgs(FlexyTreeViewItem tvi) { TreeViewItem = tvi; }
    }

    public class NodeExpansionStateChangedEventArgs : FlexyTreeViewItemEventArgs
    {
        public NodeExpansionStateChangedEventArgs(FlexyTreeViewItem tvi) : base(tvi) { } 
    }

    public class FlexyTreeViewItemsList : ObservableCollection<FlexyTreeViewItem>
    {
        FlexyTree _parent;

        public FlexyTreeViewItemsList(FlexyTree parent)
        {
            _parent = parent;
            TreeItemsGettingLaidOut = new Dictionary<FlexyTreeViewItem, int>();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // With Replace, both NewItems and OldItems are set, so the new item is hooked and the
            // old one unhooked.
            base.OnCollectionChanged(e);
            FlexyTreeViewItem tvi;
            if (e.NewItems != null)
            {
                foreach (var newItem in e.NewItems)
                {
                    tvi = (FlexyTreeViewItem)newItem;
                    tvi.Expanded += new RoutedEventHandler(item_Expanded);
                    tvi.Collapsed += new RoutedEventHandler(item_Collapsed);
                }
            }
            if (e.OldItems != null)
            {
                foreach (var oldItem in e.OldItems)
                {
                    tvi = (FlexyTreeViewItem)oldItem;
                    tvi.Expanded -= new RoutedEventHandler(item_Expanded);
                    tvi.Collapsed -= new RoutedEventHandler(item_Collapsed);
                }
            }
        }

        void item_Collapsed(object sender, RoutedEventArgs e)
        {
            // These routed events also arrive from nested items; comparing OriginalSource with
            // sender keeps only the item's own state change.
            if(e.OriginalSource == sender)
            _parent.ClearHierarchyFromList(sender as FlexyTreeViewItem,false);
        }

        /// <summary>
        /// Acts as a set of items awaiting child preparation: the value is always 1, and indexer
        /// assignment overwrites a repeated key instead of throwing.
        /// </summary>
        Dictionary<FlexyTreeViewItem, int> TreeItemsGettingLaidOut { get; set; }

        void item_Expanded(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == sender)
            {
                FlexyTreeViewItem tvi = (sender as FlexyTreeViewItem);

                if (tvi.IsInit)
                {
                    TreeItemsGettingLaidOut[tvi] = 1;
                    tvi.LayoutUpdated += new EventHandler(tvi_LayoutUpdated);
                }
            }
        }

        internal void ExpandedProcessed(FlexyTreeViewItem tvi)
        {
            if (TreeItemsGettingLaidOut.ContainsKey(tvi))
            {
                tvi.LayoutUpdated -= new EventHandler(tvi_LayoutUpdated);
                TreeItemsGettingLaidOut.Remove(tvi);
            }
        }

        void tvi_LayoutUpdated(object sender, EventArgs e)
        {
            // Keys are copied first because ExpandedProcessed removes entries, which would break a
            // live enumeration of the dictionary.
            var TreeItemsGettingLaidOutArray = new FlexyTreeViewItem[TreeItemsGettingLaidOut.Keys.Count];
            TreeItemsGettingLaidOut.Keys.CopyTo(TreeItemsGettingLaidOutArray, 0);
            foreach (var item in TreeItemsGettingLaidOutArray)
            {
                try
                {
                    if (TreeItemsGettingLaidOut.ContainsKey(item))
                        item.PrepareChildren();
                }
                finally
                {
                    // Runs even if PrepareChildren throws, so the failing item is still unhooked
                    // and removed rather than retried on later layout passes.
                    ExpandedProcessed(item);
                }
            }
        }
    }
}
