namespace MelleRa.Undo
{
    /// <summary>
    /// Base of the undoable actions. Execute may be called again after UnExecute (redo).
    /// </summary>
    public abstract class AbstractAction : IAction
    {
        protected AbstractAction()
        {
        }

        /// <summary>
        /// Display name of the action in the history.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        public void Execute()
        {
            ExecuteCore();
        }

        public void UnExecute()
        {
            UnExecuteCore();
        }

        protected abstract void ExecuteCore();

        protected abstract void UnExecuteCore();
    }
}
