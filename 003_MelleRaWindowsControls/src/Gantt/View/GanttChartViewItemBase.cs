using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Represents the base class for the visual representation of objects in the chart part of the GanttChart control
    /// </summary>
    public abstract class GanttChartViewItemBase : ContentControl
    {
        #region fields

        private GanttItemsControlBase _parent;

        private GanttBase _gbase;
        private GanttChart _gchart;
        #endregion
        #region initialization

        /// <summary>
        /// Creates a new instance of <see cref="GanttChartViewItemBase"/> class
        /// </summary>
        /// <param name="parent">the parent <see cref="GanttItemsControlBase"/></param>
        public GanttChartViewItemBase(GanttItemsControlBase parent)
        {
            // The parent is kept so that GanttBase and GanttChart can be looked up later through
            // its ancestors, once it sits in the visual tree.
            _parent = parent;

            Binding b;


            // Each binding below has the parent items control as its Source, so the item follows
            // the chart's scale, range, row height and schedule. Each change in the parent then
            // reaches PropertyChangedCallback and redraws.
            b = new Binding("BaseTimeScaleType");
            b.Source = parent;
            SetBinding(GanttChartViewItemBase.BaseTimeScaleTypeProperty, b);

            b = new Binding("BaseTimeUnitWidth");
            b.Source = parent;
            SetBinding(GanttChartViewItemBase.BaseTimeUnitWidthProperty, b);

            // The parent's StartTime and EndTime feed ViewStartTime and ViewEndTime, the visible
            // window. They do not feed this item's own StartTime and EndTime.
            b = new Binding("StartTime");
            b.Source = parent;
            SetBinding(GanttChartViewItemBase.ViewStartTimeProperty, b);

            b = new Binding("EndTime");
            b.Source = parent;
            SetBinding(GanttChartViewItemBase.ViewEndTimeProperty, b);

            // The row height becomes the item's Height directly, so every item in a row has the
            // same height.
            b = new Binding("RowHeight");
            b.Source = parent;
            SetBinding(GanttChartViewItemBase.HeightProperty, b);

            //h.Desc setting bindings for the active work time schedule of the chart
            b = new Binding("WorkTimeSchedule");
            // Binding the schedule means a change to working hours on the parent redraws each item
            // through PropertyChangedCallback.
            b.Source = parent;
            SetBinding(GanttChartViewItemBase.WorkTimeScheduleProperty, b);
        }
        #endregion

        #region helpers

        /// <summary>
        /// Returns the hosting <see cref="GanttBase"/>
        /// </summary>
        protected GanttBase GanttBase
        {
            get
            {
                // The lookup is cached on its first non-null result. Before the parent is in a
                // tree, the result can be null, and the lookup is then tried again on the next
                // call.
                if (_gbase == null)
                    _gbase = _parent.FindAncestor<GanttBase>();
                return _gbase;
            }
        }

        /// <summary>
        /// Returns the hosting GanttChart
        /// </summary>
        public GanttChart GanttChart {
            get {
                // This follows the same caching rule as GanttBase: a found chart is kept for the
                // life of this item, even if the item is later moved to another chart.
                if (_gchart == null)
                    _gchart = _parent.FindAncestor<GanttChart>();
                return _gchart;
            }
        }
        #endregion

        #region handling item specific colors

        /// <summary>
        /// Returns the <see cref="DependencyProperty"/> where custom brush is to be bound
        /// </summary>
        /// <returns></returns>
        protected abstract DependencyProperty GetItemSpecificLookProperty();

        /// <summary>
        /// Returns the data item that's compatible with the <see cref="CustomColorBinding"/>  
        /// </summary>
        protected abstract object GetDataSourceForColorBinding();

        /// <summary>
        /// Returns the converter param for the custom binding
        /// </summary>
        protected abstract object GetConverterParamForColorBinding();

        /// <summary>
        /// Rebinds the appropriate item specific color property based on the custom color binding
        /// </summary>
        protected void UpdateColorBinding()
        {

            //h.Desc the following method clones the CustomColorsBinding and assigns the result to the appropriate item-specific color property
            //h.Desc (e.g. TaskItemBarStroke, SummaryItemBarStroke, DependencyLineBarStroke)

            //h.Desc Why use a custom binding?
            //h.Desc To give full flexibility to the users to decide what they want to be bound on instead of the
            //h.Desc data item itself.

            //h.Desc Although we don't impose the structure of the colors object
            //h.Desc the pattern noted below, where ColorsObject has properties
            //h.Desc TaskItemBarStroke, SummaryItemBarStroke and DependencyLineBarStroke (as string representations of colors)
            //h.Desc and the custom binding specifies ColorsObject as the source, would be a good starting point


            //Data item = ColorsObject
            //Binding: Mode = OneWay, Path=TaskItemBarStroke
            //Binding: Mode = OneWay, Path=SummaryItemBarStroke
            //Binding: Mode = OneWay, Path=DependencyLineBarStroke

            object bindableDataItem = GetDataSourceForColorBinding();

            // With no data item there is nothing to bind against. The method returns before
            // clearing or setting anything, so a binding applied earlier stays in place and
            // UpdateColors is not called.
            if (bindableDataItem == null)
                return;



            // A null custom binding clears the look property, so the stroke goes back to its
            // default or inherited value.
            BindingBase cb = this.CustomColorBinding;
            /* We had to do this because the framework does not allow the reuse of
             * a BindingBase instance. When a BindingBase is  assigned a source (when using logical tree)
             * it becomes unmodifiable. Hence, we clone it and assign it the source that we want - the individual rows
             * of the data source.
            */
            
            if (cb == null)
            {
                //h.M the failure of ClearValue to revert the TaskItemBarStroke back to its default value (when the custom binding is removed), seems to be a framework bug
                ClearValue(this.GetItemSpecificLookProperty());
            }
            else
            {
                // The clone is needed because a binding instance cannot be changed once it is in
                // use. Each item gives its copy its own Source and converter parameter, so one
                // CustomColorBinding set on the chart can serve every row without the rows sharing
                // one source.
                BindingBase clone = BindingUtils.CreateBindingCopy(cb, true);
                //h.M this is the only portable way to get a copy of a binding at the moment (for Binding and MultiBinding)
                //h.M another way would be to write an extension for binding and duplicate all its properties

                if (clone is Binding)
                {
                    ((Binding)clone).ConverterParameter = GetConverterParamForColorBinding();
                    ((Binding)clone).Source = bindableDataItem;
                }
                else
                    if (clone is MultiBinding)
                    {
                        ((MultiBinding)clone).ConverterParameter = GetConverterParamForColorBinding();
                        //update the source of each binding within the multibinding
                        foreach (Binding b in ((MultiBinding)clone).Bindings)
                        {
                            // Every child binding of a MultiBinding is pointed at the same data
                            // item, so all of its paths resolve against one row. A Source already
                            // set on a child in the template is replaced here. A MultiBinding that
                            // holds a child which is not a Binding fails the cast in this loop.
                            b.Source = bindableDataItem;
                        }
                    }
                
                
                // The target property comes from the derived class, so each kind of item takes the
                // custom brush into its own stroke property. A clone that is neither a Binding nor
                // a MultiBinding, such as a PriorityBinding, is still set here, but with its
                // copied source and converter parameter left unchanged.
                SetBinding(this.GetItemSpecificLookProperty(), clone);
            }

            // UpdateColors runs on both paths, after the binding is set or cleared, so that the
            // resolved brushes match the current stroke values before the next OnUpdateUI.
            UpdateColors();
        }


        /// <summary>
        /// When implemented in a derived class, will be called when updating
        /// colors to make sure that the colors are updated before the UI for 
        /// <see cref="OnUpdateUI"/>
        /// </summary>
        protected abstract void UpdateColors();
        #endregion
        /// <summary>
        /// When implemented in a derived class, it would refresh the UI of the item based on the current state
        /// of the other properties of the item.
        /// </summary>
        public abstract void OnUpdateUI();     

        #region overrides

        /// <summary>
        /// Derived classes extend this method to detach further bindings. Only the scale type, view
        /// range and schedule are cleared here. The unit width and height bindings set in the
        /// constructor stay in place.
        /// </summary>
        internal virtual void ClearBindings()
        {
            ClearValue(BaseTimeScaleTypeProperty);
            ClearValue(ViewStartTimeProperty);
            ClearValue(ViewEndTimeProperty);
            ClearValue(WorkTimeScheduleProperty);
        }
        #endregion




        #region Properties

        /// <summary>
        /// Gets/sets the custom binding for colors that allows for item-specific property-to-brush bindings
        /// </summary>
        /// <remarks>BindingBase was used instead of an ideal Binding, MultiBinding or PriorityBinding because they would conflict
        /// if more than two source were to be combined which is what we want. Also declaring a BindingBase allows us to get a deep-copy
        /// of the object because Binding, MultiBinding and PriorityBinding implement <see cref="ICloneable"/>
        /// </remarks>
        public BindingBase CustomColorBinding
        {
            get
            {
                return (BindingBase)GetValue(CustomColorBindingProperty);
            }
            set
            {
                /*Custom color bindings are bound to a data item in the items control*/
                SetValue(CustomColorBindingProperty, value);
            }
        }

        /// <summary>
        /// Setting or replacing CustomColorBinding rebinds at once for this item. Setting it to
        /// null clears the item-specific look property.
        /// </summary>
        private static void CustomColorBindingChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            (source as GanttChartViewItemBase).UpdateColorBinding();
        }

        /// <summary>
        /// Gets/sets the base time scale type that's used to determine the base width
        /// of the chart's base time unit.
        /// </summary>
        public TimeScaleType BaseTimeScaleType
        {
            get
            {
                return (TimeScaleType)GetValue(BaseTimeScaleTypeProperty);
            }
            // The setter is internal, so outside code sees the scale type only through the binding
            // to the parent.
            internal set { SetValue(BaseTimeScaleTypeProperty, value); }
        }

        /// <summary>
        /// Gets/sets the stroke <see cref="Brush"/> for the task bar
        /// </summary>
        /// <remarks>
        /// If <see cref="CustomColorBinding"/> is <c>null</c> and
        /// <see cref="TaskItemBarStroke"/> is <c>null</c>,
        /// TaskItemBarStroke would be inherited from
        /// the settings in the parent <see cref="GanttChart"/>.
        /// 
        /// <para>
        /// If <see cref="TaskItemBarStroke"/> set at this level, the value
        /// would be kept.
        /// </para>
        /// 
        /// <para>
        /// Last, and given greater priority, if data items in the bound 
        /// ItemsSource include TaskItemBarStroke and a custom color binding (<see cref="CustomColorBinding"/>) is specified that binds TaskItemBarStroke
        /// to this property, then this property would take another higher value (based on the bound data item).
        /// </para>
        /// </remarks>
        public Brush TaskItemBarStroke
        {
            // A value from the custom colour binding overrides a value set locally. Any change
            // raises DefaultColorsChanged.
            get { return (Brush)GetValue(TaskItemBarStrokeProperty); }
            set { SetValue(TaskItemBarStrokeProperty, value); }
        }
        /// <summary>
        /// Gets/sets the stroke <see cref="Brush"/> for the summary task bar
        /// </summary>
        /// <remarks>
        /// If <see cref="CustomColorBinding"/> is <c>null</c> and
        /// <see cref="SummaryItemBarStroke"/> is <c>null</c>,
        /// SummaryItemBarStroke would be inherited from
        /// the settings in the parent <see cref="GanttChart"/>.
        /// 
        /// <para>
        /// If <see cref="SummaryItemBarStroke"/> set at this level, the value
        /// would be kept.
        /// </para>
        /// 
        /// <para>
        /// Last, and given greater priority, if data items in the bound 
        /// ItemsSource include SummaryItemBarStroke and a custom color binding (<see cref="CustomColorBinding"/>) is specified that binds SummaryItemBarStroke
        /// to this property, then this property would take another higher value (based on the bound data item).
        /// </para>
        /// </remarks>
        public Brush SummaryItemBarStroke
        {
            get { return (Brush)GetValue(SummaryItemBarStrokeProperty); }
            set { SetValue(SummaryItemBarStrokeProperty, value); }
        }
        /// <summary>
        /// Gets/sets the stroke <see cref="Brush"/> for the dependency line 
        /// </summary>
        /// <remarks>
        /// If <see cref="CustomColorBinding"/> is <c>null</c> and
        /// <see cref="DependencyLineBarStroke"/> is <c>null</c>,
        /// DependencyLineBarStroke would be inherited from
        /// the settings in the parent <see cref="GanttChart"/>
        /// 
        /// <para>
        /// If <see cref="DependencyLineBarStroke"/> were set at this level, the value
        /// would be kept.
        /// </para>
        /// 
        /// <para>
        /// Last, and given greater priority, if data items in the bound 
        /// ItemsSource include DependencyLineBarStroke and a custom color binding (<see cref="CustomColorBinding"/>) is specified that binds DependencyLineBarStroke
        /// to this property, then this property would take another higher value (based on the bound data item).
        /// </para>
        /// </remarks>
        public Brush DependencyLineBarStroke
        {
            get { return (Brush)GetValue(DependencyLineBarStrokeProperty); }
            set { SetValue(DependencyLineBarStrokeProperty, value); }
        }

        /// <summary>
        /// Gets/sets the base <see cref="TimeBlock"/> width
        /// </summary>
        public double BaseTimeUnitWidth
        {
            // The width of one base time unit in device-independent pixels. It defaults to 25 and
            // is bound to the parent, which sets the horizontal scale used to place bars.
            get { return (double)GetValue(BaseTimeUnitWidthProperty); }
            set { SetValue(BaseTimeUnitWidthProperty, value); }
        }

        /// <summary>
        /// Gets/sets the earliest visible <see cref="DateTime"/> in the base <see cref="GanttChart"/>
        /// </summary>
        public DateTime ViewStartTime
        {
            // This is bound to the parent's StartTime. Its default is the UTC time when the type
            // was first initialised, and that one value is shared by every instance until the
            // binding supplies a real value.
            get { return (DateTime)GetValue(ViewStartTimeProperty); }
            set { SetValue(ViewStartTimeProperty, value); }
        }
        /// <summary>
        /// Gets/sets the latest visible <see cref="DateTime"/> in the base <see cref="GanttChart"/>
        /// </summary>
        public DateTime ViewEndTime
        {
            get { return (DateTime)GetValue(ViewEndTimeProperty); }
            set { SetValue(ViewEndTimeProperty, value); }
        }

        /// <summary>
        /// Gets/sets the lower end point for the logical interval plotted on this <see cref="UIProvider"/>
        /// </summary>
        public DateTime StartTime
        {
            // The item's own interval, which is not bound in this class. A change still redraws
            // through PropertyChangedCallback.
            get { return (DateTime)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        /// <summary>
        /// Gets/sets the upper end point for the logical interval plotted on this <see cref="UIProvider"/>
        /// </summary>
        public DateTime EndTime
        {
            get { return (DateTime)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }

        /// <summary>
        /// Gets/sets the <see cref="GanttChart"/> <see cref="WorkTimeSchedule"/>
        /// </summary>
        public WorkTimeSchedule WorkTimeSchedule
        {
            // A null schedule is a valid default, so derived classes must handle null whenever
            // they use it.
            get { return (MelleRa.Windows.Controls.Gantt.WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
            set { SetValue(WorkTimeScheduleProperty, value); }
        }
        /// <summary>
        /// Gets a flag value (this would always be the opposite of the previous value) that would be updated
        /// whenever the colors are refreshed.
        /// </summary>
        protected bool ColorsChanged
        {
            // The stored value has no meaning of its own. It exists so that a change to it raises
            // ColorsChangedChanged.
            get { return (bool)GetValue(ColorsChangedProperty); }
            set { SetValue(ColorsChangedProperty, value); }
        }

        /// <summary>
        /// This property takes the appropriate value from either <see cref="TaskItemBarStroke"/>, <see cref="SummaryItemBarStroke"/> or <see cref="DependencyLineBarStroke"/>
        /// depending on whether the underlying instance is an object of type <see cref="TaskItem"/>, <see cref="SummaryItem"/>  or <see cref="DependencyLineItem"/>
        /// </summary>
        public Brush ResolvedBarStroke
        {
            // This is left empty here. Derived classes fill it in UpdateColors, and templates read
            // it to draw the bar.
            get { return (Brush)GetValue(ResolvedBarStrokeProperty); }
            set { SetValue(ResolvedBarStrokeProperty, value); }
        }

        /// <summary>
        /// This property takes the appropriate value from either <see cref="TaskItemBarStroke"/> or <see cref="SummaryItemBarStroke"/> 
        /// depending on whether the underlying instance is an object of type <see cref="TaskItem"/> or <see cref="SummaryItem"/>
        /// </summary>
        public Brush ResolvedSummaryItemBarStroke
        {
            // Like ResolvedBarStroke, this is set by the derived class and only holds a brush
            // after UpdateColors has run.
            get { return (Brush)GetValue(ResolvedSummaryItemBarStrokeProperty); }
            set { SetValue(ResolvedSummaryItemBarStrokeProperty, value); }
        }

        /// <summary>
        /// This property takes the value of <see cref="DependencyLineBarStroke"/>
        /// </summary>
        public Brush ResolvedDependencyLineStroke
        {
            // This mirrors DependencyLineBarStroke once UpdateColors has run in the derived class.
            get { return (Brush)GetValue(ResolvedDependencyLineStrokeProperty); }
            set { SetValue(ResolvedDependencyLineStrokeProperty, value); }
        }

        #endregion
        
        #region Dependency property registration
        /// <summary>
        /// Identifies the <see cref="CustomColorBinding"/> dependency property
        /// </summary>
        public static readonly DependencyProperty CustomColorBindingProperty =
            DependencyProperty.Register("CustomColorBinding", typeof(BindingBase), typeof(GanttChartViewItemBase),
            new PropertyMetadata(null, CustomColorBindingChanged));

        /// <summary>
        /// Identifies the <see cref="BaseTimeScaleType"/> dependency property
        /// </summary>
        public static readonly DependencyProperty BaseTimeScaleTypeProperty =
            DependencyProperty.Register("BaseTimeScaleType", typeof(TimeScaleType), typeof(GanttChartViewItemBase), new PropertyMetadata(TimeScaleType.Hours, PropertyChangedCallback));

        /// <summary>
        /// Identifies the <see cref="TaskItemBarStroke"/> dependency property
        /// </summary>
        public static readonly DependencyProperty TaskItemBarStrokeProperty =
            DependencyProperty.Register("TaskItemBarStroke", typeof(Brush), typeof(GanttChartViewItemBase), new PropertyMetadata(null, DefaultColorsChanged));
        /// <summary>
        /// Identifies the <see cref="SummaryItemBarStroke"/> dependency property
        /// </summary>
        public static readonly DependencyProperty SummaryItemBarStrokeProperty =
            DependencyProperty.Register("SummaryItemBarStroke", typeof(Brush), typeof(GanttChartViewItemBase), new PropertyMetadata(null, DefaultColorsChanged));
        /// <summary>
        /// Identifies the <see cref="DependencyLineBarStroke"/> dependency property
        /// </summary>
        public static readonly DependencyProperty DependencyLineBarStrokeProperty =
            DependencyProperty.Register("DependencyLineBarStroke", typeof(Brush), typeof(GanttChartViewItemBase), new PropertyMetadata(null, DefaultColorsChanged));

        /// <summary>
        /// Identifies the <see cref="BaseTimeUnitWidth"/> dependency property
        /// </summary>
        public static readonly DependencyProperty BaseTimeUnitWidthProperty =
            DependencyProperty.Register("BaseTimeUnitWidth", typeof(double), typeof(GanttChartViewItemBase), new PropertyMetadata((double)25, PropertyChangedCallback));
        /// <summary>
        /// Identifies the <see cref="ViewStartTime"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ViewStartTimeProperty =
            DependencyProperty.Register("ViewStartTime", typeof(DateTime), typeof(GanttChartViewItemBase), new PropertyMetadata(DateTime.UtcNow, PropertyChangedCallback));
        /// <summary>
        /// Identifies the <see cref="ViewEndTime"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ViewEndTimeProperty =
            DependencyProperty.Register("ViewEndTime", typeof(DateTime), typeof(GanttChartViewItemBase), new PropertyMetadata(DateTime.UtcNow, PropertyChangedCallback));

        /// <summary>
        /// Identifies the <see cref="StartTime"/> dependency property
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.Register("StartTime", typeof(DateTime), typeof(GanttChartViewItemBase), new PropertyMetadata(DateTime.UtcNow, PropertyChangedCallback));
        /// <summary>
        /// Identifies the <see cref="EndTime"/> dependency property
        /// </summary>
        public static readonly DependencyProperty EndTimeProperty =
            DependencyProperty.Register("EndTime", typeof(DateTime), typeof(GanttChartViewItemBase), new PropertyMetadata(DateTime.UtcNow, PropertyChangedCallback));

        /// <summary>
        /// Identifies the <see cref="WorkTimeSchedule"/> dependency property
        /// </summary>
        public static readonly DependencyProperty WorkTimeScheduleProperty =
            DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(GanttChartViewItemBase),
            new PropertyMetadata((WorkTimeSchedule)null, PropertyChangedCallback));




        internal static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on properties owned by this class, so d is always an
            // item of this type.
            var gc = (d as GanttChartViewItemBase);
            // This one callback is shared by the time-scale, view range, item range, unit width
            // and schedule properties. A derived class can override OnBoundPropertyChanged to tell
            // them apart through e.Property. Without an override, every change redraws through
            // OnUpdateUI.
            gc.OnBoundPropertyChanged(e);
        }
        /// <summary>
        /// When overriden in a derived class would be called when any of the properties participating in this method has changed and will ensure
        /// that the change is implemented by calling <see cref="OnUpdateUI"/>
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnBoundPropertyChanged(DependencyPropertyChangedEventArgs e) { OnUpdateUI(); }

        /// <summary>
        /// Identifies the <see cref="ColorsChanged"/> dependency property
        /// </summary>
        private static readonly DependencyProperty ColorsChangedProperty =
            DependencyProperty.Register("ColorsChanged", typeof(bool), typeof(GanttChartViewItemBase), new PropertyMetadata(true, ColorsChangedChanged));


        /// <summary>
        /// Responds to changes in an item-specific color property by toggling <see cref="ColorsChanged"/>
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        protected static void ItemSpecificColorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            /*h.Desc reverse the value of ColorsChanged when any of 
             * TaskItemBarStroke, 
             * SummaryItemBarStroke or 
             * DependencyLineBarStroke has changed
             */
                var gc = (d as GanttChartViewItemBase);

                // Only the flip matters, not the stored value. Every change to ColorsChanged
                // reaches ColorsChangedChanged, so each stroke change triggers exactly one
                // UpdateColors.
                gc.ColorsChanged = !gc.ColorsChanged;
        }

        //Description: reverse the value of ColorsChanged when any of the default stroke brushes
        //has changed
        internal static void DefaultColorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
           
                var gc = (d as GanttChartViewItemBase);
                // The same toggle is used for the three default stroke properties. Any change to
                // TaskItemBarStroke, SummaryItemBarStroke or DependencyLineBarStroke ends in
                // UpdateColors through ColorsChangedChanged.
                gc.ColorsChanged = !gc.ColorsChanged;               
                              
        }


        private static void ColorsChangedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gc = (d as GanttChartViewItemBase);
            // This is the single place where a toggle of ColorsChanged turns into a colour
            // refresh. The toggle happens from property-changed callbacks, so it can run before
            // the derived constructor has finished.
            gc.UpdateColors();
        }



        /// <summary>
        /// Identifies the <see cref="ResolvedBarStroke"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ResolvedBarStrokeProperty =
            DependencyProperty.Register("ResolvedBarStroke", typeof(Brush), typeof(GanttChartViewItemBase), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="ResolvedSummaryItemBarStroke"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ResolvedSummaryItemBarStrokeProperty =
            DependencyProperty.Register("ResolvedSummaryItemBarStroke", typeof(Brush), typeof(GanttChartViewItemBase), new PropertyMetadata(null));
        /// <summary>
        /// Identifies the <see cref="ResolvedDependencyLineStroke"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ResolvedDependencyLineStrokeProperty =
            DependencyProperty.Register("ResolvedDependencyLineStroke", typeof(Brush), typeof(GanttChartViewItemBase), new PropertyMetadata(null));
        #endregion
    }

}
