/*
 * Shows a time unit's date in a header tile, picking from the unit's '|'-separated DateTime
 * formats the first one whose measured text fits the unit's width, and highlights the tile while
 * the mouse is over its parent Border. The text is chosen once, on the first size change. Loaded
 * and Unloaded attach and detach the mouse handlers on the parent Border, and those handlers set
 * the TimeUnit's IsHighlighted flag, which GanttTimeUnitBackground binds to when the chart
 * highlights on header hover.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class SmartDateTimeTextBlockGrid : Grid
    {
        #region Public Properties

        /// <summary>
        /// Inner TextBlock created in the constructor; both the Text property and UpdateContent
        /// write into it.
        /// </summary>
        private TextBlock TextBlock { get; set; }

        #endregion

        #region Text DP

        public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register("Text", typeof(string),
        typeof(SmartDateTimeTextBlockGrid), new PropertyMetadata(string.Empty, TextChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SmartDateTimeTextBlockGrid ins = (SmartDateTimeTextBlockGrid)d;
            // Copies the new value into the inner block; UpdateContent writes the block directly,
            // so Text does not reflect the format it picked.
            ins.TextBlock.Text = (string)e.NewValue;
        }

        #endregion


        TimeSpanHeader _tsh = null;

        /// <summary>
        /// Found once by walking up the tree and cached; a null result is looked up again on the
        /// next access.
        /// </summary>
        private TimeSpanHeader TimeSpanHeader
        {
            get
            {
                if (_tsh == null)
                {
                    _tsh = this.FindAncestor<TimeSpanHeader>();
                }
                return _tsh;
            }
        }


        public SmartDateTimeTextBlockGrid()
            : base()
        {
            var textBlock = new TextBlock() { Text = " " };
            TextBlock = textBlock;
            Children.Add(textBlock);

            Loaded += new RoutedEventHandler(SmartDateTimeTextBlockGrid_Loaded);
            Unloaded += new RoutedEventHandler(SmartDateTimeTextBlockGrid_Unloaded);

            // Update our content as soon as we know our actual size (both width and height
            // to properly compute overflow using desiredsize, which we need to do).
            SizeChanged += new SizeChangedEventHandler(SmartDateTimeTextBlockGrid_SizeChanged);
        }

        void SmartDateTimeTextBlockGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Unsubscribing first makes this fire only once, so later resizes do not rerun the
            // format choice.
            SizeChanged -= new SizeChangedEventHandler(SmartDateTimeTextBlockGrid_SizeChanged);
            UpdateContent();
        }

        void SmartDateTimeTextBlockGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching here pairs with the attach in Loaded, so a tile that loads more than once
            // does not stack duplicate handlers.
            StopListenToMouseMove();
        }

        void SmartDateTimeTextBlockGrid_Loaded(object sender, RoutedEventArgs e)
        {
            ListenToMouseMove();
        }

        /// <summary>
        /// The parent must be a Border; any other parent makes this cast throw when the control
        /// loads.
        /// </summary>
        private void ListenToMouseMove()
        {
            {
                // Time scale must notify us when mouse pass over the tile
                ((Border)Parent).MouseEnter += new System.Windows.Input.MouseEventHandler(SmartDateTimeTextBlockGrid_Parent_MouseEnter);
                ((Border)Parent).MouseLeave += new System.Windows.Input.MouseEventHandler(SmartDateTimeTextBlockGrid_MouseLeave);
            }
        }

        private void StopListenToMouseMove()
        {
            // "Silverlight magic"? When a tooltip appears because of MouseEnter, the TimeUnit is sometimes highlighted.. remove on unloaded
            ((Border)Parent).MouseEnter -= new System.Windows.Input.MouseEventHandler(SmartDateTimeTextBlockGrid_Parent_MouseEnter);
            ((Border)Parent).MouseLeave -= new System.Windows.Input.MouseEventHandler(SmartDateTimeTextBlockGrid_MouseLeave);
        }

        void SmartDateTimeTextBlockGrid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Acts only when the Border's data context is a TimeUnit; other contexts leave flag
            // and brushes untouched.
            if (((Border)Parent).DataContext is TimeUnit)
            {
                ((TimeUnit)((Border)Parent).DataContext).IsHighlighted = false;

                if ((TimeSpanHeader.GC.HighlightBehavior & GanttHighlightBehavior.HighlightInChartOnHeaderMouseHover)
              == GanttHighlightBehavior.HighlightInChartOnHeaderMouseHover)
                {
                    // Both the Border and its own parent are set back to transparent, undoing the
                    // two brushes applied on mouse enter.
                    if (((Border)Parent).Parent != null) ((Border)((Border)Parent).Parent).Background = new SolidColorBrush(Colors.Transparent);
                    ((Border)Parent).Background = new SolidColorBrush(Colors.Transparent);
                }
            }
        }

        /// <summary>
        /// Time header parent grid has pass mouse enter
        /// </summary>
        void SmartDateTimeTextBlockGrid_Parent_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            {
                ((TimeUnit)((Border)Parent).DataContext).IsHighlighted = true;

                // The tile brushes change only in HighlightInChartOnHeaderMouseHover mode; the
                // IsHighlighted flag set just above changes in every mode.
                if ((TimeSpanHeader.GC.HighlightBehavior & GanttHighlightBehavior.HighlightInChartOnHeaderMouseHover)
                    == GanttHighlightBehavior.HighlightInChartOnHeaderMouseHover)
                {
                    // The outer Border, when present, gets a fixed solid brush, and the inner
                    // Border gets a vertical gradient built from four fixed stops at x 0.7.
                    if (((Border)Parent).Parent != null) ((Border)((Border)Parent).Parent).Background = new SolidColorBrush(Color.FromArgb(255, 68, 141, 202));

                    LinearGradientBrush lgb = new LinearGradientBrush();
                    lgb.StartPoint = new Point(.7, 0.0);
                    lgb.EndPoint = new Point(0.7, 1.0);
                    lgb.GradientStops.Add(new GradientStop { Color = Color.FromArgb(252, 255, 255, 255), Offset = 0.015 });
                    lgb.GradientStops.Add(new GradientStop { Color = Color.FromArgb(242, 255, 255, 255), Offset = 0.375 });
                    lgb.GradientStops.Add(new GradientStop { Color = Color.FromArgb(204, 255, 255, 255), Offset = 0.6 });
                    lgb.GradientStops.Add(new GradientStop { Color = Color.FromArgb(127, 255, 255, 255), Offset = 1 });

                    ((Border)Parent).Background = lgb;

                }
            }
        }


        /// <summary>
        /// Updates the content to adjust so to follow the selected formats. Take the shortest format that
        /// fits in the available space.
        /// </summary>
        private void UpdateContent()
        {
            // Without a TimeUnit data context there is nothing to format; Tag must hold a DateTime
            // or the cast below throws.
            TimeUnit tu = DataContext as TimeUnit;
            if (tu == null) return;

            var formats = tu.TextFormat;
            var dt = (DateTime)tu.Tag;

            var availWidth = tu.Width;

            if (string.IsNullOrEmpty(formats)) return;

            // Example: formats "dddd|ddd" and Width 40 give a limit of 34; if "Monday" measures 45
            // it fails, then "Mon" at 22 fits and stays. If none fits, the last format tried stays
            // shown.
            var formatArr = formats.Split(new char[] { '|' });
            foreach (var format in formatArr)
            {
                if (string.IsNullOrEmpty(format))
                    continue;

                try
                {
                    // An invalid format makes ToString throw FormatException, and the empty catch
                    // moves on to the next format.
                    TextBlock.Text = dt.ToString(format);

                    // Measuring with the unit width and unlimited height yields the text's natural
                    // width; with a width of 6 or less no format can pass, so the last one tried
                    // is kept.
                    TextBlock.Measure(new Size(availWidth, double.MaxValue));
                    var ds = TextBlock.DesiredSize;

                    if (ds.Width < availWidth - 6 /* 2 * 3 padding */)
                    {
                        // ok this one fit, we must use it.
                        return;
                    }
                }
                catch
                {
                }
            }


        }


    }
}
