/*
 * Carries the items dropped in a row drag-and-drop to handlers; the constructor stores the list
 * reference it is given.
 */
using System;
using System.Collections.Generic;
namespace MelleRa.Windows.Controls.Gantt
{
	public class SelectedRowsDroppedEventArgs : EventArgs
	{
		List<Object> _droppedItems;
		public List<Object> DroppedItems { get { return _droppedItems; } set { _droppedItems = value; } }

		public SelectedRowsDroppedEventArgs(List<Object> droppeddItems)
		{
			this.DroppedItems = droppeddItems;
		}

	}

}
