using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt;
using ValueConverters = MelleRa.Windows.Controls.Gantt.ValueConverters;
using System.Windows.Controls.Primitives;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// Encapsulates properties a common ExpanderCue for para-gridstyle applications
    /// </summary>
    public abstract class ExpandableTextContainer : StackPanel
    {
		/// <summary>
		/// IsParentType dependency property.
		/// </summary>
		public static readonly DependencyProperty IsParentTypeProperty =
			DependencyProperty.Register("IsParentType", typeof(bool),
			     typeof(ExpandableTextContainer), new PropertyMetadata(false, WidthSourceChanged));

		/// <summary>
		/// Level dependency property.
		/// </summary>
        public static readonly DependencyProperty LevelProperty =
			DependencyProperty.Register("Level", typeof(int),
				 typeof(ExpandableTextContainer), new PropertyMetadata(-1, WidthSourceChanged));

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpandableTextContainer" /> class.
		/// </summary>
		public ExpandableTextContainer()
		{
			// The 2-unit top and bottom margin applies to every expandable cell.
			Margin = new Thickness(0, 2, 0, 2);
			Orientation = Orientation.Horizontal;
			VerticalAlignment = VerticalAlignment.Stretch;
			Binding b = null;

			// Level and IsParentType come from the DataContext. Changes to either trigger a new
			// indent width.
			b = new Binding("IsParentType");
			this.SetBinding(IsParentTypeProperty, b);
			b = new Binding("Level");
			this.SetBinding(LevelProperty, b);

			//The border to take care of the left indent
			Border marginBorder = new Border
			{
				BorderThickness = new Thickness(0),
				Background = new SolidColorBrush(Colors.Transparent)
			};
			this.marginBorder = marginBorder;
			// The border is added first, so the indent always sits to the left of the expander cue
			// and any text.
			Children.Add(marginBorder);

			// The expanderCue which acts as the drop-down when expander Text contains more text
			// than what it can show.
			_expanderCue = new ExpanderCue();
			_expanderCue.Margin = new Thickness(0, 0, 0, 0);
			
			// The binding is two-way, so clicking the cue expands or collapses the tree item
			// itself, not just the cue.
			b = new Binding("TreeViewItem.IsExpanded");
			b.Mode = BindingMode.TwoWay;
			b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
			_expanderCue.SetBinding(ExpanderCue.IsExpandedProperty, b);

			b = new Binding("IsExpandable");
			// The cue is hidden for items that cannot expand.
			b.Converter = new ValueConverters.BoolToVisibilityConverter();
			_expanderCue.SetBinding(VisibilityProperty, b);
			Children.Add(_expanderCue);
		}

		private ExpanderCue _expanderCue;
		private Border marginBorder;
		/// <summary>
		/// Gets the expander cue.
		/// </summary>
        protected ExpanderCue ExpanderCue { get { return this._expanderCue; } }
		/// <summary>
		/// Gets or sets a value indicating whether this instance is a parent type.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is parent type; otherwise, <c>false</c>.
		/// </value>
		public bool IsParentType
		{
			get { return (bool)GetValue(IsParentTypeProperty); }
			private set { SetValue(IsParentTypeProperty, value); }
		}
		/// <summary>
		/// Gets the node's level.
		/// </summary>
		/// <value>
		/// The level.
		/// </value>
		public int Level
		{
			get { return (int)GetValue(LevelProperty); }
			private set { SetValue(LevelProperty, value); }
		}

		/// <summary>
		/// Both Level and IsParentType route here. The width is read from the DataContext, not from
		/// the values that changed.
		/// </summary>
		private static void WidthSourceChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
		{
			(source as ExpandableTextContainer).ApplyWidth();
		}

		/// <summary>
		/// Applies the width.
		/// </summary>
		private void ApplyWidth()
		{
			// The binding may fire before a DataContext is assigned. A DataContext that is not a
			// FlexyNodeData makes the next lines throw.
			if (this.DataContext == null)
				return;
			FlexyNodeData fnd = this.DataContext as FlexyNodeData;
			// The indent width depends on both depth and whether the node is a parent, so the two
			// kinds of row can be indented differently at the same level.
			marginBorder.Width = GanttTableBase.LevelToIndentWidth(fnd.Level, fnd.IsParentType);
        }
        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }


        /// <summary>
        /// Text dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string),
            typeof(ExpandableTextContainer), new PropertyMetadata(string.Empty));
    }
}
