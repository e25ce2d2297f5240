/*
 * Keeps a flat, ordered list of row views for a hierarchical activity model, so a grid can show
 * the tree as rows in which each parent is followed directly by its visible descendants. The list
 * is built once from the model. After that it is kept in step as new activities arrive, as rows
 * expand or collapse, and as rows are moved. Every add and remove passes through
 * OnCollectionChanged, which keeps the activity-to-view dictionary and the ExpandedChanged
 * subscriptions matched to the list contents. Rows leave through RemoveAndDispose, so each removed
 * view also drops its listeners on its activity.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.View;
using System.Collections.Specialized;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Controls;

namespace MelleRa.Windows.Controls.Gantt
{
    public class GanttFlatActivitiesList : ObservableCollection<IActivityView>, IHierarchicalList, IUIUpdateable
    {
        /// <summary>
        /// Fills the list before subscribing to the model and before _init is set, so rows added
        /// here do not each trigger a display index refresh; a single RefreshDisplayIndex runs at
        /// the end instead.
        /// </summary>
        public GanttFlatActivitiesList(IGanttModel model, GanttControl ganttControl)
        {
            this.model = model;
            this.gantt = ganttControl;
            CreateFromModel();

            ListenToModelChanges();

            gantt.RefreshDisplayIndex();
            _init = true;
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
        }

        /// <summary>
        /// Moves count adjacent rows from start so they sit before the row that was at dest, and
        /// returns the new index of the first moved row. Rows leave through base.RemoveAt, because
        /// this class's own RemoveAt throws. Moving down with start 2, count 2, dest 6, rows A and
        /// B end at 4 and 5, and the result is 4. Moving up with start 5, count 2, dest 1, A lands
        /// at 1 and B at 2, and the result is 1.
        /// </summary>
        public int Move(int start, int count, int dest)
        {
            int justBelowIndex;
            int justAboveIndex;
            int newDestIndex;

            using (new DelayUpdates())
            {
                try
                {
                    _ignoreRemove = true;
                    if (dest > start)
                    {
                        justBelowIndex = start;
                        justAboveIndex = dest - 1;
                       
                        for (int i = 0; i < count; ++i)
                        {
                            IActivityView view = this[start];
                            base.RemoveAt(start);
                            InsertItem(dest - 1, view);
                        }

                        newDestIndex = dest - count;
                    }
                    else
                    {
                        justBelowIndex = dest;
                        justAboveIndex = start + count - 1;
                        
                        for (int i = 0; i < count; ++i)
                        {
                            IActivityView view = this[start + i];
                            base.RemoveAt(start + i);
                            InsertItem(dest + i, view);
                        }

                        newDestIndex = dest;
                    }

                    // justBelowIndex is the lowest position the move changed: start when moving
                    // down, dest when moving up. The model re-derives sort order from the activity
                    // now in that row.
                    gantt.Model.UpdateSortOrderFrom(this[justBelowIndex].Activity);
                    return newDestIndex;
                }
                finally
                {
                    _ignoreRemove = false;
                }
            }
        }

        #region Fields

        private IGanttModel model;
        private GanttControl gantt;

        /// <summary>
        /// Maps each activity to the view currently in the list for it; entries change only in
        /// SubscribeToActivityView and UnsubscribeToActivityView.
        /// </summary>
        Dictionary<IActivity, IActivityView> _dictActivityVsView = new Dictionary<IActivity, IActivityView>();

        /// <summary>
        /// False while the constructor fills the list; once true, every collection change renumbers
        /// display indexes.
        /// </summary>
        bool _init = false;
        bool _ignoreRemove = false;

        #endregion

        #region Model Events

        private void ListenToModelChanges()
        {
            model.NewActivityAdded += new NewActivityAddedEventHandler(model_NewActivityAdded);
        }

        /// <summary>
        /// Only childless activities are accepted, so a new activity becomes a single row. A child
        /// row goes after the last row indented deeper than its parent: with the parent at 3
        /// (indent 0) and rows 4 and 5 at indents 1 and 2, the loop stops at 6. A top-level
        /// activity is appended at the end.
        /// </summary>
        void model_NewActivityAdded(object sender, NewActivityAddedEventArgs args)
        {
            IActivity newActivity = args.NewActivity;
            int level = 0;

            if (newActivity.ChildActivities.Count > 0) throw new NotSupportedException("Encountered a newly added activity which already has children. This is not supported.");

            IActivityView parentView = null;

            if (args.Parent != null)
            {
                parentView = this[args.Parent];

                if (parentView == null)
                    throw new NotSupportedException("Encountered a new activity whose parent activity is not already in the view.");

                level = parentView.IndentLevel + 1;
            }

            if (parentView != null)
            {
                // The new row goes directly after the last descendant row of its parent.
                int index = this.IndexOf(parentView) + 1;
                while (index < this.Count && this[index].IndentLevel > parentView.IndentLevel)
                    index++;
                this.Insert(index, new GanttActivityView(newActivity, parentView, model, gantt));
            }
            else
                AddActivities(newActivity, parentView, model, level);
        }

        #endregion 

        #region View Creation

        /// <summary>
        /// Fills the flat list with the views from the Model's activities.
        /// </summary>
        void CreateFromModel()
        {
            // Clear goes through ClearItems, which unsubscribes every existing view first.
            this.Clear();
            
            // Filtered-out top-level activities are skipped along with their whole subtrees.
            foreach(IActivity act in model.Activities)
            {
                if(!act.IsFilteredOut)
                    AddActivities(act, null, model, 0);
            }
        }

        /// <summary>
        /// Appends the view and then, only when the activity is expanded, its unfiltered children
        /// recursively, giving pre-order rows.
        /// </summary>
        private void AddActivities(IActivity activity, IActivityView parentView, IGanttModel model, int level)
        {
            GanttActivityView view = new GanttActivityView(activity, parentView, model, gantt);
            this.Add(view);
            if (view.IsParent && activity.IsExpanded)
            {
                foreach (IActivity childActivity in activity.ChildActivities)
                {
                    if (!childActivity.IsFilteredOut )
                        AddActivities(childActivity, view, model, level + 1);
                }
            }
        }

        /// <summary>
        /// Descendant rows are removed while the activity is still marked expanded, because the
        /// recursive step returns at once for a collapsed activity. The activity is marked
        /// collapsed only afterwards.
        /// </summary>
        private void ClearHierarchyFromList(IActivityView parentView)
        {
            int index = this.IndexOf(parentView);
            ClearHierarchyFromListRecursive(parentView, index);
            parentView.Activity.IsExpanded = false;
        }

        /// <summary>
        /// Removes all the views for the descendants of the specified view.
        /// </summary>
        private void ClearHierarchyFromListRecursive(IActivityView parentView, int index)
        {
            if (!parentView.Activity.IsExpanded) return;

            int count = this.Count;
            index++;
            // index is never advanced: each direct child is removed after its own descendants, so
            // the next sibling slides into the same slot. With P at 2, C1 at 3, grandchild G at 4,
            // C2 at 5 and Q at 6, G goes, then C1, then C2, and the walk stops at Q, whose parent
            // is not P.
            while (index < count )
            {
                IActivityView next = this[index];

                if (next.ParentView == parentView)
                {
                    // note, this particular item is already part of the collection
                    ClearHierarchyFromListRecursive(next, index);

                    RemoveAndDispose(index);
                    count = this.Count;
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Removing the row raises the change that unsubscribes the view; Dispose then unhooks the
        /// view from its activity's events.
        /// </summary>
        internal void RemoveAndDispose(int index)
        {
            IActivityView next = this[index];
            base.RemoveAt(index);
            next.Dispose();
        }

        /// <summary>
        /// Hides the inherited RemoveAt and Remove for callers typed as this class, steering them
        /// to RemoveAndDispose.
        /// </summary>
        public new void RemoveAt(int index)
        {
            throw new Exception("Not supported. Use RemoveAndDispose method instead.");
        }

        public new void Remove(IActivityView item)
        {
            throw new Exception("Not supported. Use RemoveAndDispose method instead.");
        }

        internal void RemoveAndDispose(IActivityView view)
        {
            RemoveAndDispose(this.IndexOf(view));
        }

        /// <summary>
        /// Marks the activity expanded first, since the recursive overload adds nothing for a
        /// collapsed activity; -1 tells it to look up the parent's row.
        /// </summary>
        private void AddHierarchyToList(IActivityView parentView)
        {
            parentView.Activity.IsExpanded = true;
            int index = -1;

            AddHierarchyToList(parentView, ref index);

            
        }

        /// <summary>
        /// Inserts a fully populated hierarchy below the specified view.
        /// </summary>
        private void AddHierarchyToList( IActivityView parentView, ref int index )
        {
            // index carries the last row inserted so far. Each child goes right after it, and the
            // child's own expanded subtree follows before the next sibling. Only the outermost
            // call searches for the parent's row.
            if (index == -1)
                index = this.IndexOf(parentView);

            if (!parentView.Activity.IsExpanded) return;

            foreach (IActivity act in parentView.Activity.ChildActivities)
            {
                if (!act.IsFilteredOut)
                {
                    GanttActivityView childView = new GanttActivityView(act, parentView, model, gantt);
                    index++;
                    this.Insert(index, childView);
                    AddHierarchyToList(childView, ref index);
                }
            }            
        }

        #endregion

        #region Manage 'view' hierarchy

        /// <summary>
        /// A dictionary lookup: an activity with no row in the list raises KeyNotFoundException
        /// rather than returning null.
        /// </summary>
        public IActivityView this[IActivity activity]
        {
            get
            {
                return _dictActivityVsView[activity];
            }
        }
            
        public bool Contains(IActivity activity)
        {
            return _dictActivityVsView.ContainsKey(activity);
        }

        #endregion

        #region Track Added/Removed Items

        /// <summary>
        /// The Reset notification raised by Clear carries no OldItems, so every view is
        /// unsubscribed here before the items go.
        /// </summary>
        protected override void ClearItems()
        {
            foreach(IActivityView view in this)
                UnsubscribeToActivityView(view);
            
            base.ClearItems();
        }

        /// <summary>
        /// Handlers on CollectionChanged run first, before the dictionary and subscriptions are
        /// updated for this change.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);

            IActivityView view;

            // order matters, so dont use e.Old/NewStartingIndex

            if (e.OldItems != null)
            {
                // Old items are unsubscribed before new ones are subscribed. When a Move or
                // Replace carries the same activity in both lists, the dictionary therefore ends
                // up holding the new entry instead of losing it.
                foreach (object o in e.OldItems)
                {
                    view = (IActivityView)o;
                    UnsubscribeToActivityView(view);
                }
            }
            
            if (e.NewItems != null)
            {
                foreach (object o in e.NewItems)
                {
                    view = (IActivityView)o;
                    SubscribeToActivityView(view);
                }
            }

            if (_init)
                gantt.RefreshDisplayIndex();
        }
        
        private void SubscribeToActivityView(IActivityView view)
        {
            _dictActivityVsView[view.Activity] = view;
            view.ExpandedChanged += new EventHandler(view_ExpandedChanged);
        }

        private void UnsubscribeToActivityView(IActivityView view)
        {            
            _dictActivityVsView.Remove(view.Activity);
            view.ExpandedChanged -= new EventHandler(view_ExpandedChanged);
        }

        #endregion

        /// <summary>
        /// Collapsing removes the row's descendants and expanding inserts them. Indexes are then
        /// renumbered and RowVisiblityChanged reports that the visible rows changed.
        /// </summary>
        private void view_ExpandedChanged(object sender, EventArgs e)
        {
            IActivityView view = sender as IActivityView;
            if (!view.IsExpanded)
                ClearHierarchyFromList(view);
            else
                AddHierarchyToList(view);

            gantt.RefreshDisplayIndex();

            OnRowVisiblityChanged();
        }

        protected virtual void OnRowVisiblityChanged()
        {
            if (RowVisiblityChanged != null)
                RowVisiblityChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does not renumber immediately; it hands this tag to DelayUpdateUtil, and PartialUpdate
        /// matches the same string to run the renumbering.
        /// </summary>
        internal void RefreshDisplayIndexOfChildren()
        {
            DelayUpdateUtil.TryDelayedUpdate(this, "RefreshDisplayIndexOfChildren");
        }

        /// <summary>
        /// Without chart virtualization, each row's display index is its list position, from 0 up
        /// to Count - 1. With virtualization the work goes to GanttTable, and nothing happens while
        /// it is null.
        /// </summary>
        private void RefreshDisplayIndexOfChildrenPrivate()
        {

            int count = -1;

            if (gantt.UseChartVirtualization)
            {
                if (gantt.GanttTable != null)
                {
                    gantt.GanttTable.ClearDisplayIndexOfChildren(false);
                    gantt.GanttTable.RefreshDisplayIndexOfChildrenPrivate();
                }
            }
            else
            {
                for (int i = 0; i < this.Count; i++)
                {
                    count++;
                    this[i].DisplayIndex = count;
                }
            }
        }

        public event EventHandler RowVisiblityChanged;
        
        #region IHierarchicalList Members

        public int VisibleIndexOf(IActivityView view)
        {
            return view.DisplayIndex;
        }

        int IHierarchicalList.VisibleIndexOf(object view)
        {
            return this.VisibleIndexOf(view as IActivityView);
        }


        object IHierarchicalList.this[int i]
        {
            get
            {
                return this[i];
            }
        }

        #endregion 

        #region IUIUpdateable Members

        /// <summary>
        /// Runs only for the tag sent by RefreshDisplayIndexOfChildren; other tags are ignored.
        /// </summary>
        void IUIUpdateable.PartialUpdate(object tag)
        {
            if (tag.ToString().Equals("RefreshDisplayIndexOfChildren"))
                RefreshDisplayIndexOfChildrenPrivate();
        }

        void IUIUpdateable.TotalUpdate()
        {
        }

        #endregion
    }
}
