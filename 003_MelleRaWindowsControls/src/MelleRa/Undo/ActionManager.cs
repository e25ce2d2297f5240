namespace MelleRa.Undo
{
    /// <summary>
    /// Executes actions and, while EnableRecordingActions is set, keeps them in a SimpleHistoryNode
    /// chain for Undo and Redo.
    /// </summary>
    public class ActionManager
    {
        private SimpleHistoryNode currentState = new SimpleHistoryNode();

        public ActionManager()
        {
        }

        public bool EnableRecordingActions
        {
            get;
            set;
        }

        /// <summary>
        /// Always executes the action; records it only while recording is on. Recording drops
        /// whatever could still be redone.
        /// </summary>
        public void RecordAction(IAction action)
        {
            action.Execute();
            if (!EnableRecordingActions)
                return;
            SimpleHistoryNode newState = new SimpleHistoryNode(action, currentState);
            currentState.NextAction = action;
            currentState.NextNode = newState;
            currentState = newState;
        }

        public void Undo()
        {
            if (currentState.PreviousNode == null)
                return;
            currentState.PreviousAction.UnExecute();
            currentState = currentState.PreviousNode;
        }

        public void Redo()
        {
            if (currentState.NextNode == null)
                return;
            currentState.NextAction.Execute();
            currentState = currentState.NextNode;
        }
    }
}
