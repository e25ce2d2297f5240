/*
 * Undoable Gantt editing actions built on MelleRa.Undo.AbstractAction: moving a block of rows,
 * expanding or collapsing a row, and inserting, deleting and adding activities. Each action
 * records activity IDs and row indexes in its constructor, applies the edit in ExecuteCore and
 * reverses it in UnExecuteCore. Each action finds views again through GanttControl at each call
 * rather than keeping them. Insert, delete and add keep the bound task object so it can be
 * reinserted, and their removals also take the task out of the control's ItemsSource list.
 * InsertAction and DeleteAction use each other's static DeleteCommon and InsertAsChildCommon
 * helpers for their undo paths.
 */
using System.Collections.Generic;
using System.Diagnostics;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;
using System;
namespace MelleRa.Windows.Controls.Gantt
{
    #region Move Actions

    /// <summary>
    /// Moves a contiguous block of toMoveCount rows starting at selTopIndex so it lands below row
    /// toMoveDest, counted before the move. Undo moves it back, restores each row's cached indent
    /// level and reapplies the affected dependencies. Subclasses pick the destination through
    /// GetBeforeMoveDest and can refuse it through CanMoveToDest.
    /// </summary>
    public abstract class MoveSelectedItemsBase : AffectedDependenciesTrackingAction
    {
        /// <summary>
        /// Row indexes of the selected items at construction; undo reselects exactly these rows.
        /// </summary>
        List<int> _selIndices = new List<int>();
        /// <summary>
        /// Top row of the moved block; -1 marks a refused action and makes both ExecuteCore and
        /// UnExecuteCore do nothing.
        /// </summary>
        int selTopIndex = 0;
        int toMoveCount = 1;
        /// <summary>
        /// Row below which the block is inserted, counted before the move; -1 puts the block at row
        /// 0.
        /// </summary>
        int toMoveDest = -1;
        /// <summary>
        /// Indent level of each moved row keyed by activity ID, captured before the move so undo
        /// can put every row back at its old depth.
        /// </summary>
        Dictionary<int, int> _idlByActId = new Dictionary<int, int>();

        /// <summary>
        /// Returns the destination row for the gesture, given the block's top row and its size.
        /// </summary>
        public abstract int GetBeforeMoveDest(int selTopIndex, int moveCount);

        public abstract bool CanMoveToDest(int selTopIndex, int moveDest);

        public MoveSelectedItemsBase(GanttControl gc)
            : base(gc)
        {
            // Only a selection of activity rows can be moved; any other selection throws.
            if (GC.GanttTable.SelectedItem is IActivityView)
            {
                //presmove part
                int minSelIndex = int.MaxValue;
                int index;
                foreach (IActivityView iav in GC.GanttTable.SelectedItems)
                {
                    index = GC.GanttTable.IndexOf(iav);
                    _selIndices.Add(index);
                    if (index < minSelIndex)
                        minSelIndex = index;
                }
                // The block is taken to start at the topmost selected row and to span
                // SelectedItems.Count rows from there.
                selTopIndex = minSelIndex;

                int moveCount = GC.GanttTable.SelectedItems.Count;
                GC.GanttTable.OnBeforeDragStart(selTopIndex, moveCount);
                // Read again after OnBeforeDragStart, so the count used for the move is the
                // selection size after that call.
                toMoveCount = GC.GanttTable.SelectedItems.Count;
                // Example: a two-row block at row 3 gets destination 1 when moving up and 5 when
                // moving down.
                toMoveDest = GetBeforeMoveDest(selTopIndex, toMoveCount);

                //if dest index is OK, set up the move indexes and cache the initial indent levels
                if (CanMoveToDest(selTopIndex, toMoveDest))
                {
                    CommonInit();
                }
                else
                    selTopIndex = -1;//don't move
            }
            else
                throw new System.Exception("This Move Action cannot be created when there are no selected items in the gantt.");
        }
        /// <summary>
        /// Caches the indent level of every row in the block; it needs selTopIndex and toMoveCount
        /// set and must run before any move.
        /// </summary>
        void CommonInit()
        {
            for (int i = selTopIndex; i < selTopIndex + toMoveCount; i++)
            {
                IActivityView iav = GC.ActivityViews[i];
                _idlByActId[iav.Activity.ID] = iav.IndentLevel;
            }
        }
        /// <summary>
        /// Builds a move from explicit row numbers, as MoveRowsAction does, so GetBeforeMoveDest
        /// and CanMoveToDest are not consulted.
        /// </summary>
        public MoveSelectedItemsBase(GanttControl gc,
                                            int start, int count,
                                            int dest)
            : base(gc)
        {
            // A destination from start - 1 to start + count - 1 would leave the block where it is
            // or put it inside itself. Example: start 4, count 2 rejects destinations 3, 4 and 5.
            if (dest >= start - 1 && dest < start + count)
                throw new System.Exception("MoveSelectedItemsBase constructor called with invalid destination index.");

            // The selection is still recorded so undo can restore it, even though the moved rows
            // come from start and count.
            foreach (IActivityView iav in GC.GanttTable.SelectedItems)
            {
                int index = GC.GanttTable.IndexOf(iav);
                _selIndices.Add(index);
            }

            selTopIndex = start;
            toMoveCount = count;
            toMoveDest = dest;
            CommonInit();
        }

