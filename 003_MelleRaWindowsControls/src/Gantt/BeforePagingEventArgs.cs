/*
 * Cancelable paging event data: PagingRight gives the direction and the constructor seeds Cancel.
 */
using System.ComponentModel;

namespace MelleRa.Windows.Controls.Gantt
{
	public class BeforePagingEventArgs : CancelEventArgs
	{
		public bool PagingRight
		{
			get;
			private set;
		}

		public BeforePagingEventArgs(bool pagingRight, bool cancel):base(cancel)
		{
			PagingRight = pagingRight;
		}
	}
}
