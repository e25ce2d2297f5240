/*
 * Orders the activities named in a set of dependencies into a doubly linked list in which each
 * activity appears once, and each insert or move places a dependency's from-activity ahead of its
 * to-activity. The constructor passes every dependency to ProcessDependency, which uses _dict to
 * find existing nodes and then appends, inserts or moves nodes. Each node carries a position
 * Index. Setting it ripples forward along Next, so after an insert the following nodes renumber
 * themselves. Enumeration walks from first through Next and yields the activities, not the nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Collections;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Creates an ordered list of independent activities. The list maintain at most one instance of an activity 
    /// object. The index of each activity determines the order in which it is first encountered by using a Dependency
    /// collection. The independent activities have no index (-1).
    /// </summary>
    internal class OrderedDependencyList : IEnumerable
    {
        /// <summary>
        /// Head and tail of the list; both stay null until the first Append.
        /// </summary>
        private DepTreeItem first, last;
        /// <summary>
        /// Maps each activity to its single node, so an activity seen in a later dependency reuses
        /// its node instead of getting a second one.
        /// </summary>
        private Dictionary<IActivity, DepTreeItem> _dict = new Dictionary<IActivity, DepTreeItem>();
        /// <summary>
        /// Kept so ProcessDependency can look up predecessor dependencies when it has to move a
        /// node.
        /// </summary>
        private DependenciesCollection _deps;
        
        public OrderedDependencyList(DependenciesCollection deps)
        {
            _deps = deps;
            foreach (Dependency dep in deps)
            {
                ProcessDependency(dep);
            }
        }

        /// <summary>
        /// Handles four cases, depending on which endpoints already have nodes. Example:
        /// dependencies A→B then C→A give A(0),B(1) after the first, and the second inserts C
        /// before A, leaving C(0),A(1),B(2).
        /// </summary>
        private void ProcessDependency(IActivityDependency dep)
        {
            DepTreeItem fromItem = null;
            if (_dict.ContainsKey(dep.FromActivity)) fromItem = _dict[dep.FromActivity];

            DepTreeItem toItem = null;
            if (_dict.ContainsKey(dep.ToActivity)) toItem = _dict[dep.ToActivity];

            DepTreeItem newItem;
            
            if (fromItem==null)
            {
                if (toItem == null)
                {
                    newItem = new DepTreeItem(dep.FromActivity);
                    _dict[dep.FromActivity] = newItem;
                    this.Append(newItem);

                    newItem = new DepTreeItem(dep.ToActivity);
                    _dict[dep.ToActivity] = newItem;
                    this.Append(newItem);
                }
                else
                {
                    newItem = new DepTreeItem(dep.FromActivity);
                    _dict[dep.FromActivity] = newItem;
                    this.InsertBefore(newItem, toItem);
                }
            }
            else
            {
                if (toItem == null)
                {
                    newItem = new DepTreeItem(dep.ToActivity);
                    _dict[dep.ToActivity] = newItem;
                    this.InsertAfter(newItem, fromItem);
                }
                else
                {
                    // When both are already placed, nothing changes if from already precedes to;
                    // otherwise from is moved in front of to.
                    if (toItem.Index < fromItem.Index)
                    {
                        this.InsertBefore(fromItem, toItem);
                        
                        // Moving from can put it ahead of its own predecessors, so the
                        // dependencies GetPredecessors returns for it are reprocessed, skipping
                        // the current one, to pull those predecessors ahead again.
                        IList<IActivityDependency> deps = _deps.GetPredecessors(fromItem.Activity);
                        foreach(IActivityDependency innerDep in deps)
                        {
                            if(innerDep != dep)ProcessDependency(innerDep);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlinks item if it is already linked, so this also moves an existing node; then splices
        /// it in directly before insertItem and renumbers from item onward.
        /// </summary>
        public void InsertBefore(DepTreeItem item, DepTreeItem insertItem)
        {

            //remove this item's links
            if (item.Previous != null) item.Previous.Next = item.Next;
            if (item.Next != null) item.Next.Previous = item.Previous;
            if (item == last) last = item.Previous;

            //insert this item before it
            item.Next = insertItem;
            // item takes insertItem's old predecessor; with none, item becomes the new head with
            // index 0.
            item.Previous = insertItem.Previous;
            if (insertItem.Previous != null) insertItem.Previous.Next = item;
            insertItem.Previous = item;

            //move to new item position
            if (item.Previous != null) item.Index = item.Previous.Index + 1;
            else { first = item; item.Index = 0; }
        }

        /// <summary>
        /// Links item directly after insertItem and updates last when item ends up at the tail.
        /// Example: A(0),B(1) with C inserted after A gives A(0),C(1),B(2), with B renumbered by
        /// the Index cascade.
        /// </summary>
        public void InsertAfter(DepTreeItem item, DepTreeItem insertItem)
        {
            item.Next = insertItem.Next;
            item.Previous = insertItem;

            if (insertItem.Next != null) insertItem.Next.Previous = item;
            insertItem.Next = item;

            if (item.Next == null) last = item;

            item.Index = item.Previous.Index + 1;
        }

        /// <summary>
        /// Adds item at the tail with index one past the old tail, or as the sole node with index 0
        /// when the list is empty.
        /// </summary>
        public void Append(DepTreeItem item)
        {
            if (first == null)
            {
                first = last = item;
                item.Index = 0;
            }
            else
            {
                last.Next = item;
                item.Previous = last;

                item.Index = last.Index + 1;

                last = item;
            }
        }
        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return new MyEnumerator(this);
        }

        #endregion

        /// <summary>
        /// Represents a node in the ordered list.
        /// </summary>
        public class DepTreeItem
        {
            public DepTreeItem(IActivity activity)
            {
                this.Activity = activity;
            }

            public DepTreeItem Previous { get; set; }
            public DepTreeItem Next { get; set; }
            public IActivity Activity { get; set; }

            /// <summary>
            /// Stays -1 until Append, InsertBefore or InsertAfter places the node.
            /// </summary>
            private int _index = -1;
            /// <summary>
            /// Gets/sets the zero-based index of this element based on the Dependency collection. The independent activities have an index of -1.
            /// </summary>
            public int Index
            {
                get
                {
                    return _index;
                }
                set
                {
                    // Only a changed value is stored and passed on, and each node sets Next to its
                    // own index plus one, so one assignment renumbers the rest of the chain
                    // recursively.
                    if (_index != value)
                    {
                        _index = value;
                        if (this.Next != null) this.Next.Index = _index + 1;
                    }
                }
            }
        }

        private class MyEnumerator:IEnumerator
        {
            private OrderedDependencyList _list;
            private DepTreeItem current = null;
            public MyEnumerator(OrderedDependencyList list)
            {
                _list = list;
            }

            #region IEnumerator Members

            public object Current
            {
                // Reads the node reached by the last MoveNext, so MoveNext must be called first.
                get { return current.Activity; }
            }

            public bool MoveNext()
            {
                // A null current means enumeration has not started, so the first call moves to the
                // head; Reset returns to that state.
                if (current == null) current = _list.first;
                else current = current.Next;
                
                return current != null;
            }

            public void Reset()
            {
                current = null;
            }

            #endregion
        }

    }
}