        /// <summary>
        /// Dependencies are cached before MoveRows so that, after the rows move, the base class can
        /// record which of them the move affected. The moved rows end up selected at their new
        /// positions.
        /// </summary>
        protected override void ExecuteCore()
        {
            if (selTopIndex == -1)
                return;

            CacheDependencies();
            GC.GanttTable.SelectedItems.Clear();

            int beforeMoveBeginRow, beforeMoveEndRow;
            GC.GanttTable.MoveRows(selTopIndex, toMoveCount, toMoveDest, null, out beforeMoveBeginRow, out beforeMoveEndRow);
            TrackAffectedDependenciesFromCache();

            // New top row of the block, from the same rule UnExecuteCore uses to find it.
            int dest = GetAfterMoveDest();
            for (int i = 0; i < toMoveCount; i++)
            {
                GC.GanttTable.SelectedItems.Add(GC.ActivityViews[dest + i]);
            }
        }

        /// <summary>
        /// Moves the block from its current top back to its original position and restores
        /// indentation before reapplying dependencies. It then reselects the original selection by
        /// row index.
        /// </summary>
        protected override void UnExecuteCore()
        {
            if (selTopIndex == -1)
                return;

            GC.GanttTable.SelectedItems.Clear();
            int moveBeginRow = GetAfterMoveDest();
            int beforeMoveBeginRow, beforeMoveEndRow;
            // GetUndoDest gives the original position in the same "insert below this row" form
            // that MoveRows takes.
            GC.GanttTable.MoveRows(moveBeginRow, toMoveCount, GetUndoDest(moveBeginRow, toMoveCount), null, out beforeMoveBeginRow, out beforeMoveEndRow);
            // Rows back at their original indexes are compared by activity ID with the cached
            // indent levels; any difference is undone through AdjustIndent.
            for (int i = selTopIndex; i < selTopIndex + toMoveCount; i++)
            {
                IActivityView iav = GC.ActivityViews[i];
                int cachedIdl = _idlByActId[iav.Activity.ID];
                if (cachedIdl != iav.IndentLevel)
                    AdjustIndent(iav, cachedIdl);
            }
            ReapplyAffectedActivityDependencies();

            foreach (int index in _selIndices)
            {
                int i = index;
                GC.GanttTable.SelectedItems.Add(GC.ActivityViews[i]);
            }
        }

