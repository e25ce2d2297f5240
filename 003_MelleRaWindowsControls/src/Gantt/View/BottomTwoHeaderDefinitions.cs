using System.Windows;
using System;

namespace MelleRa.Windows.Controls.Gantt.View
{
	// This class represents a template of text that is displayed in two rows at the bottom area gantt chart.
	class BottomTwoHeaderDefinitions : TimeScaleHeaderDefinitions
	{
		/// <summary>
		/// Attached index that stores each definition's position in this collection; -1 means not
		/// in it.
		/// </summary>
		public static readonly DependencyProperty IndexProperty =
			DependencyProperty.RegisterAttached("Index", typeof(int), typeof(BottomTwoHeaderDefinitions), new PropertyMetadata(-1));
		public static int GetIndex(DependencyObject obj)
		{
			return (int)obj.GetValue(IndexProperty);
		}
		public static void SetIndex(DependencyObject obj, int value)
		{
			obj.SetValue(IndexProperty, value);
		}

		/// <summary>
		/// Every insert renumbers all items, because an insert shifts the positions of everything
		/// after it.
		/// </summary>
		protected override void InsertItem(int index, TimeScaleHeaderDefinition item)
		{
			base.InsertItem(index, item);
			UpdateIndexProperties();
		}

		/// <summary>
		/// The removed item is reset to -1 and the remaining items are renumbered.
		/// </summary>
		protected override void RemoveItem(int index)
		{
			SetIndex(this[index], -1);
			base.RemoveItem(index);
			UpdateIndexProperties();
		}

		/// <summary>
		/// The replacement takes over the old item's index, and the old item is marked -1.
		/// </summary>
		protected override void SetItem(int index, TimeScaleHeaderDefinition item)
		{
			int ix = GetIndex(this[index]);
			SetIndex(this[index], -1);
			base.SetItem(index, item);
			SetIndex(item, ix);
		}

		protected virtual void UpdateIndexProperties()
		{
			int index = 0;
			for (int i = 0; i < Items.Count; i++)
			{
				SetIndex(Items[i], index++);
			}
		}
	}
}
