/*
 * Wraps a list of items as selectable entries for a checked list, each entry holding its item and
 * a change-notifying selection flag, and reads the selected items back out in list order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public class CheckedListBoxSourceList<T> : List<CheckedListItemSource>
    {
        private IList<T> _hdrs;
        public CheckedListBoxSourceList(IList<T> items, IList<T> selItems)
        {
            _hdrs = items;
            foreach (T t in _hdrs)
            {
                // A null selection list marks every item selected; otherwise an item starts
                // selected only if IndexOf finds it in selItems.
                this.Add(new CheckedListItemSource() { BoundObject = t, IsSelected = selItems == null || selItems.IndexOf(t) != -1 });             
            }
        }

        public List<T> SelectedItems
        {
            get
            {
                List<T> list = new List<T>();
                // Builds a new list on each read, casting each selected entry back to T.
                foreach (CheckedListItemSource item in this)
                    if (item.IsSelected)
                        list.Add((T)item.BoundObject);

                return list;
            }
        }
    }

    public class CheckedListItemSource : INotifyPropertyChanged
	{
		private bool _isSelected;

        public object BoundObject { get; set; }

		public bool IsSelected
		{
			get{return _isSelected;}

			set
			{
				// Raises PropertyChanged only when the value actually changes, so setting the same
				// value twice notifies once.
				if(_isSelected != value)
				{ 
					_isSelected = value;
					this.OnPropertyChanged("IsSelected");
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string name)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
	}	

}
