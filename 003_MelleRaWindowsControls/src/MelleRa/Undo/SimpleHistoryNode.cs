/*
 * Represents one state in a doubly linked undo history. Each node records the action that led into
 * it and the node it came from, plus the action and node that follow it, so moving back or forward
 * means following PreviousAction and PreviousNode or NextAction and NextNode.
 */
namespace MelleRa.Undo
{
    public class SimpleHistoryNode
    {
        /// <summary>
        /// Sets only the backward links; NextAction and NextNode stay null until they are assigned.
        /// </summary>
        public SimpleHistoryNode(IAction lastExistingAction,SimpleHistoryNode lastExistingState)
        {
            PreviousAction = lastExistingAction;
            PreviousNode = lastExistingState;
        }

        /// <summary>
        /// Leaves all four links null.
        /// </summary>
        public SimpleHistoryNode()
        {
        }

        private IAction previousAction;

        public IAction PreviousAction
        {
            get { return previousAction; }
            set { previousAction = value; }
        }

        /// <summary>
        /// Together with nextNode, this stays null for the newest state in the chain.
        /// </summary>
        private IAction nextAction;

        public IAction NextAction
        {
            get { return nextAction; }
            set { nextAction = value; }
        }

        private SimpleHistoryNode previousNode;

        public SimpleHistoryNode PreviousNode
        {
            get { return previousNode; }
            set { previousNode = value; }
        }

        private SimpleHistoryNode nextNode;

        public SimpleHistoryNode NextNode
        {
            get { return nextNode; }
            set { nextNode = value; }
        }
    }
    

   
}
