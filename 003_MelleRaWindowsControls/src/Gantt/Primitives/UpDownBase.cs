/*
 * Abstract base of the up-down boxes: it finds the text box named timeTextBox in the applied
 * template and turns the Up and Down keys into the abstract OnIncrement and OnDecrement that each
 * subclass implements. The keys arrive both through that box's key handler and through class-wide
 * command bindings. Those commands are created once in the static constructor and shared by every
 * instance. RefreshValue relies on a Text binding that the generic subclass adds after this
 * template step.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Primitives
{
    /// <summary>
    /// The base class for updown boxes (<see cref="NumericUpDown"/>,<see cref="PercentUpDown"/>).
    /// </summary>
    public abstract class UpDownBase : Control, IRefreshable
    {
        private static RoutedCommand _increaseCommand;
        private static RoutedCommand _decreaseCommand;
        private TextBox textBox;

        /// <summary>
        /// Null until OnApplyTemplate runs; only the template step assigns it.
        /// </summary>
        protected TextBox TextBox
        {
            get { return textBox; }
            private set { textBox = value; }
        }

        /// <summary>
        /// If the value hits the boundary, is it cyclic?
        /// </summary>
        internal bool IsCyclic = true;

        public UpDownBase()
        {
        }

        static UpDownBase()
        {
            // Sets UpDownBase as the key for looking up the default theme style, which has to
            // supply the template.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UpDownBase), new FrameworkPropertyMetadata(typeof(UpDownBase)));
            InitializeCommands();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must contain a TextBox named timeTextBox; if it does not, the as cast
            // yields null and the next line throws NullReferenceException.
            TextBox = GetTemplateChild("timeTextBox") as TextBox;
            TextBox.Loaded += new RoutedEventHandler(timeTextBox_Loaded);
            TextBox.PreviewKeyDown += new KeyEventHandler(timeTextBox_PreviewKeyDown);
        }

        /// <summary>
        /// Up and Down pressed in the text box step the value directly; other keys pass through
        /// untouched.
        /// </summary>
        private void timeTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    OnIncrement();
                    break;
                case Key.Down:
                    OnDecrement();
                    break;
                default:
                    break;
            }
        }

        private void timeTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            //This code is to prevent the jumping of the text while parsing
            var child = TextBox.GetChild<ScrollContentPresenter>(false);
            child.Margin = new Thickness(0);
        }

        public static RoutedCommand IncreaseCommand
        {
            get { return _increaseCommand; }
        }

        public static RoutedCommand DecreaseCommand
        {
            get { return _decreaseCommand; }
        }

        /// <summary>
        /// Called once from the static constructor, so all instances share the commands and their
        /// class bindings.
        /// </summary>
        private static void InitializeCommands()
        {
            _increaseCommand = new RoutedCommand("IncreaseCommand", typeof(UpDownBase));
            // Class bindings apply to every UpDownBase instance, and the input bindings let Up and
            // Down raise the commands when the key reaches the control.
            CommandManager.RegisterClassCommandBinding(typeof(UpDownBase), new CommandBinding(_increaseCommand, new ExecutedRoutedEventHandler(OnIncreaseCommand)));
            CommandManager.RegisterClassInputBinding(typeof(UpDownBase), new InputBinding(_increaseCommand, new KeyGesture(Key.Up)));
            _decreaseCommand = new RoutedCommand("DecreaseCommand", typeof(UpDownBase));
            CommandManager.RegisterClassCommandBinding(typeof(UpDownBase), new CommandBinding(_decreaseCommand, new ExecutedRoutedEventHandler(OnDecreaseCommand)));
            CommandManager.RegisterClassInputBinding(typeof(UpDownBase), new InputBinding(_decreaseCommand, new KeyGesture(Key.Down)));
        }

        private static void OnIncreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Any sender that is not an UpDownBase is ignored.
            UpDownBase updown = sender as UpDownBase;
            if (updown != null)
            {
                updown.OnIncrement();
            }
        }

        private static void OnDecreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            UpDownBase updown = sender as UpDownBase;
            if (updown != null)
            {
                updown.OnDecrement();
            }
        }

        protected abstract void OnIncrement();

        protected abstract void OnDecrement();

        public void RefreshValue()
        {
            // A TextBox's Text binding normally writes back only on lost focus, so this pushes the
            // typed text through ConvertBack into Value now; it needs the binding made in
            // UpDownBase<T>.OnApplyTemplate, otherwise GetBindingExpression returns null.
            TextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }
    }
}
