using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// A legacy class which was earlier used to create cells for a TreeViewItem of FlexyTable
    /// This element was earlier used for editing Text.
    /// </summary>
    public class ExpandableTextBox : ExpandableTextContainer, IRefreshable
	{
		#region DependencyProperties
		/// <summary>
		/// TextBoxStyle dependency property.
		/// </summary>
		public static readonly DependencyProperty TextBoxStyleProperty
									   	= DependencyProperty.Register("TextBoxStyle", typeof(Style), typeof(ExpandableTextBox), new UIPropertyMetadata(null));

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpandableTextBox"/> class.
		/// </summary>
		public ExpandableTextBox()
		{
			// The text box to display and modify the Text.
			TextBox textBox = new TextBox { Margin = new Thickness(3, 0, 4, 0) };
			// The TextBox binds to this control's own Text and TextBoxStyle rather than to the
			// row's data item.
			Binding text = new Binding("Text"); text.Source = this;
			Binding style = new Binding("TextBoxStyle"); style.Source = this;
			textBox.SetBinding(TextBox.TextProperty, text);
			textBox.SetBinding(TextBox.StyleProperty, style);
			Children.Add(textBox);
			TextBox = textBox;
			// The cue is made read-only for this editable variant.
			this.ExpanderCue.IsReadOnly = true;
		}
		
		#region Properties

		private TextBox TextBox { get; set; }

		/// <summary>
		/// Gets or sets the style of the TextBox
		/// </summary>
		/// <value>The content's style</value>
		public Style TextBoxStyle
		{
			get { return (Style)GetValue(TextBoxStyleProperty); }
			set { SetValue(TextBoxStyleProperty, value); }
		}
        #endregion

        /// <summary>
        /// Refreshes the value.
        /// </summary>
        public void RefreshValue()
		{
			// The TextBox contents are copied back into Text on request, so Text reflects edits
			// made since the last refresh.
			this.Text = TextBox.Text;
		}
    }
}