        /// <summary>
        /// Calls Outdent or Indent once per level of difference. Example: cached level 1 and
        /// current level 3 give times -2, so Outdent runs twice.
        /// </summary>
        private void AdjustIndent(IActivityView actView, int oldIndent)
    {
        int times = oldIndent - actView.IndentLevel;
        while (times < 0)
        {
            times++;
            GC.Outdent(actView);
        }

        while (times > 0)
        {
            times--;
            GC.Indent(actView);
        }
    }

        /// <summary>
        /// Converts the before-move destination into the block's new top row. When moving down,
        /// removing the block above the target shifts it up by count - 1. Example: top 2, count 2,
        /// destination 5 gives 4; moving up to destination 0 gives 1.
        /// </summary>
        public int GetAfterMoveDest()
        {
            if (toMoveDest > selTopIndex)
                return toMoveDest - toMoveCount + 1;
            else
                return toMoveDest + 1;
        }

        /// <summary>
        /// Destination that returns the block to selTopIndex. If it moved down, insert below
        /// selTopIndex - 1. If it moved up, the rows it passed shifted down, so insert below
        /// selTopIndex + count - 1. Example: top 3, count 2, destination 1 leaves it at row 2; the
        /// undo destination 4 gives a new top of 4 - 2 + 1 = 3.
        /// </summary>
        public int GetUndoDest(int selTop, int count)
        {
            if (selTopIndex < toMoveDest)
                return selTopIndex - 1;
            else
                return selTopIndex + count - 1;
        }
    }
    public class MoveSelectedItemsUpAction : MoveSelectedItemsBase
    {
        public MoveSelectedItemsUpAction(GanttControl gc)
            : base(gc)
        {
            this.Name = String.Format("Moved selected items up.");
        }

        /// <summary>
        /// A destination two rows above the top puts the block one row higher. Example: top 3 gives
        /// 1 and the block ends at row 2; top 1 gives -1 and the block ends at row 0.
        /// </summary>
        public override int GetBeforeMoveDest(int selTopIndex, int moveCount)
        {
            return selTopIndex - 2;
        }

        public override bool CanMoveToDest(int selTopIndex, int moveDest)
        {
            // The block can move up unless it already starts at row 0.
            if (selTopIndex > 0)
                return true;
            return false;
        }
    }
    public class MoveRowsAction : MoveSelectedItemsBase
    {
        public MoveRowsAction(GanttControl gc, int start, int count, int end)
            : base(gc, start, count, end)
        {
            this.Name = string.Format("Moved rows from index {0}, count: {1}, to index {2}", start, count, end);
        }

        /// <summary>
        /// MoveRowsAction passes its destination to the explicit base constructor, which does not
        /// call this method.
        /// </summary>
        public override int GetBeforeMoveDest(int selTopIndex, int moveCount)
        {
            throw new NotSupportedException();
        }

        public override bool CanMoveToDest(int selTopIndex, int moveDest)
        {
            return true;
        }
    }
    public class MoveSelectedItemsDownAction : MoveSelectedItemsBase
    {
        public MoveSelectedItemsDownAction(GanttControl gc)
            : base(gc)
        {
            Name = String.Format("Moved Selected Items down");
        }

        /// <summary>
        /// The row just below the block is the destination, so the block ends one row lower.
        /// Example: top 3, count 2 gives 5, and the new top is 4.
        /// </summary>
        public override int GetBeforeMoveDest(int selTopIndex, int moveCount)
        {
            return selTopIndex + moveCount;
        }

        public override bool CanMoveToDest(int selTopIndex, int moveDest)
        {
            // Refuses the move when the block already ends at the last row, because the
            // destination row would not exist.
            if (moveDest < GC.ActivityViews.Count)
                return true;
            return false;
        }
    }
    #endregion Move Actions

    /// <summary>
    /// Sets a row's IsExpanded to the requested value, and undo sets the opposite. The activity is
    /// stored by ID, its view is looked up again each time, and a missing view is skipped.
    /// </summary>
    public class ExpandCollapseActivityViewAction : MelleRa.Undo.AbstractAction
    {
        int actID;
        bool _expand;
        GanttControl uo;
        GanttControl GC
        {
            get { return uo; }
            set { uo = value; }
        }

