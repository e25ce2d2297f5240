/*
 * Undoable edits for a Gantt control. Each action records what it needs when it is constructed,
 * mostly activity IDs plus old and new values, then applies the change in ExecuteCore and reverts
 * it in UnExecuteCore. Most actions look the activity up through the model by ID on every run
 * instead of keeping the object. Actions derived from IgnoreFirstAbstractAction can skip their
 * first execution, so a change the control has already made can be recorded with only later runs
 * applying it. Indent and outdent actions snapshot every activity's predecessor string before the
 * structural change, note which ones changed, and write those old strings back on undo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleRa.Undo;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt
{
    public class GanttControlActionManager : ActionManager
    {
        /// <summary>
        /// Internal constructor, so only code in the same assembly can create this manager.
        /// </summary>
        internal GanttControlActionManager()
            : base()
        {
        }
    }

    public abstract class IgnoreFirstAbstractAction : AbstractAction
    {
        /// <summary>
        /// Counts every ExecuteCore call over the action's lifetime, so only the very first call
        /// can be skipped and later calls always reach OnExecuteCore.
        /// </summary>
        private int callCount = 0;
        public IgnoreFirstAbstractAction(bool ignoreFirst) 
        {
            IgnoreFirst = ignoreFirst;
        }
        /// <summary>
        /// Subclasses put their change here instead of overriding ExecuteCore, which keeps the
        /// first-call skip in one place.
        /// </summary>
        protected abstract void OnExecuteCore();
        protected override void ExecuteCore()
        {
            callCount++;
            // With ignoreFirst true, the first ExecuteCore raises callCount to 1 and returns
            // without a change, and the second call (count 2) applies it; with false, every call
            // applies it.
            if (IgnoreFirst && callCount == 1)
                return;
            OnExecuteCore();
        }
        public bool IgnoreFirst
        {
            get;
            private set;
        }
    }

    public abstract class SetTimeActionBase : IgnoreFirstAbstractAction
    {
        /// <summary>
        /// Only the activity's ID is kept, so GetActivity re-resolves it through GC.Model on each
        /// execute and undo; the old times are passed in explicitly so the caller decides which
        /// values undo restores.
        /// </summary>
        public SetTimeActionBase( GanttControl gc, IActivity activity, DateTime newTime, DateTime oldPrefStartTime, DateTime oldTime, bool ignoreFirst)
            : base(ignoreFirst)
        {
            GC = gc;
            ActivityID = activity.ID;
            NewTime = newTime;
            OldPrefTime = oldPrefStartTime;
            OldTime = oldTime;
        }
        protected IActivity GetActivity()
        {
            // Subclasses use the result without a null check, so the ID must still exist in the
            // model when the action runs.
            return GC.Model[ActivityID];
        }
        protected int ActivityID { get; private set; }
        protected DateTime NewTime { get; private set; }
        protected GanttControl GC { get; private set; }
        protected DateTime OldTime { get; private set; }
        protected DateTime OldPrefTime { get; private set; }
    }

    public class SetStartTimeAction : SetTimeActionBase
    {
        public SetStartTimeAction(GanttControl gc, IActivity activity, DateTime newStartTime, DateTime oldPrefStartTime, DateTime oldStartTime, bool ignoreFirst)
            : base(gc, activity, newStartTime, oldPrefStartTime, oldStartTime, ignoreFirst)
        {
            Name = string.Format("Set StartTime on Task: \"{0}\"", activity.ActivityName);
        }
        /// <summary>
        /// Reads the activity's current PreferredStartTime and StartTime as the undo values, so it
        /// must be called before the activity is modified.
        /// </summary>
        public SetStartTimeAction(GanttControl gc, IActivity activity, DateTime newStartTime, bool ignoreFirst)
            :this(gc, activity, newStartTime, activity.PreferredStartTime, activity.StartTime, ignoreFirst)
        {
        }
        protected override void OnExecuteCore()
        {
            IActivity act = GetActivity();
            // Execute sets both the preferred and the actual start to the same time, while undo
            // restores them separately because they may have differed.
            act.PreferredStartTime = NewTime;
            act.StartTime = NewTime;
            // The event carries the time just applied; undo raises the same change type with the
            // old start time.
            GC.RaiseActivityTimeChanged(act, ActivityTimeChangeType.StartTimeChanged, NewTime);
        }
        protected override void UnExecuteCore()
        {
            IActivity act = GetActivity();
            act.PreferredStartTime = OldPrefTime;
            act.StartTime = OldTime;
            GC.RaiseActivityTimeChanged(act, ActivityTimeChangeType.StartTimeChanged, OldTime);
        }
    }

    public class SetEndTimeAction : SetTimeActionBase
    {
        public SetEndTimeAction(GanttControl gc, IActivity activity, DateTime newEndTime, DateTime oldPrefStartTime, DateTime oldEndTime, bool ignoreFirst)
            : base(gc, activity, newEndTime, oldPrefStartTime, oldEndTime, ignoreFirst)
        {
            Name = string.Format("Set EndTime on Task: \"{0}\"", activity.ActivityName);
        }
        /// <summary>
        /// Captures the current PreferredStartTime and EndTime as the values undo will restore.
        /// </summary>
        public SetEndTimeAction(GanttControl gc, IActivity activity, DateTime newStartTime, bool ignoreFirst)
            : this(gc, activity, newStartTime, activity.PreferredStartTime, activity.EndTime, ignoreFirst)
        {
        }

        protected override void OnExecuteCore()
        {
            IActivity act = GetActivity();
            // Execute writes back the preferred start captured at construction rather than a new
            // one, so only EndTime differs between execute and undo.
            act.PreferredStartTime = OldPrefTime;
            act.EndTime = NewTime;
            GC.RaiseActivityTimeChanged(act, ActivityTimeChangeType.DurationResized, NewTime);
        }
        protected override void UnExecuteCore()
        {
            IActivity act = GetActivity();
            act.PreferredStartTime = OldPrefTime;
            act.EndTime = OldTime;
            GC.RaiseActivityTimeChanged(act, ActivityTimeChangeType.DurationResized, OldTime);
        }
    }

    /// <summary>
    /// Derives straight from AbstractAction, so there is no first-call skip and every execute sets
    /// the duration; the old duration is read at construction.
    /// </summary>
    public class SetDurationAction : AbstractAction
    {
        private TimeSpan _oldDuration, _newDuration;
        private GanttControl _gc;

        public SetDurationAction(GanttControl gc, IActivity activity, TimeSpan newDuration)
        {
            _gc = gc;
            ActivityID = activity.ID;
            _oldDuration = activity.Duration;
            _newDuration = newDuration;
            Name = string.Format("Set Duration on Task: \"{0}\"", activity.ActivityName);
        }

        protected override void ExecuteCore()
        {
            GetActivity().Duration = _newDuration;
        }
        protected override void UnExecuteCore()
        {
            GetActivity().Duration = _oldDuration;
        }
        protected IActivity GetActivity()
        {
            return _gc.Model[ActivityID];
        }
        protected int ActivityID { get; private set; }
    }

    public class CreateNewDependencyAction : IgnoreFirstAbstractAction
    {
        private IGanttModel _model;
        private int _fromActID, _toActID;

        public CreateNewDependencyAction(IGanttModel model, IActivity from, IActivity to, bool ignoreFirst)
            : base(ignoreFirst)
        {
            _model = model;
            _fromActID = from.ID;
            _toActID = to.ID;
            Name = string.Format("Create new Dependency from: \"{0}\" to: \"{1}\"", from.ActivityName, to.ActivityName);
        }

        protected override void OnExecuteCore()
        {
            // Both activities are resolved by ID at execute time, using the CreateNewDependency
            // overload without type or lag.
            _model.CreateNewDependency(_model[_fromActID], _model[_toActID]);
        }
        protected override void UnExecuteCore()
        {
            DeleteDependency(_model, _fromActID, _toActID);
        }

        /// <summary>
        /// Shared with DeleteDependencyAction: it searches the target activity's predecessor links
        /// for one coming from fromID and removes it; if no link matches, nothing changes.
        /// </summary>
        public static void DeleteDependency(IGanttModel model, int fromID, int toID)
        {
            IList<IActivityDependency> succ = model.Dependencies.GetPredecessors(model[toID]);
            foreach (IActivityDependency dep in succ)
            {
                if (dep.FromActivity.ID == fromID)
                {
                    model.Dependencies.Remove(dep);
                    // Returning right after Remove deletes at most one matching link and ends the
                    // loop over the list just modified.
                    return ;
                }
            }
        }

    }

    public class DeleteDependencyAction : IgnoreFirstAbstractAction
    {
        private IGanttModel _model;
        private int _fromActID, _toActID;
        private TimeSpan _lag;
        private DependencyType _type;
        /// <summary>
        /// Type and lag are captured so that undo recreates a dependency of the same kind and
        /// offset.
        /// </summary>
        public DeleteDependencyAction(IGanttModel model, IActivityDependency dep, bool ignoreFirst)
            : base(ignoreFirst)
        {
            _model = model;
            _fromActID = dep.FromActivity.ID;
            _toActID = dep.ToActivity.ID;
            _lag = dep.Lag;
            _type = dep.Type;
        }

        protected override void OnExecuteCore()
        {
            CreateNewDependencyAction.DeleteDependency(_model, _fromActID, _toActID);
        }
        protected override void UnExecuteCore()
        {
            // Undo asks the model to create a new dependency rather than re-adding the removed
            // object.
            _model.CreateNewDependency(_model[_fromActID], _model[_toActID], _type, _lag);
        }
    }

    public class SetProgressValueAction : IgnoreFirstAbstractAction
    {
        /// <summary>
        /// Unlike the ID-based actions, this holds the activity object itself; the old progress is
        /// read at construction.
        /// </summary>
        private IActivity _act;
        private double _oldPP, _newPP;
        public SetProgressValueAction(IActivity act, double newPP, bool ignoreFirst)
            : base(ignoreFirst)
        {
            _act = act;
            _oldPP = act.ProgressPercent;
            _newPP = newPP;
            Name = string.Format("Change Progress on Task: \"{0}\"", act.ActivityName);
        }
        protected override void OnExecuteCore()
        {
            _act.ProgressPercent = _newPP;
        }
        protected override void UnExecuteCore()
        {
            _act.ProgressPercent = _oldPP;
        }
    }

    public class GenericCellChangeActionInGrid : IgnoreFirstAbstractAction
    {
        /// <summary>
        /// Target of the property write; subclasses pass null here and override Source instead.
        /// </summary>
        object source;
        string propName;
        public GenericCellChangeActionInGrid(object source, string propName, object oldValue, object newValue, bool ignoreFirst)
            : base(ignoreFirst)
        {
            this.source = source;
            _newValue = newValue;
            _oldValue = oldValue;
            this.propName = propName;
            Name = string.Format("Changed property \"{0}\" in grid", propName);
        }

        /// <summary>
        /// Virtual so subclasses can resolve the target object fresh on each execute and undo.
        /// </summary>
        protected virtual object Source
        {
            get
            {
                return source;
            }
        }

        public string PropName
        {
            get
            {
                return propName;
            }
        }

        public object OldValue
        {
            get
            {
                return _oldValue;
            }
        }

        public object NewValue
        {
            get
            {
                return _newValue;
            }
        }

        protected override void OnExecuteCore()
        {
            // Execute and undo both write propName on Source through
            // CellChangeInfo.SetNestedPropValue, differing only in the value.
            CellChangeInfo.SetNestedPropValue(Source, propName, _newValue);
        }
        protected override void UnExecuteCore()
        {
            CellChangeInfo.SetNestedPropValue(Source, propName, _oldValue);
        }

        private object _oldValue;
        private object _newValue;

    }

    public class GenericActivityChangeActionInGrid: GenericCellChangeActionInGrid
    {
        /// <summary>
        /// Passes null as the source because the overridden Source looks the activity up by ID each
        /// time.
        /// </summary>
        public GenericActivityChangeActionInGrid(IGanttModel model, int actID, string propName, object oldValue, object newValue, bool ignoreFirst)
            : base(null, propName, oldValue, newValue, ignoreFirst)
        {
            _model = model;            
            actId = actID;            
        }

        protected override object Source
        {
            get
            {
                return _model[actId];
            }
        }

        private IGanttModel _model;
        int actId;
    }

    public class GenericActivityViewChangeActionInGrid : GenericCellChangeActionInGrid
    {
        GanttControl _gc;
        IGanttModel _model;
        
        public GenericActivityViewChangeActionInGrid(GanttControl gc, IGanttModel model, int actID, string propName, object oldValue, object newValue, bool ignoreFirst)
            : base(null, propName, oldValue, newValue, ignoreFirst)
        {
            _model = model;
            actId = actID;
            _gc = gc;
        }

        protected override object Source
        {
            get
            {
                IActivity act = _model[actId];
                // Resolves the activity first, then its view through GC.ActivityViews, so the
                // change lands on the view object rather than the activity.
                return _gc.ActivityViews[act];
                
            }
        }
        int actId;
    }


    /// <summary>
    /// Callers on execute run CacheDependencies, then the structural change, then
    /// TrackAffectedDependenciesFromCache; on undo they revert the structure, then call
    /// ReapplyAffectedActivityDependencies.
    /// </summary>
    public abstract class AffectedDependenciesTrackingAction : AbstractAction
    {
        protected GanttControl GC
        {
            get;
            private set;
        }

        protected IGanttModel Model
        {
            get;
            private set;
        }

        protected Dictionary<int, string> AffectedActivityDependencies
        {
            get;
            private set;
        }


        public AffectedDependenciesTrackingAction(GanttControl gc)
        {
            GC = gc;
            Model = gc.Model;
            AffectedActivityDependencies = new Dictionary<int, string>();
            _actDeps = new Dictionary<int, string>();
        }
        protected void CacheDependencies()
        {
            AffectedActivityDependencies.Clear();

            IActivity act;
            // Save all the Dependency strings
            foreach (IActivity act1 in Model.AllActivities)
            {
                act = act1;
                // A null or empty predecessor string is cached as string.Empty.
                if (!String.IsNullOrEmpty(act.PredecessorIndexString))                
                     _actDeps[act.ID] = act.PredecessorIndexString;                
                else
                     _actDeps[act.ID] = string.Empty;
            }
        }

        protected void TrackAffectedDependenciesFromCache()
        {
            AffectedActivityDependencies.Clear();
            IActivity act;
            foreach (int actID in _actDeps.Keys)
            {
                act = Model[actID];
                if (!String.Equals(act.PredecessorIndexString, _actDeps[act.ID]))
                {
                    // The old, pre-change string is stored; for example, activity 5 cached as
                    // "2;3" and now "3" is recorded as {5: "2;3"}.
                    AffectedActivityDependencies[act.ID] = _actDeps[act.ID];
                }
            }
        }

        protected void ReapplyAffectedActivityDependencies()
        {
            IActivity act;
            foreach (int actID in AffectedActivityDependencies.Keys)
            {
                act = Model[actID];
                // Writes each saved string back through GanttActivityView.UpdateActivityDependency
                // with no add scenario.
                GanttActivityView.UpdateActivityDependency(Model, act, AffectedActivityDependencies[actID], NewDependencyAddScenarioType.None);
            }
            // Cleared afterwards, so a second undo without a new execute reapplies nothing.
            AffectedActivityDependencies.Clear();
        }

        /// <summary>
        /// Returns null when the model has no activity with that ID, and callers then do nothing.
        /// </summary>
        protected IActivityView GetActivityView(int actID)
        {
            IActivity activity = GC.Model[actID];
            if (activity == null)
                return null;
            return GC.ActivityViews[activity];
        }

        private Dictionary<int, string> _actDeps;
    }

    public abstract class IndentOutdentBase : AffectedDependenciesTrackingAction
    {
        public int ActivityID
        {
            get;
            private set;
        }

        public IndentOutdentBase(GanttControl gc, IActivity activity)
            : base(gc)
        {
            ActivityID = activity.ID;
        }
    }


    public class IndentAction : IndentOutdentBase
    {
        public IndentAction(GanttControl gc, IActivity activity)
            : base(gc,activity)
        {
            Name = string.Format("Indented task \"{0}\"", activity.ActivityName);
        }

        /// <summary>
        /// The would-be parent's start and effort before the indent, restored on undo only if that
        /// parent ends up with no children.
        /// </summary>
        protected DateTime oldParentStart = new DateTime() ;
        protected TimeSpan oldParentEffort = new TimeSpan();

        protected override void ExecuteCore()
        {
            IActivityView activityView = GetActivityView(ActivityID);
            if (activityView == null)
                return ;
            IActivity activity = activityView.Activity;

            int activityViewIndex = GC.ActivityViews.IndexOf(activityView);
            // A row at index 0 is left unchanged; otherwise GetParentableActivityView searches
            // from the previous row for a parent at this indent level, and finding none throws.
            if (activityViewIndex > 0)
            {
                IActivityView siblingView = GC.GetParentableActivityView(activityViewIndex - 1, activityView.IndentLevel);
                if (siblingView != null)
                {
                    // The snapshot must come before GC.Indent so it holds the pre-indent
                    // predecessor strings, and the comparison comes directly after.
                    CacheDependencies();
                    oldParentStart = siblingView.Activity.StartTime;
                    oldParentEffort = siblingView.Activity.Effort;                       
                    GC.Indent(activityView);
                    TrackAffectedDependenciesFromCache();
                }
                else
                {
                    throw new Exception("IndentAction called on an activity that cannot be indented. Use GanttControl.CanIndent to check first.");
                }
            }
        }
        protected override void UnExecuteCore()
        {
            IActivityView activityView = GetActivityView(ActivityID);
            if (activityView == null)
                return ;
            IActivity activity = activityView.Activity;
            // The parent is read before Outdent, because outdenting changes it.
            IActivity oldParent = activity.Parent;
            GC.Outdent(activityView);

            ReapplyAffectedActivityDependencies();

            // A parent left with no children returns to the start and effort it had before it
            // gained this child.
            if (oldParent != null && oldParent.ChildActivities.Count == 0)
            {
                oldParent.StartTime = oldParentStart;
                oldParent.Effort =  oldParentEffort;  
            }
        }
    }

    public class OutdentAction : IndentOutdentBase
    {
        public OutdentAction(GanttControl gc, IActivity activity)
            : base(gc, activity)
        {
            Name = string.Format("Outdented Task: \"{0}\"", activity.ActivityName);
        }

        protected DateTime oldStart= new DateTime() ;
        protected TimeSpan oldEffort = new TimeSpan ();
        /// <summary>
        /// -1 means no later row at the same indent level was found.
        /// </summary>
        protected int originalNextSiblingId = -1;
        protected override void ExecuteCore()
        {
            IActivityView activityView = GetActivityView(ActivityID);
            if (activityView == null)
                return ;
            IActivity activity = activityView.Activity;

            // if the view is the parent-most View, it cannot be outdented....
            bool isParentMost = GC.ActivityViews[0] == activityView;
            int indentLevel = activityView.IndentLevel;
            // A level-0 activity, or the top row, is left unchanged and nothing is cached.
            if (!isParentMost && (indentLevel > 0))
            {
                CacheDependencies();
                // Save the start/effort time for restoring them later
                oldStart = activity.StartTime;
                oldEffort = activity.Effort;
                // save the ID of next sibling to restore indenting later.                
                originalNextSiblingId = -1;
                int srcIndex = GC.ActivityViews.IndexOf(activityView);
                // The scan does not stop at shallower rows; it takes the first later row whose
                // indent level equals this activity's.
                for (int i = srcIndex + 1; i < GC.ActivityViews.Count; i++)
                {
                    IActivityView av = GC.ActivityViews[i];
                    if (av.IndentLevel == activityView.IndentLevel)
                    {
                        originalNextSiblingId = av.Activity.ID;
                        break;
                    }
                }
                
                GC.Outdent(activityView);
                TrackAffectedDependenciesFromCache();
            }

        }

        protected override void UnExecuteCore()
        {
            IActivityView activityView = GetActivityView(ActivityID);
            if (activityView == null)
                return ;
            IActivity activity = activityView.Activity;

            IActivity oldParent = activity.Parent;

            // Indenting back first, so the level compared in the loops below is the restored one.
            GC.Indent(activityView);

            // To make the change as clean as possible, we need to also indent the 
            // next nodes to restore the indentation too......
            if (originalNextSiblingId != -1)
            {                      
                int origSiblingViewIndex = -1;
                // The search for the recorded sibling starts just after the activity's row after
                // re-indenting.
                int srcIndex = GC.ActivityViews.IndexOf(activityView);
                for (int i = srcIndex + 1; i < GC.ActivityViews.Count; i++)
                {
                    IActivityView av = GC.ActivityViews[i];
                    if (av.Activity.ID == originalNextSiblingId)
                    {
                        origSiblingViewIndex = i;
                        break;                                
                    }
                }

                // Restore the sibling as well
                originalNextSiblingId = -1;

                if (origSiblingViewIndex != -1)
                {
                    // Keeps each collected view's predecessor string from before its outdent, so
                    // it can be written back afterwards.
                    Dictionary<IActivityView, string> affectedNextSiblings = new Dictionary<IActivityView, string>();
                    // We have a sibling. Indent the subsequent sibling nodes...
                    for (int i = origSiblingViewIndex; i < GC.ActivityViews.Count;  i++)
                    {
                        IActivityView av = GC.ActivityViews[i];
                        // Example: with the activity at level 1 and later rows at levels 2, 3, 2,
                        // 1, the two level-2 rows are collected, the level-3 row is skipped, and
                        // the loop stops at the level-1 row.
                        if (av.IndentLevel <= activityView.IndentLevel)
                            break;
                        else if (av.IndentLevel == activityView.IndentLevel + 1)
                            affectedNextSiblings[av] = av.PredecessorIndexString;
                    }

                    // Outdents run only after the scan has finished, so the scan reads indent
                    // levels from before any of these outdents.
                    foreach (IActivityView av in affectedNextSiblings.Keys)
                        GC.Outdent(av);

                    foreach (IActivityView av in affectedNextSiblings.Keys)
                    {
                        // A string is reassigned only where the outdent changed it.
                        if (av.PredecessorIndexString != affectedNextSiblings[av])
                            av.PredecessorIndexString = affectedNextSiblings[av];
                    }
                }
            }
            // Next, the predecessor strings changed by the outdent are restored, and finally the
            // start and effort saved before it.
            ReapplyAffectedActivityDependencies();

            activityView.Activity.StartTime = oldStart;
            activityView.Activity.Effort = oldEffort;
        }
    }
    
}
