using System;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Event args containing the selected row range when a drag operation starts
    /// </summary>
    public class SelectedRowsStartDragEventArgs : EventArgs
    {
        int _topSelectedIndex;
        int _count;
        /// <summary>
        /// Gets the top selected index
        /// </summary>
        public int TopSelectedIndex { get { return _topSelectedIndex; } internal set { _topSelectedIndex = value; } }

        /// <summary>
        /// Gets the count of selected items
        /// </summary>
        public int Count { get { return _count; } internal set { _count = value; } }
    }

	/// <summary>
	/// Event args containing the DragOverRowIndex while selected rows are dragged
	/// </summary>
	public class SelectedRowsDragEventArgs : System.ComponentModel.CancelEventArgs 
	{
		/// <summary>
		/// All values are fixed at construction, except DragOverItem, which the assembly may set
		/// later through its internal setter.
		/// </summary>
		int _dragOverRowIndex;
		object _dragOverItem;
		bool _dropAsChildren;

		/// <summary>
		/// Gets current DragOverRowIndex
		/// </summary>
		public int DragOverRowIndex	{ get{ return _dragOverRowIndex; } 	private set { _dragOverRowIndex=value; }}

		/// <summary>
		/// Gets the Model.IActivity item at DragOverRowIndex.
		/// </summary>
		public object DragOverItem { get { return _dragOverItem; } internal set { _dragOverItem = value; } }

		/// <summary>
		/// true if the Drop operation would result in the row being added as children.
		/// </summary>
		public bool DropAsChildren { get { return _dropAsChildren; } private set { _dropAsChildren = value; } }

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectedRowsDragEventArgs"/> class.
		/// </summary>
		/// <param name="dragOverRow">The drag over row.</param>
		/// <param name="dropAsChildren">if set to <c>true</c> [drop as children].</param>
		/// <param name="dragOverItem">The drag over item.</param>
		public SelectedRowsDragEventArgs(int dragOverRow, bool dropAsChildren, object dragOverItem)
		{
			// Values come straight from the caller. The index is not checked against the row
			// count.
			DragOverRowIndex = dragOverRow;
			DropAsChildren = dropAsChildren;
			DragOverItem = dragOverItem;
		}
	}

	/// <summary>
	/// Event args containing the DropIndex when DropRowRange event is fired
	/// </summary>
	public class SelectedRowsDropEventArgs : System.ComponentModel.CancelEventArgs
	{
		/// <summary>
		/// DestinationIndex counts rows in the flattened view, which holds the top-level rows plus
		/// the children of expanded nodes. So it changes when nodes are collapsed or expanded.
		/// </summary>
		int _topSelectedIndex;
		int _count;
		int _destinationIndex;
		bool _dropAsChildren;
		object _destinationItem;

		/// <summary>
		/// Gets the top selected index
		/// </summary>
		public int			TopSelectedIndex	{ get { return _topSelectedIndex; } private set { _topSelectedIndex=value; } }

		/// <summary>
		/// Gets the count of selected items
		/// </summary>
		public int			Count				{ get { return _count; } private set { _count=value; } }

		/// <summary>
		/// Gets the suggested index for moving selected rows to. The index refers to the flattened view of the table (top level and the child of all expanded nodes).
		/// </summary>
		public int			DestinationIndex	{ get { return _destinationIndex; } private set { _destinationIndex=value; } }

		/// <summary>
		/// Gets true if the drop operation should be commited by adding selected rows as children of the drop target
		/// </summary>
		public bool			DropAsChildren		{ get{ return _dropAsChildren; }private set { _dropAsChildren=value; }}

		/// <summary>
		/// Gets the destination item.
		/// </summary>
		public object DestinationItem { get { return _destinationItem; } internal set { _destinationItem = value; } }

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectedRowsDropEventArgs"/> class.
		/// </summary>
		/// <param name="topSelIndex">Top of the index of the sel.</param>
		/// <param name="count">The count.</param>
		/// <param name="destIndex">Index of the dest.</param>
		/// <param name="dropAsChildren">if set to <c>true</c> [drop as children].</param>
		/// <param name="destiantionItem">The destiantion item.</param>
		public SelectedRowsDropEventArgs(int topSelIndex, int count, int destIndex, bool dropAsChildren, object destiantionItem)
		{
			// Stored as given, with no checks. Handlers may set Cancel to stop the drop.
			TopSelectedIndex = topSelIndex;
			Count = count;
			DestinationIndex = destIndex;
			DropAsChildren = dropAsChildren;
			DestinationItem = destiantionItem;
		}
	}
}