        public ExpandCollapseActivityViewAction(GanttControl gc, IActivityView actView, bool expand)
        {
            this.GC = gc;
            actID = actView.Activity.ID;
            _expand = expand;

            if (!expand)
            {
                Name = String.Format("Activity \"{0}\" collapsed", actView.Activity.ActivityName);
            }
            else
            {
                Name = String.Format("Activity \"{0}\" expanded", actView.Activity.ActivityName);
            }
        }

        protected override void ExecuteCore()
        {
            IActivity act = GC.Model[actID];
            IActivityView iav = GC.ActivityViews[act];
            if (iav != null)
                iav.IsExpanded = _expand;
        }

        protected override void UnExecuteCore()
        {
            IActivity act = GC.Model[actID];
            IActivityView iav = GC.ActivityViews[act];
            if (iav != null)
                iav.IsExpanded = !_expand;
        }
    }

    /// <summary>
    /// Inserts a new activity for a task object, either as a child of a base activity or as a
    /// sibling directly below it; undo deletes the inserted activity by ID.
    /// </summary>
    public class InsertAction : MelleRa.Undo.AbstractAction
    {
        object cachedTask;
        GanttControl ganttControl;
        int basedOnActivityId;
        int insertedActivityID;
        /// <summary>
        /// End time of the base activity before it received its first child; DateTime.MinValue
        /// means nothing has to be restored on undo.
        /// </summary>
        DateTime parentEndBeforeInsertAsChild = DateTime.MinValue;
        bool asChild;

        public InsertAction(GanttControl gc, IActivityView activityView, object newTask, bool asChild)
        {
            this.asChild = asChild;
            this.basedOnActivityId = activityView.Activity.ID;
            cachedTask = newTask;
            ganttControl = gc;
            Name = string.Format("Inserted new Activity based on \"{0}\"", activityView.Activity.ActivityName);
        }

        protected override void ExecuteCore()
        {
            IActivityView iav = ganttControl.ActivityViews[ganttControl.Model[basedOnActivityId]];
            // Reset on every execute so a redo does not reuse a value from an earlier run.
            parentEndBeforeInsertAsChild = DateTime.MinValue;
            if (asChild)
            {
                // The end time is saved only when the base activity is a leaf that is about to get
                // a child.
                if (!iav.IsParent)
                    parentEndBeforeInsertAsChild = iav.Activity.EndTime;

                insertedActivityID = InsertAsChildCommon(ganttControl, basedOnActivityId, cachedTask);
            }
            else
            {
                IActivity newAct = ganttControl.InsertNewItemAsSiblingBelow(cachedTask, ganttControl.ActivityViews.IndexOf(iav), true);
                insertedActivityID = newAct.ID;
            }
        }

        /// <summary>
        /// Inserts a task as a child under the parent's row, then outdents the new row until its
        /// Parent is exactly the requested activity, covering an insertion at a deeper level.
        /// Returns the new activity's ID. A parentID of -1 means no parent, so the loop runs until
        /// Parent is null.
        /// </summary>
        public static int InsertAsChildCommon(GanttControl gc, int parentID, object newTask)
        {
            IActivity parentAct = null;
            if (parentID != -1)
                parentAct = gc.Model[parentID];
            IActivityView parentView = gc.ActivityViews[parentAct];
            IActivity newAct = gc.InsertNewItemAsChildOf(newTask, gc.ActivityViews.IndexOf(parentView), true);
            IActivityView actView = gc.ActivityViews[newAct];
            int result = actView.Activity.ID;
            while (newAct.Parent != parentAct)
            {
                gc.Outdent(actView);
            }
            return result;
        }

