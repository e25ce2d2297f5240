using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// A legacy class which was earlier used to create cells for a TreeViewItem of FlexyTable.
    /// </summary>
    public class ExpandableTextBlock : ExpandableTextContainer
    {
		#region DependencyProperties
		/// <summary>
		/// TextBlockStyle dependency property.
		/// </summary>
		public static readonly DependencyProperty TextBlockStyleProperty
		            = DependencyProperty.Register("TextBlockStyle", typeof(Style), typeof(ExpandableTextBlock), new UIPropertyMetadata(null));
        #endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpandableTextBlock"/> class.
		/// </summary>
        public ExpandableTextBlock()
        {
            VerticalAlignment = System.Windows.VerticalAlignment.Center;
			// The TextBlock to display the text
			TextBlock tb = new TextBlock { Margin = new Thickness(3, 0, 4, 0) };
			// Source is this control, so these bind to its own Text and TextBlockStyle, not to the
			// row's data item.
			Binding bText = new Binding("Text"); bText.Source = this;
			Binding bStyle = new Binding("TextBlockStyle"); bStyle.Source = this;
			tb.SetBinding(TextBlock.TextProperty, bText);
			tb.SetBinding(TextBlock.StyleProperty, bStyle);
			Children.Add(tb);
		}

		/// <summary>
		/// Gets or sets the style of the TextBlock.
		/// </summary>
		/// <value>The TextBlock's style.</value>
		public Style TextBlockStyle
		{
			get { return (Style) GetValue(TextBlockStyleProperty); }
			set { SetValue(TextBlockStyleProperty, value); }
		}
    }
}
