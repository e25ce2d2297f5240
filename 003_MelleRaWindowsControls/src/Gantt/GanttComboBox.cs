using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Controls.Primitives;

namespace MelleRa.Windows.Controls.Gantt{
	/// <summary>
	/// Represents a modified ComboBox class. Uses a modifed ControlTemplate of the ComboBox class that does not display the editable textbox when IsEditable="false". 
	/// </summary>
	public class GanttComboBox : ComboBox
	{
		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate. This method is called just before a UI element displays in an application.
		/// </summary>
		public override void OnApplyTemplate()
		{
			// The editable text box is given a zero margin, so its text lines up with the
			// template's non-editable content. Templates without that part are left unchanged.
			base.OnApplyTemplate();
			TextBox tb = GetTemplateChild( "PART_EditableTextBox" ) as TextBox;
			if( tb != null )
				tb.Margin = new Thickness(0);
		}
	}
}