        /// <summary>
        /// Deletes the inserted activity and its task. It then puts back the base activity's saved
        /// end time, if the base activity is a leaf again and the time changed.
        /// </summary>
        protected override void UnExecuteCore()
        {
            DeleteAction.DeleteCommon(ganttControl, insertedActivityID);
            if (parentEndBeforeInsertAsChild != DateTime.MinValue)
            {
                IActivityView iav = ganttControl.ActivityViews[ganttControl.Model[basedOnActivityId]];
                if (!iav.IsParent && iav.Activity.EndTime != parentEndBeforeInsertAsChild)
                    iav.Activity.EndTime = parentEndBeforeInsertAsChild;
            }
        }
    }

    /// <summary>
    /// Deletes a childless activity and its bound task from ItemsSource. Undo reinserts the task at
    /// the same position under the same parent and restores the predecessor strings of the activity
    /// and its successors.
    /// </summary>
    public class DeleteAction : MelleRa.Undo.AbstractAction
    {
        GanttControl ganttControl;
        int removedActivityId;
        int parentID = -1;
        int childIndex;
        object cachedTask;
        /// <summary>
        /// PredecessorIndexString by activity ID for the deleted activity and each of its
        /// successors, captured before deletion so undo can rebuild the links.
        /// </summary>
        Dictionary<int, string> _predByID = new Dictionary<int, string>();

        public DeleteAction(GanttControl gc, IActivity activity)
        {
            if (!(gc.ItemsSource is System.Collections.IList))
                throw new System.Exception("The GanttControl's ItemsSource should be an IList so that the bound task object can be deleted/added on redo/undo.");
            this.removedActivityId = activity.ID;
            ganttControl = gc;

            // The activity must be a DataBoundActivity; its DataSource task is what undo
            // reinserts.
            cachedTask = ((DataBoundActivity)activity).DataSource;

            // Only leaf activities can be deleted; a parent throws.
            if (activity.ChildActivities.Count > 0)
                throw new System.Exception("All child activities must be deleted before deleting the parent.");

            IList<IActivityDependency> depj = gc.Model.Dependencies.GetSuccessors(activity);
            _predByID[activity.ID] = activity.PredecessorIndexString;
            foreach (IActivityDependency ad in depj)
            {
                _predByID[ad.ToActivity.ID] = ad.ToActivity.PredecessorIndexString;
            }

            // The position is remembered as the index among the parent's children, or among the
            // model's top-level activities when there is no parent, in which case parentID stays
            // -1.
            if (activity.Parent != null)
            {
                parentID = activity.Parent.ID;
                childIndex = activity.Parent.ChildActivities.IndexOf(activity);
            }
            else
                childIndex = gc.Model.Activities.IndexOf(activity);
            Name = string.Format("Deleted Activity \"{0}\"", activity.ActivityName);
        }

        protected override void ExecuteCore()
        {
            DeleteCommon(ganttControl, removedActivityId);
        }

        /// <summary>
        /// Removes the activity from the control, then removes the bound task of the first removed
        /// activity from the ItemsSource list. The constructors check that ItemsSource is a list.
        /// </summary>
        public static void DeleteCommon(GanttControl gc, int toRemoveId)
        {
            IList<IActivity> removedActs = gc.RemoveActivity(toRemoveId);
            System.Collections.IList dataSourceColl = gc.ItemsSource as System.Collections.IList;
            dataSourceColl.Remove(((DataBoundActivity)removedActs[0]).DataSource);
        }

