/*
 * Draws a clickable triangle that toggles an expanded flag and turns to show that flag, unless
 * IsReadOnly is set. Changes to IsExpanded, template application and Loaded all call
 * UpdateExpanderState, which turns the template's rotate transform. A left click first asks the
 * enclosing GanttTableBase, found through the containing DataGridRow, to handle the toggle. Only
 * if that returns false does the cue flip IsExpanded itself. Hovering adds a drop shadow while the
 * cue is not read-only.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Shapes;

namespace MelleRa.Windows.Controls.Gantt
{
    [TemplateVisualState(Name = "Expanded", GroupName = "IsExpandedStates")]
    [TemplateVisualState(Name = "Collapsed", GroupName = "IsExpandedStates")]
    public class ExpanderCue : Control
    {
        bool useTransitions;
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(ExpanderCue),
            new PropertyMetadata(false));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public bool UseTransitions
        {
            get { return useTransitions; }
            set { this.useTransitions = value; }
        }

        /// <summary>
        /// Defaults to true and binds two-way by default, so a binding writes a self-handled toggle
        /// back to its source without extra setup.
        /// </summary>
        public static DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            "IsExpanded", typeof(bool),
            typeof(ExpanderCue),
            new FrameworkPropertyMetadata(true,
            FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(IsExpandedChangedHandler)));

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        protected RotateTransform ExpanderRotateTranform
        {
            get { return expanderRotateTranform; }
            private set { expanderRotateTranform = value; }
        }

        RotateTransform expanderRotateTranform;

        /// <summary>
        /// Property-changed callback that turns the triangle to match the new value.
        /// </summary>
        private static void IsExpandedChangedHandler(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ExpanderCue totalCue = obj as ExpanderCue;
            totalCue.UpdateExpanderState();
        }

        /// <summary>
        /// Sets the angle to 90 when expanded and 0 when collapsed. Before OnApplyTemplate stores
        /// the transform it does nothing, which is why OnApplyTemplate and Loaded call it again.
        /// </summary>
        private void UpdateExpanderState()
        {
            if (ExpanderRotateTranform != null)
                ExpanderRotateTranform.Angle = IsExpanded ? 90 : 0;
        }

        /// <summary>
        /// When true, a toggle made by the cue itself is pushed to the binding source explicitly,
        /// right after the flip.
        /// </summary>
        internal bool RefreshBinding = false;
        public ExpanderCue()
        {
            DefaultStyleKey = typeof(ExpanderCue);
            MouseLeftButtonDown += new MouseButtonEventHandler(SimpleExpander_MouseLeftButtonDown);
            UseTransitions = false;
            
            this.Loaded += ExpanderCue_Loaded;
        }

        void ExpanderCue_Loaded(object sender, RoutedEventArgs e)
        {
            var item = this.FindAncestor<GanttBase>();
            UpdateExpanderState();
        }

        /// <summary>
        /// The shadow is hover feedback shown only while the cue can be clicked. OnMouseLeave
        /// clears it under the same condition.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            if (!IsReadOnly)
                this.Effect = new DropShadowEffect()
                {
                    Color = Colors.Black,
                    Direction = 320,
                    ShadowDepth = 2,
                    BlurRadius = 5,
                    Opacity = 0.75
                };
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (!IsReadOnly)
                this.Effect = null;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must provide a Polygon named Triangle whose RenderTransform is a
            // RotateTransform, or the arrow cannot turn.
            ExpanderRotateTranform = (this.GetTemplateChild("Triangle") as Polygon).RenderTransform as RotateTransform;
            useTransitions = true;
            UpdateExpanderState();
        }

        private void SetVisualState(bool useTransitions)
        {
            useTransitions = useTransitions && this.UseTransitions;

            if (IsExpanded)
                VisualStateManager.GoToState(this, "Expanded", false);
            else
                VisualStateManager.GoToState(this, "Collapsed", false);
        }

        /// <summary>
        /// Marking the event handled stops routed handlers further up, such as the row's, from also
        /// acting on this click.
        /// </summary>
        void SimpleExpander_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsReadOnly)
            {
                e.Handled = true;
                
                GanttTableBase gridBase = null;
                DataGridRow row = this.FindAncestor<DataGridRow>();

                if (row != null)
                    gridBase = row.FindAncestor<GanttTableBase>();

                bool handled = false;

                // Passes the state before the toggle. For example, an expanded cue sends true, and
                // if the table returns true the table has done the collapsing and IsExpanded is
                // left as it is.
                if (row != null && gridBase != null)
                    handled = gridBase.ProcessExpanderCueClick(IsExpanded, row);

                if (!handled)
                {
                    IsExpanded = !IsExpanded;

                    if (RefreshBinding)
                    {
                        this.GetBindingExpression(IsExpandedProperty).UpdateSource();
                    }
                }
            }
        }
    }
}
