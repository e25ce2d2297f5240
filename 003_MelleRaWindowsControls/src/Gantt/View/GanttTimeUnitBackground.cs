/*
 * Paints the background of one time unit column in the Gantt chart. The constructor binds the
 * scale level to the parent scale background and the working and non-working brushes to the
 * enclosing chart background, while the content, a TimeUnit, supplies the working-time and
 * highlight state. Every change to level, working-time flag, either brush or highlight flag runs
 * OnRecomputeLookAndFeel, which picks the brush and border. ClearBindings drops four of those
 * bindings and returns them to their defaults.
 */
using MelleRa.Windows.Controls.Gantt.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class GanttTimeUnitBackground : ContentControl, ICanClearBindings
    {
        #region Constructor

        /// <summary>
        /// Scale background that created this control; it supplies the level binding, the highlight
        /// behavior flags and the highlight fill.
        /// </summary>
        private GanttChartScaleBackground _parent;

        public GanttTimeUnitBackground(GanttChartScaleBackground parent)
            : base()
        {
            DefaultStyleKey = typeof(GanttTimeUnitBackground);
            _parent = parent;

            Binding bindingLevel = new Binding("Level");
            bindingLevel.Source = parent;
            SetBinding(LevelProperty, bindingLevel);

            Binding bindingWorkingBk = new Binding("WorkingTimeBackground");
            // The ancestor is looked up once here and fixed as the binding source, so later moves
            // in the tree do not retarget these two brush bindings.
            bindingWorkingBk.Source = parent.FindAncestor<GanttChartBackground>();
            SetBinding(WorkingTimeBackgroundProperty, bindingWorkingBk);

            Binding bindingNonWorkingBk = new Binding("NonWorkingTimeBackground");
            bindingNonWorkingBk.Source = parent.FindAncestor<GanttChartBackground>();
            SetBinding(NonWorkingTimeBackgroundProperty, bindingNonWorkingBk);

            // Binds to this control's own TimeUnit property path, so IsWorkingTime follows
            // whatever TimeUnit OnContentChanged assigns from the content.
            Binding bindingWTU = new Binding("TimeUnit.IsWorkingTime");
            bindingWTU.RelativeSource = new RelativeSource(RelativeSourceMode.Self);

            SetBinding(IsWorkingTimeProperty, bindingWTU);
        }

        #endregion

        #region ICanClearBindings Members

        public void ClearBindings()
        {
            // ClearValue removes each binding and restores the registered default (level -1,
            // working time true, null brushes); where a value changes, the callbacks recompute the
            // look from those defaults.
            ClearValue(LevelProperty);
            ClearValue(IsWorkingTimeProperty);
            ClearValue(WorkingTimeBackgroundProperty);
            ClearValue(NonWorkingTimeBackgroundProperty);
        }

        #endregion

        #region Dependency properties

        /// <summary>
        /// Holds the content as a TimeUnit; it has no change callback, so the look is recomputed
        /// only through the properties bound from it.
        /// </summary>
        public static readonly DependencyProperty TimeUnitProperty =
        DependencyProperty.Register("TimeUnit", typeof(TimeUnit), typeof(GanttTimeUnitBackground), new PropertyMetadata(null));

        public static readonly DependencyProperty IsWorkingTimeProperty
            = DependencyProperty.Register("IsWorkingTime", typeof(bool), typeof(GanttTimeUnitBackground), new PropertyMetadata(true, new PropertyChangedCallback(PropertyChangedCallback)));

        public static readonly DependencyProperty NonWorkingTimeBackgroundProperty
         = DependencyProperty.Register("NonWorkingTimeBackground", typeof(Brush), typeof(GanttTimeUnitBackground), new PropertyMetadata(null, new PropertyChangedCallback(PropertyChangedCallback)));

        public static readonly DependencyProperty WorkingTimeBackgroundProperty
            = DependencyProperty.Register("WorkingTimeBackground", typeof(Brush), typeof(GanttTimeUnitBackground), new PropertyMetadata(null, new PropertyChangedCallback(PropertyChangedCallback)));

        public static readonly DependencyProperty TypeProperty
            = DependencyProperty.Register("Type", typeof(TimeScaleType), typeof(GanttTimeUnitBackground), new PropertyMetadata(TimeScaleType.Days));

        /// <summary>
        /// The default of -1 matches neither level branch in OnRecomputeLookAndFeel, so until the
        /// binding supplies 0 or 1 the background stays as it is.
        /// </summary>
        public static readonly DependencyProperty LevelProperty
       = DependencyProperty.Register("Level", typeof(int), typeof(GanttTimeUnitBackground), new PropertyMetadata(-1, new PropertyChangedCallback(PropertyChangedCallback)));


        #endregion

        #region Properties

        public TimeUnit TimeUnit
        {
            get
            {
                return (TimeUnit)GetValue(TimeUnitProperty);
            }
            set
            {
                SetValue(TimeUnitProperty, value);
            }
        }

        public bool IsWorkingTime
        {
            get
            {
                return (bool)GetValue(IsWorkingTimeProperty);
            }
            set
            {
                SetValue(IsWorkingTimeProperty, value);
            }
        }

        public Brush NonWorkingTimeBackground
        {
            get
            {
                return (Brush)GetValue(NonWorkingTimeBackgroundProperty);
            }
            set
            {
                SetValue(NonWorkingTimeBackgroundProperty, value);
            }
        }

        public Brush WorkingTimeBackground
        {
            get
            {
                return (Brush)GetValue(WorkingTimeBackgroundProperty);
            }
            set
            {
                SetValue(WorkingTimeBackgroundProperty, value);
            }
        }

        public TimeScaleType Type
        {
            get
            {
                return (TimeScaleType)GetValue(TypeProperty);
            }
            set
            {
                SetValue(TypeProperty, value);
            }
        }

        public int Level
        {
            get
            {
                return (int)GetValue(LevelProperty);
            }
            set
            {
                SetValue(LevelProperty, value);
            }
        }

        #endregion

        #region Highlighted

        /// <summary>
        /// This dependency property static registration.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty
            = DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(GanttTimeUnitBackground), new PropertyMetadata(false, new PropertyChangedCallback(PropertyChangedCallback)));



        /// <summary>
        /// This property is bound to TimeUnit.IsHighlighted to let the ganttchart be notified when the property is externaly
        /// changed.
        /// </summary>
        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        #endregion

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GanttTimeUnitBackground b = d as GanttTimeUnitBackground;
            // Every property registered with this callback ends up here, so all look changes go
            // through one method.
            b.OnRecomputeLookAndFeel();
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            // Content that is not a TimeUnit yields null, which sends the code to the else branch
            // below.
            TimeUnit = newContent as TimeUnit;
            // Highlight tracking is wired only when the chart's behavior flags include
            // HighlightInChartOnHeaderMouseHover; the bitwise mask lets other flags be set
            // alongside it.
            if (_parent != null && (_parent.GC.HighlightBehavior & GanttHighlightBehavior.HighlightInChartOnHeaderMouseHover) == GanttHighlightBehavior.HighlightInChartOnHeaderMouseHover
                && TimeUnit != null)
            {
                // A fresh binding per content change tracks the current TimeUnit, so when a header
                // hover sets TimeUnit.IsHighlighted this column repaints.
                Binding bindingIsHighlighted = new Binding("IsHighlighted");
                bindingIsHighlighted.Source = TimeUnit;
                SetBinding(IsHighlightedProperty, bindingIsHighlighted);
            }
            else
            {
                // A local false value replaces a binding made for earlier content, so a reused
                // control stops following the previous unit.
                IsHighlighted = false;
            }
        }

        // This method is called when any of the properties we have bound to on this instance changes.
        private void OnRecomputeLookAndFeel()
        {
            // Highlight takes priority over the level rules, but only while the parent can reach a
            // GanttChart to supply the fill.
            if (TimeUnit != null && _parent.GanttChart != null && TimeUnit.IsHighlighted)
            {
                Background = _parent.GanttChart.TimeUnitHighlightFill;
            }
            else
            {
                // Level 0 shows the working or non-working brush with no border; level 1 is
                // transparent with a 1-pixel right border; any other level leaves Background
                // unchanged.
                if (Level == 0)
                {
                    if (IsWorkingTime)
                        Background = WorkingTimeBackground;
                    else
                        Background = NonWorkingTimeBackground;
                    BorderThickness = new Thickness();
                }
                else if (Level == 1)
                {
                    Background = new SolidColorBrush(Colors.Transparent);
                    BorderThickness = new Thickness(0, 0, 1, 0);
                }
            }
        }

    }
}