        /// <summary>
        /// Rebuilds the activity at childIndex under a parent: as the last child, as the first
        /// child by inserting and then moving, or as a sibling below the previous sibling. At top
        /// level, index 0 is added and moved to row 0.
        /// </summary>
        protected override void UnExecuteCore()
        {
            IActivity parentAct = null;
            if (parentID != -1)
                parentAct = ganttControl.Model[parentID];

            IActivity oldPreviousSibling = null;
            if (parentAct != null)
            {
                IActivityView parentView = ganttControl.ActivityViews[parentAct];
                // A childIndex equal to the current child count means the deleted activity was the
                // last child.
                if (childIndex == parentAct.ChildActivities.Count)
                {
                    // at the end
                    InsertAction.InsertAsChildCommon(ganttControl, parentID, cachedTask);
                }
                else if (childIndex == 0)
                {
                    // at the beginning, so insert and then move up above parent
                    int newId = InsertAction.InsertAsChildCommon(ganttControl, parentID, cachedTask);
                    IActivityView iavNew = ganttControl.ActivityViews[ganttControl.Model[newId]];
                    int parentRow = ganttControl.GanttTable.IndexOf(parentView);
                    int newRow = ganttControl.GanttTable.IndexOf(iavNew);
                    int beforeMoveBeginRow, beforeMoveEndRow;
                    // Moving the new row to destination parentRow inserts it right below the
                    // parent row, making it the first child.
                    ganttControl.GanttTable.MoveRows(newRow, 1, parentRow, parentView, out beforeMoveBeginRow, out beforeMoveEndRow);
                }
                else
                {
                    // not at end or beginning, so insert below sibling
                    oldPreviousSibling = parentView.Activity.ChildActivities[childIndex - 1];
                }
            }
            else
            {
                if (childIndex == 0)
                {
                    IActivity iNew = ganttControl.AddNewItem(cachedTask);
                    int newId = iNew.ID;
                    IActivityView iavNew = ganttControl.ActivityViews[ganttControl.Model[newId]];
                    int newRow = ganttControl.GanttTable.IndexOf(iavNew);
                    int beforeMoveBeginRow, beforeMoveEndRow;
                    // Destination -1 moves the new top-level row to row 0.
                    ganttControl.GanttTable.MoveRows(newRow, 1, -1, null, out beforeMoveBeginRow, out beforeMoveEndRow);
                }
                else
                    oldPreviousSibling = ganttControl.Model.Activities[childIndex - 1];
            }

            // Handles every case with a previous sibling, including a top-level activity that was
            // not first.
            if (oldPreviousSibling != null)
            {
                IActivityView old_prev_sibling_view = ganttControl.ActivityViews[oldPreviousSibling];
                ganttControl.InsertNewItemAsSiblingBelow(cachedTask, ganttControl.ActivityViews.IndexOf(old_prev_sibling_view), true);
            }

            // Reapplies each saved predecessor string through UpdateActivityDependency with no add
            // scenario.
            foreach (int key in _predByID.Keys)
            {
                int iD = key;
                IActivity ivi = ganttControl.Model[iD];
                GanttActivityView.UpdateActivityDependency(
                    ganttControl.Model, ivi, _predByID[iD], NewDependencyAddScenarioType.None);
        }
    }
    }

    /// <summary>
    /// Appends a new activity for a task object. Undo removes the activity and its task from the
    /// ItemsSource list, and redo calls AddNewItem again with the same task.
    /// </summary>
    public class AddAction : MelleRa.Undo.AbstractAction
    {
        GanttControl gc;
        object newtask;
        int newActivityID;

        public AddAction(GanttControl gc, object newtask)
        {
            this.newtask = newtask;
            this.gc = gc;
            if (!(gc.ItemsSource is System.Collections.IList))
                throw new System.Exception("The GanttControl's ItemsSource should be an IList so that the bound task object can be added/deleted on redo/undo.");

            Name = string.Format("Added new task.");
        }

        protected override void ExecuteCore()
        {
            // The new ID is stored on each execute because undo needs it to find the activity.
            IActivity act = gc.AddNewItem(newtask);
            newActivityID = act.ID;
        }

        protected override void UnExecuteCore()
        {
            IList<IActivity> removedActs = gc.RemoveActivity(newActivityID);
            System.Collections.IList dataSourceColl = gc.ItemsSource as System.Collections.IList;
            dataSourceColl.Remove(((DataBoundActivity)removedActs[0]).DataSource);
        }
    }
}
