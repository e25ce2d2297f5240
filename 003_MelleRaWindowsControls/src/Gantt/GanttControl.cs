/*
 * Wraps a Gantt chart and its companion table in one control. It derives its Model from its own
 * ItemsSource, and derives the flat ActivityViews and DependencyViews lists from Model, all
 * through converter bindings set up in the constructor. Selection made in the table is mirrored
 * into a private activity collection, which in turn sets IsSelected on each view. The indent,
 * outdent, move and remove operations change both the model's activity trees and the flat view
 * list, wrapped in DelayUpdates scopes. They rely on the row order and IndentLevel of
 * ActivityViews to find parents and siblings. Dependency highlighting walks predecessor and
 * successor chains through Model.Dependencies.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    using System;
    using System.Linq;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using System.Windows;
    using System.Diagnostics;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Collections.Specialized;
    using MelleRa.Windows.Controls.Gantt.Model;
    using MelleRa.Windows.Controls.Gantt.View;
    using MelleRa.Windows.Controls.Gantt.Utils;
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using MelleRa.Windows.Controls.Gantt.ValueConverters;
    using MelleRa.Windows.Controls.Gantt.UIConverters;

    /// <summary>
    /// Represents a GanttChart Control
    /// </summary>    
    public class GanttControl : GanttBase
    {
        #region Properties

        #region Brushes

        /// <summary>
        /// Identifies the <see cref="TaskItemBarFill"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TaskItemBarFillProperty =
            DependencyProperty.Register("TaskItemBarFill", typeof(Brush), typeof(GanttControl), null);

        /// <summary>
        /// Brush used to fill task bars. It is registered without metadata, so it stays null until
        /// it is set locally or by a style.
        /// </summary>
        public Brush TaskItemBarFill
        {
            get { return (Brush)GetValue(TaskItemBarFillProperty); }
            set { SetValue(TaskItemBarFillProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="TaskItemProgressFill"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TaskItemProgressFillProperty =
            DependencyProperty.Register("TaskItemProgressFill", typeof(Brush), typeof(GanttControl), null);

        /// <summary>
        /// Brush for the progress part of task bars; it has no default value and is null until set.
        /// </summary>
        public Brush TaskItemProgressFill
        {
            get { return (Brush)GetValue(TaskItemProgressFillProperty); }
            set { SetValue(TaskItemProgressFillProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="SummaryItemBarFill"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SummaryItemBarFillProperty =
            DependencyProperty.Register("SummaryItemBarFill", typeof(Brush), typeof(GanttControl), null);

        /// <summary>
        /// Fill brush for summary (parent) bars. Like the other brushes here, it has no registered
        /// default.
        /// </summary>
        public Brush SummaryItemBarFill
        {
            get { return (Brush)GetValue(SummaryItemBarFillProperty); }
            set { SetValue(SummaryItemBarFillProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="TaskItemBarStrokeProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TaskItemBarStrokeProperty =
            DependencyProperty.Register("TaskItemBarStroke", typeof(Brush), typeof(GanttControl), null);

        /// <summary>
        /// Outline brush for task bars, backed by TaskItemBarStrokeProperty; it is null unless
        /// assigned.
        /// </summary>
        public Brush TaskItemBarStroke
        {
            get { return (Brush)GetValue(TaskItemBarStrokeProperty); }
            set { SetValue(TaskItemBarStrokeProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="SummaryItemBarStrokeProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SummaryItemBarStrokeProperty =
            DependencyProperty.Register("SummaryItemBarStroke", typeof(Brush), typeof(GanttControl), null);

        /// <summary>
        /// Outline brush for summary bars, backed by SummaryItemBarStrokeProperty; it is null
        /// unless assigned.
        /// </summary>
        public Brush SummaryItemBarStroke
        {
            get { return (Brush)GetValue(SummaryItemBarStrokeProperty); }
            set { SetValue(SummaryItemBarStrokeProperty, value); }
        }
        #endregion

        #region Task Timebar Templates
        /// <summary>
        /// Identifies the <see cref="TaskBarAdornerTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TaskBarAdornerTemplateProperty =
            DependencyProperty.Register("TaskBarAdornerTemplate", typeof(ControlTemplate), typeof(GanttControl), null);

        /// <summary>
        /// Control template applied as an adorner over task bars; it is null unless supplied.
        /// </summary>
        public ControlTemplate TaskBarAdornerTemplate
        {
            get { return (ControlTemplate)GetValue(TaskBarAdornerTemplateProperty); }
            set { SetValue(TaskBarAdornerTemplateProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="TaskBarBackgroundTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TaskBarBackgroundTemplateProperty =
            DependencyProperty.Register("TaskBarBackgroundTemplate", typeof(ControlTemplate), typeof(GanttControl), null);

        /// <summary>
        /// Control template drawn behind task bars; it is null unless supplied.
        /// </summary>
        public ControlTemplate TaskBarBackgroundTemplate
        {
            get { return (ControlTemplate)GetValue(TaskBarBackgroundTemplateProperty); }
            set { SetValue(TaskBarBackgroundTemplateProperty, value); }
        }
        #endregion

        /// <summary>
        /// Created in the constructor with EnableRecordingActions set to false, so it starts
        /// without recording actions.
        /// </summary>
        public GanttControlActionManager ActionManager { get; private set; }

        #region AdjustDurationOnAssignment
        /// <summary>
        /// Plain backing field with no change notification; the constructor sets it to true.
        /// </summary>
        private bool m_adjustDurationOnAssignment;
        public bool AdjustDurationOnAssignment
        {
            get
            {
                return m_adjustDurationOnAssignment;
            }
            set
            {
                m_adjustDurationOnAssignment = value;
            }
        }
        #endregion 

        #region IsDepLinesReadOnly
        /// <summary>
        /// Identifies the <see cref="IsDepLinesReadOnly"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDepLinesReadOnlyProperty =
            DependencyProperty.Register("IsDepLinesReadOnly", typeof(bool), typeof(GanttControl), new PropertyMetadata(false));

        /// <summary>
        /// Defaults to false through the registered PropertyMetadata.
        /// </summary>
        public bool IsDepLinesReadOnly
        {
            get { return (bool)GetValue(IsDepLinesReadOnlyProperty); }
            set { SetValue(IsDepLinesReadOnlyProperty, value); }
        }
        #endregion
        
        #region DataConnection

        /// <summary>
        /// Built once in the constructor with this control as its argument, and never replaced
        /// afterwards.
        /// </summary>
        internal GanttControlDataConnection DataConnection { get; private set; }

        #endregion

        #region GanttModel
        /// <summary>
        /// Identifies the <see cref="Model"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(IGanttModel), typeof(GanttControl), new PropertyMetadata(null, ModelPropertyChanged));
        /// <summary>
        /// Gets the Gantt data model.
        /// </summary>
        /// <value>Model to Bind the gantt chart</value>
        public IGanttModel Model
        {
            get { return (IGanttModel)GetValue(ModelProperty); }
            // The constructor binds this property to ItemsSource through RefreshModelBinding, so
            // the binding normally supplies the value.
            internal set { SetValue(ModelProperty, value); }
        }


        /// <summary>
        /// Handles only the outgoing model: it detaches this control's handlers from it and then
        /// disposes it. A model that has been replaced through ItemsSource is therefore disposed as
        /// soon as the new one arrives.
        /// </summary>
        private static void ModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue != null)
            {
                var gantt = (GanttControl)sender;
                ((IGanttModel)args.OldValue).ShouldEnforceDependencyConstraintsOnActivity -= gantt.Model_ShouldEnforceDependencyConstraints;

                // The delegate removed is whatever ProvideWBSID holds now. The removal is skipped
                // entirely when that field is null.
                if (gantt.ProvideWBSID != null)
                    ((IGanttModel)args.OldValue).ProvideDefaultWBSID -= gantt.ProvideWBSID;

                ((IGanttModel)args.OldValue).Dispose();
            }
        }
        /// <summary>
        /// Re-raises the model's event with this control as the sender and the same args object, so
        /// a subscriber's changes to the args reach the model's caller.
        /// </summary>
        internal void Model_ShouldEnforceDependencyConstraints(object sender, EnforceDependencyConstraintsEventArgs args)
        {
            if (ShouldEnforceDependencyConstraintsOnActivity != null)
                ShouldEnforceDependencyConstraintsOnActivity(this, args);
        }

        #endregion

        /// <summary>
        /// Plain CLR property with no change notification or binding support. The equality check
        /// only avoids a redundant assignment.
        /// </summary>
        public DateTime ProjectStartDate
        {
            get { return projectStartDate; }
            set
            {
                if (projectStartDate != value)
                {
                    projectStartDate = value;
                }
            }
        }

        /// <summary>
        /// Initialised to today's date in UTC; the constructor assigns the same value again.
        /// </summary>
        private DateTime projectStartDate = DateTime.UtcNow.Date;

        /// <summary>
        /// Plain CLR property like ProjectStartDate; the constructor sets it 30 days after today's
        /// UTC date.
        /// </summary>
        public DateTime ProjectEndDate
        {
            get { return projectEndDate; }
            set
            {
                if (projectEndDate != value)
                {
                    projectEndDate = value;
                }
            }
        }
        private DateTime projectEndDate;

        /// <summary>
        /// Plain CLR property that defaults to ScheduleFrom.ProjectStartDate through its field
        /// initialiser.
        /// </summary>
        public ScheduleFrom ScheduleFrom
        {
            get { return scheduleFrom; }
            set
            {
                if (scheduleFrom != value)
                {
                    scheduleFrom = value;
                }
            }
        }

        private ScheduleFrom scheduleFrom = ScheduleFrom.ProjectStartDate;

        #region CanUserReorderRows
        /// <summary>
        /// Identifies the <see cref="CanUserReorderRows"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CanUserReorderRowsProperty =
            DependencyProperty.Register("CanUserReorderRows", typeof(bool), typeof(GanttControl), new PropertyMetadata(true));

        /// <summary>
        /// Defaults to true through the registered metadata.
        /// </summary>
        public bool CanUserReorderRows
        {
            get { return (bool)GetValue(CanUserReorderRowsProperty); }
            set { SetValue(CanUserReorderRowsProperty, value); }
        }
        #endregion
        
        #region CustomSourceListViewTemplate
        /// <summary>
        /// Identifies the <see cref="CustomSourceListViewTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CustomSourceListViewTemplateProperty =
            DependencyProperty.Register("CustomSourceListViewTemplate", typeof(ControlTemplate), typeof(GanttControl),
                new PropertyMetadata(null));

        /// <summary>
        /// Optional replacement template; its registered default is null.
        /// </summary>
        public ControlTemplate CustomSourceListViewTemplate
        {
            get { return (ControlTemplate)GetValue(CustomSourceListViewTemplateProperty); }
            set { SetValue(CustomSourceListViewTemplateProperty, value); }
        }
        #endregion 

        /// <summary>
        /// Identifies the Self dependency property.
        /// </summary>
        public static readonly DependencyProperty SelfProperty =
            DependencyProperty.Register("Self", typeof(GanttControl), typeof(GanttControl), new PropertyMetadata(null));

        /// <summary>
        /// The constructor assigns this control to it, so the public SelfProperty lets a binding
        /// reach the control through this value.
        /// </summary>
        private GanttControl Self
        {
            get { return (GanttControl)GetValue(SelfProperty); }
            set { SetValue(SelfProperty, value); }
        }
        #region TaskColorsBinding

        /// <summary>
        /// Identifies the <see cref="TaskColorsBinding"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TaskColorsBindingProperty =
            DependencyProperty.Register("TaskColorsBinding", typeof(BindingBase), typeof(GanttControl), new PropertyMetadata(null));

        /// <summary>
        /// Stores a BindingBase as a value rather than applying it; it is null unless set.
        /// </summary>
        public BindingBase TaskColorsBinding
        {
            get { return (BindingBase)GetValue(TaskColorsBindingProperty); }
            set { SetValue(TaskColorsBindingProperty, value); }
        }

        #endregion

        #region Data Bindings

        /// <summary>
        /// Binding descriptions in this region are stored, not applied here. The constructor gives
        /// paths to eight of them (Resources, ID, Name, IndentLevel, StartTime, Effort,
        /// PredecessorIndices, ProgressPercent), and the rest stay null until assigned.
        /// </summary>
        public Binding AssignedResourcesBinding { get; set; }

        public Binding ResourceNameBinding { get; set; }

        public Binding ResourceScheduleBinding { get; set; }

        private Binding resourceIDBinding;

        public Binding ResourceIDBinding
        {
            // Falls back to ResourceNameBinding while no ID binding is set. For example, with only
            // ResourceNameBinding = Binding("Name") assigned, reading this property returns that
            // same Name binding.
            get { return resourceIDBinding != null ? resourceIDBinding : ResourceNameBinding; }
            set { resourceIDBinding = value; }
        }

        public Binding IDBinding { get; set; }

        public Binding NameBinding { get; set; }

        public Binding IndentLevelBinding { get; set; }

        public Binding StartTimeBinding { get; set; }

        public Binding PreferredStartTimeBinding { get; set; }

        public Binding EffortBinding { get; set; }

        public Binding EndTimeBinding { get; set; }

        public Binding PredecessorIndicesBinding { get; set; }

        public Binding ProgressPercentBinding { get; set; }

        public Binding ScheduleBinding { get; set; }

        public Binding DescriptionBinding { get; set; }

        public Binding SortOrderBinding { get; set; }

        public Binding WBSIDBinding { get; set; }

        public Binding IsTaskReadOnlyBinding { get; set; }

        public Binding DependencyLineVisibilityBinding { get; set; }

        public Binding ToolTipContentBinding { get; set; }

        #endregion

        #region AssgnResourcesStringConverter

        /// <summary>
        /// Converter stored for assigned-resource text; it has no default and is null unless set.
        /// </summary>
        public IValueConverter AssgnResourcesStringConverter { get; set; }

        #endregion 


        /// <summary>
        /// Default constructor for GanttControl
        /// </summary>
        public GanttControl()
        {
            this.DefaultStyleKey = typeof(GanttControl);
            // Stores this control in SelfProperty before any bindings are created.
            Self = this;
            ActionManager = new GanttControlActionManager();
            // Recording is switched off before anything else touches the action manager.
            ActionManager.EnableRecordingActions = false;
            HighlightBehavior = GanttHighlightBehavior.None;
            // The data connection gets this control before the bindings below are attached.
            DataConnection = new GanttControlDataConnection(this);           

            // Writes the field directly, which has the same effect as the property setter because
            // that setter only assigns.
            projectStartDate = DateTime.UtcNow.Date;
            ProjectEndDate = DateTime.UtcNow.Date + TimeSpan.FromDays(30);
            // These two setters compare against fields that already hold true, so they do not push
            // anything to Model here.
            ValidateDependencySetting = true;
            EnforceDependencyConstraints = true;
            AutoCalculateSummaryTaskTimes = true;
            IsTaskReadOnlyBinding = null;
            CanShiftInProgressTasks = true;
            AdjustDurationOnAssignment = true;
            LagStringUnitsInHours = 1.0;

            // Default paths for the core bindings; the remaining binding properties are left null.
            this.AssignedResourcesBinding = new Binding("Resources");
            this.IDBinding = new Binding("ID");
            this.NameBinding = new Binding("Name");
            this.IndentLevelBinding = new Binding("IndentLevel");
            this.StartTimeBinding = new Binding("StartTime");
            this.EffortBinding = new Binding("Effort");
            this.PredecessorIndicesBinding = new Binding("PredecessorIndices");
            this.ProgressPercentBinding = new Binding("ProgressPercent");

            // The handler is attached and the read-only wrapper is created before the view
            // bindings exist. The wrapper exposes the same underlying collection, so changes made
            // through _selActivities appear in SelectedActivities.
            _selActivities = new ObservableCollection<IActivity>();
            _selActivities.CollectionChanged += _selActivities_CollectionChanged;
            _readOnlySelActivities = new ReadOnlyObservableCollection<IActivity>(_selActivities);
            // Model must be bound first, because the ActivityViews and DependencyViews bindings
            // below take Model as their source path.
            RefreshModelBinding();
            UpdateActivityViewsBinding();
            UpdateDepedencyViewsBinding();

            // WorkTimeSchedule follows Model.WorkTimeSchedule. OnWorkTimeScheduleChanged then
            // writes the value back to Model, keeping the two aligned.
            Binding binding = new Binding("Model.WorkTimeSchedule");
            binding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            this.SetBinding(GanttBase.WorkTimeScheduleProperty, binding);

            // GanttResources is produced from the whole Model object by
            // ModelToResourcesListConverter, and it updates whenever Model changes.
            binding = new Binding("Model");
            binding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            binding.Converter = new ModelToResourcesListConverter();
            this.SetBinding(GanttResourcesProperty, binding);
        }

        /// <summary>
        /// Binds Model to this control's own ItemsSource. ItemsSourceToModelConverter receives the
        /// control both in its constructor and as the converter parameter. Each call replaces the
        /// previous binding, and any resulting Model change runs ModelPropertyChanged, which
        /// disposes the old model.
        /// </summary>
        internal void RefreshModelBinding()
        {
            var sourceBinding = new Binding("ItemsSource");
            sourceBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            sourceBinding.Converter = new ItemsSourceToModelConverter(this);
            sourceBinding.ConverterParameter = this;

            this.SetBinding(ModelProperty, sourceBinding);
        }
        /// <summary>
        /// Hands the base class the table that was registered through NotifyGanttTableLoad or
        /// NotifyGanttTableTemplateApplied; it is null before either call.
        /// </summary>
        protected internal override IGanttTableBase GetGanttTable()
        {
            return this.IGanttTable;
        }

        /// <summary>
        /// Returns true when CanShiftActivity has no subscribers. Otherwise it raises the event
        /// with one shared args object and returns the opposite of its final Cancel value, so with
        /// several subscribers the last one to set Cancel decides.
        /// </summary>
        internal bool CanShiftActivityInternal(IActivity activity)
        {
            if (CanShiftActivity != null)
            {
                var cancelArgs = new CancellableActivityEventArgs(activity);
                CanShiftActivity(this, cancelArgs);
                return !cancelArgs.Cancel;
            }
            return true;
        }

        #region ResourceItemsSource

        /// <summary>
        /// Plain settable sequence of resources; it has no change notification.
        /// </summary>
        public IEnumerable ResourceItemsSource { get; set; }

        #endregion

        /// <summary>
        /// Identifies the <see cref="GanttResources"/> dependency property.
        /// </summary>
        internal static readonly DependencyProperty GanttResourcesProperty = DependencyProperty.Register(
                    "GanttResources", typeof(GanttResourcesCollection), typeof(GanttControl), new PropertyMetadata(null));

        /// <summary>
        /// The constructor binds this property to Model through ModelToResourcesListConverter. The
        /// setter is private, so outside code only reads it.
        /// </summary>
        public GanttResourcesCollection GanttResources
        {
            get { return (GanttResourcesCollection)GetValue(GanttResourcesProperty); }
            private set { SetValue(GanttResourcesProperty, value); }
        }

        #region ActivityBars

        /// <summary>
        ///The display representation of <see cref="Model"/>. 
        /// </summary>
        public GanttFlatActivitiesList ActivityViews
        {
            // The constructor binds this property to Model through ModelToListConverter. Filter
            // and ResetFilters rebind it, which produces a fresh list.
            get { return (GanttFlatActivitiesList)GetValue(ActivityViewsProperty); }
            set { SetValue(ActivityViewsProperty, value); }
        }

        public static readonly DependencyProperty ActivityViewsProperty =
            DependencyProperty.Register("ActivityViews", typeof(GanttFlatActivitiesList), typeof(GanttControl), new PropertyMetadata(null, ActivityViewsChanged));

        /// <summary>
        /// Moves the RowVisiblityChanged subscription from the old list to the new one, so only the
        /// current list can trigger scrollbar updates. A null old or new value is skipped.
        /// </summary>
        private static void ActivityViewsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            GanttControl owner = sender as GanttControl;
            if (args.OldValue != null)
            {
                GanttFlatActivitiesList oldValue = args.OldValue as GanttFlatActivitiesList;

                oldValue.RowVisiblityChanged -= owner.list_RowVisiblityChanged;
            }
            if (args.NewValue != null)
            {
                GanttFlatActivitiesList newValue = args.NewValue as GanttFlatActivitiesList;

                newValue.RowVisiblityChanged += owner.list_RowVisiblityChanged;
            }
        }

        /// <summary>
        /// A change in row visibility alters the table's content height, so the vertical scrollbar
        /// is refreshed, but only once a table has been registered.
        /// </summary>
        private void list_RowVisiblityChanged(object sender, EventArgs e)
        {
            if (IGanttTable != null)
                IGanttTable.UpdateVerticalScrollBar();
        }

        #endregion

        #region DependencyBars

        /// <summary>
        /// Identifies the <see cref="DependencyViews"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DependencyViewsProperty =
            DependencyProperty.Register("DependencyViews", typeof(GanttFlatDependenciesList), typeof(GanttControl), new PropertyMetadata(null));

        /// <summary>
        /// Gets the display representation of <see cref="Model"/>.
        /// </summary>
        public GanttFlatDependenciesList DependencyViews
        {
            // Bound to Model through ModelToDependenciesListConverter in the constructor and
            // rebound after filtering.
            get { return (GanttFlatDependenciesList)GetValue(DependencyViewsProperty); }
            private set { SetValue(DependencyViewsProperty, value); }
        }
        #endregion       

        /// <summary>
        /// Returns null when no table is registered or when the registered table is another
        /// IGanttTable implementation.
        /// </summary>
        public GanttTable GanttTable
        {
            get { return IGanttTable as GanttTable; }
        }

        private IGanttTable _ganttTable;

        /// <summary>
        /// Set only through the two Notify methods. A change calls the inherited
        /// RaiseTemplateApplied, and CanRaiseTemplateApplied below reports readiness only when both
        /// the table and GanttChart exist.
        /// </summary>
        public IGanttTable IGanttTable
        {
            get { return _ganttTable; }
            private set
            {
                if (_ganttTable != value)
                {
                    _ganttTable = value;
                    RaiseTemplateApplied();
                }
            }
        }

        /// <summary>
        /// Both halves, the table and the chart, must be present before template-applied
        /// notifications are allowed.
        /// </summary>
        protected override bool CanRaiseTemplateApplied()
        {
            if (IGanttTable != null && GanttChart != null)
                return true;
            return false;
        }

        #region EnforceDependencyConstraints

        /// <summary>
        /// Cached value of the setting. Model receives it only when the setter sees an actual
        /// change while a Model exists.
        /// </summary>
        private bool _enfDepConstr = true;

        /// <summary>
        /// A Model that arrives after the value was set does not get it from this setter.
        /// </summary>
        public bool EnforceDependencyConstraints
        {
            get { return _enfDepConstr; }
            set
            {
                if (_enfDepConstr != value)
                {
                    _enfDepConstr = value;
                    if (Model != null)
                        Model.EnforceDependencyConstraints = value;
                }
            }
        }
        #endregion

        private bool _valDepSetting = true;

        /// <summary>
        /// Same pattern as EnforceDependencyConstraints: the value is forwarded to Model only at
        /// the moment it changes, and only if Model is non-null.
        /// </summary>
        public bool ValidateDependencySetting
        {
            get { return _valDepSetting; }
            set
            {
                if (_valDepSetting != value)
                {
                    _valDepSetting = value;
                    if (Model != null)
                        Model.ValidateDependencySetting = value;
                }
            }
        }

        /// <summary>
        /// Plain property; the constructor sets it to 1.0.
        /// </summary>
        public double LagStringUnitsInHours { get; set; }

        #region AutoCalculateSummaryTaskTimes

        /// <summary>
        /// Plain flag with no notification; the constructor sets it to true.
        /// </summary>
        private bool _autoCalcSumTasks;
        public bool AutoCalculateSummaryTaskTimes
        {
            get
            {
                return _autoCalcSumTasks;
            }
            set
            {
                _autoCalcSumTasks = value;
            }
        }
        #endregion

        #region CanShiftInProgressTask
        /// <summary>
        /// Plain flag; the constructor sets it to true.
        /// </summary>
        private bool _canShiftInProgressTask;

        public bool CanShiftInProgressTasks
        {
            get
            {
                return _canShiftInProgressTask;
            }
            set
            {
                _canShiftInProgressTask = value;
            }
        }
        #endregion

        #region Region Control template's children  

        public override void OnApplyTemplate()
        {
            var container = this.GetTemplateChild("GanttTableContainerContentControl") as ContentControl;
            base.OnApplyTemplate();
        }
        #endregion

        #region SelectionChanged

        /// <summary>
        /// Cached mode. It is copied to the table when it changes and again in
        /// SetupScrollBarBindings, so a mode set before the table loads still reaches it.
        /// </summary>
        private DataGridSelectionMode _selectionMode;
        public DataGridSelectionMode SelectionMode
        {
            get
            {
                return _selectionMode;
            }
            set
            {
                if (_selectionMode != value)
                {
                    _selectionMode = value;
                    if (IGanttTable != null)
                        IGanttTable.SelectionMode = _selectionMode;
                }
            }
        }

        /// <summary>
        /// Returns null until a table is registered. After that it always returns the same
        /// read-only wrapper over _selActivities.
        /// </summary>
        public ReadOnlyObservableCollection<IActivity> SelectedActivities
        {
            get
            {
                if (IGanttTable != null)
                    return _readOnlySelActivities;
                return null;
            }
        }
        /// <summary>
        /// The getter reads the table's current single selection and maps it back to its activity.
        /// The setter looks up the activity's view through the ActivityViews indexer, and null
        /// clears the selection. Both do nothing without a table.
        /// </summary>
        public IActivity SelectedActivity
        {
            get
            {
                if (IGanttTable != null && IGanttTable.SelectedItem != null)
                    return (IGanttTable.SelectedItem as IActivityView).Activity;
                return null;
            }
            set
            {
                if (IGanttTable != null)
                {
                    if (value != null)
                        IGanttTable.SelectedItem = ActivityViews[value];
                    else
                        IGanttTable.SelectedItem = null;
                }
            }
        }

        ObservableCollection<IActivity> _selActivities;
        ReadOnlyObservableCollection<IActivity> _readOnlySelActivities;

        /// <summary>
        /// Mirrors membership changes of _selActivities onto each view's IsSelected flag. Removed
        /// activities are checked with Contains first, because their rows may already have left the
        /// flat list.
        /// </summary>
        void _selActivities_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Nothing is mirrored before the ActivityViews binding has produced a list.
            if (ActivityViews == null) return;
            
            if(e.OldItems != null)
            {
                foreach(var item in e.OldItems)
                {
                    IActivity act = (IActivity)item;
                    if(ActivityViews.Contains(act))
                    {
                        GanttActivityView view = ActivityViews[act] as GanttActivityView;
                        if(view != null)
                            view.IsSelected = false;
                    }
                }
            }
            if(e.NewItems != null)
            {
                foreach(var item in e.NewItems)
                {
                    IActivity act = (IActivity)item;
                    GanttActivityView view = ActivityViews[act] as GanttActivityView;
                    if (view != null)
                        view.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Copies table selection changes into _selActivities, which runs
        /// _selActivities_CollectionChanged and updates view flags, and then re-raises the event.
        /// SelectionChanged is a routed event, so events bubbling up from nested selectors are
        /// ignored by the OriginalSource check.
        /// </summary>
        void GanttTableGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != GanttTable)
                return;

            if (e.RemovedItems != null)
            {
                foreach (var item in e.RemovedItems)
                {
                    GanttActivityView view = ((GanttActivityView)item);
                    _selActivities.Remove(view.Activity);
                }
            }
            if (e.AddedItems != null)
            {
                foreach (var item in e.AddedItems)
                {
                    GanttActivityView view = ((GanttActivityView)item);
                    // An added row counts only if its activity still has a view in ActivityViews.
                    if (ActivityViews.Contains(view.Activity))
                        _selActivities.Add(view.Activity);
                }
            }

            OnSelectionChanged(e);
        }
        /// <summary>
        /// Forwards the table's args unchanged, with this control as the sender.
        /// </summary>
        protected void OnSelectionChanged(SelectionChangedEventArgs args)
        {
            if (SelectionChanged != null)
                SelectionChanged(this, args);
        }

        public event SelectionChangedEventHandler SelectionChanged;
        #endregion

        /// <summary>
        /// In Extended mode with either Ctrl key held, toggles the item in the table's
        /// SelectedItems. Otherwise it replaces the selection with this single item. It does
        /// nothing without a table.
        /// </summary>
        internal void SelectItem(object item)
        {
            if (IGanttTable != null)
            {
                if (IGanttTable.SelectionMode == DataGridSelectionMode.Extended &&
                        (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                    if (IGanttTable.SelectedItems.Contains(item))
                        IGanttTable.SelectedItems.Remove(item);
                    else
                        IGanttTable.SelectedItems.Add(item);
                }
                else
                    IGanttTable.SelectedItem = item;
            }
        }

        /// <summary>
        /// Internal entry point that lets other classes raise ActivityTimeChanged through the
        /// overridable OnActivityTimeChanged.
        /// </summary>
        internal void RaiseActivityTimeChanged(IActivity activity, ActivityTimeChangeType type, DateTime setTime)
        {
            OnActivityTimeChanged(activity, type, setTime);
        }

        /// <summary>
        /// Raises the <see cref="ActivityTimeChanged"/> event.
        /// </summary>
        protected virtual void OnActivityTimeChanged(IActivity activity, ActivityTimeChangeType type, DateTime setTime)
        {
            if (ActivityTimeChanged != null)
                ActivityTimeChanged(this, new ActivityTimeChangedEventArgs(activity, type, setTime));
        }

        /// <summary>
        /// Occurs when the start time or effort or end time of any activity changes.
        /// </summary>
        public event EventHandler<ActivityTimeChangedEventArgs> ActivityTimeChanged;

        #region Filtering

        /// <summary>
        /// Passed to Model.Filter together with FilterActivites; ResetFilters ignores it and passes
        /// null.
        /// </summary>
        public FilterOptions FilterOptions { get; set; }
        #endregion

        /// <summary>
        /// Raised only by forwarding from the current model, through
        /// Model_ShouldEnforceDependencyConstraints.
        /// </summary>
        public event ShouldEnforceDependencyConstraintsHandler ShouldEnforceDependencyConstraintsOnActivity;

        /// <summary>
        /// Occurs whenever an activity progress is updated and can potentially shift its succcessors. 
        /// The subscriber to this event can cancel the event by setting the Cancel property of the event args to true. 
        /// </summary>
        public event EventHandler<CancellableActivityEventArgs> CanShiftActivity;

        /// <summary>
        /// Public callback field handed to Model.Filter by Filter.
        /// </summary>
        public FilterActivitesCallback FilterActivites;

        /// <summary>
        /// Filters the model, then rebinds ActivityViews and DependencyViews with fresh converter
        /// instances, so both lists are rebuilt from the filtered model. It does nothing when Model
        /// is null.
        /// </summary>
        public void Filter()
        {
            if (Model != null)
            {
                Model.Filter(FilterActivites, FilterOptions);
                UpdateActivityViewsBinding();
                UpdateDepedencyViewsBinding();
            }
        }
        /// <summary>
        /// Clears filtering by passing a null callback and null options to Model.Filter, then
        /// rebuilds both view lists in the same way as Filter.
        /// </summary>
        public void ResetFilters()
        {
            if (Model != null)
            {
                Model.Filter(null, null);
                UpdateActivityViewsBinding();
                UpdateDepedencyViewsBinding();
            }
        }

        #region CustomProgressCalculation
        /// <summary>
        /// Public callback field; this class stores it but does not call it.
        /// </summary>
        public CustomProgressCalculationCallback CustomProgressCalculation;
        #endregion 

        /// <summary>
        /// Each call creates a new binding and a new ModelToListConverter, which replaces the
        /// previous binding and makes WPF evaluate the conversion again.
        /// </summary>
        private void UpdateActivityViewsBinding()
        {
            Binding binding = new Binding("Model");
            binding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            binding.Converter = new ModelToListConverter(this);
            this.SetBinding(ActivityViewsProperty, binding);
        }

        /// <summary>
        /// Same as UpdateActivityViewsBinding, for the dependency lines.
        /// </summary>
        private void UpdateDepedencyViewsBinding()
        {
            Binding binding = new Binding("Model");
            binding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            binding.Converter = new ModelToDependenciesListConverter(this);
            this.SetBinding(DependencyViewsProperty, binding);
        }

        /// <summary>
        /// Delegates to the model's calendar-aware conversion. Without a model, the schedule is
        /// ignored and plain arithmetic is used: start 09:00 with 2 hours of effort gives start
        /// 09:00 and finish 11:00.
        /// </summary>
        public void ConvertToValidTimes(DateTime startTime, TimeSpan effort, WorkTimeSchedule schedule,
            ref DateTime adjustedStart, ref DateTime adjustedFinish)
        {
            if (Model != null)
            {
                Model.ConvertToValidTimes(startTime, effort, schedule, ref adjustedStart, ref adjustedFinish);
            }
            else
            {
                adjustedStart = startTime;
                adjustedFinish = adjustedStart + effort;
            }
        }

        #region Sync GanttTable

        /// <summary>
        /// Registers the table and hooks its selection and scrollbar events. Each call adds another
        /// subscription to those events.
        /// </summary>
        public void NotifyGanttTableLoad(IGanttTable ganttTable)
        {
            IGanttTable = ganttTable;
            SetupScrollBarBindings();
        }

        /// <summary>
        /// Only records the table and does not hook any events, unlike NotifyGanttTableLoad.
        /// </summary>
        public void NotifyGanttTableTemplateApplied(IGanttTable ganttTable)
        {
            IGanttTable = ganttTable;
        }

        /// <summary>
        /// Pushes the cached SelectionMode to the table, then subscribes to its SelectionChanged
        /// event and to the vertical scrollbar's ValueChanged event when the scrollbar exists.
        /// </summary>
        internal void SetupScrollBarBindings()
        {
            if (IGanttTable != null)
            {
                IGanttTable.SelectionMode = this.SelectionMode;
                IGanttTable.SelectionChanged += GanttTableGrid_SelectionChanged;

                if (IGanttTable.VerticalScrollBar != null)
                {
                    IGanttTable.VerticalScrollBar.ValueChanged += VerticalScrollBar_ValueChanged;
                }
            }
        }

        /// <summary>
        /// The base handling runs first, and then the new schedule is copied into Model when one is
        /// present.
        /// </summary>
        protected override void OnWorkTimeScheduleChanged()
        {
            base.OnWorkTimeScheduleChanged();

            if (Model != null)
                Model.WorkTimeSchedule = WorkTimeSchedule;
        }
        #endregion

        /// <summary>
        /// Removes an activity and its whole subtree, and returns the removed activities in
        /// depth-first pre-order. For example, A with children B (which has child C) and D returns
        /// [A, B, C, D]. Views are removed before the model entries, and then sibling sort orders
        /// are renumbered from the parent.
        /// </summary>
        public List<IActivity> RemoveActivity(int activityId)
        {
            // The DelayUpdates scope is disposed when the using block ends, including when the
            // not-found exception is thrown.
            using (new DelayUpdates())
            {
                IActivity activity = Model[activityId];
                // An unknown id is reported with a general Exception that includes the id.
                if (activity == null)
                    throw new Exception(string.Format("An activity corresponding to the specified id: {0}, could not be found", activityId));

                List<IActivity> activityHierarchy = new List<IActivity>();
                // The list is built before removal, while the children are still attached to the
                // activity.
                BuildActivityHierarchyList(activity, activityHierarchy);
                
                IActivity parent = activity.Parent;
                // Only an activity that has a row in the flat list has views to remove.
                if (ActivityViews.Contains(activity))
                {
                    var view = ActivityViews[activity];
                    int index = ActivityViews.IndexOf(view);
                    RecursivelyRemoveViews(view);
                }
                // Removal from the parent's children (or from the roots when parent is null)
                // happens after the views are gone.
                Model.RemoveActivity(parent, activity);
                Model.UpdateSortOrderFrom(parent);
                return activityHierarchy;
            }

        }

        /// <summary>
        /// Adds the node first and then each child subtree in order, which gives a pre-order list.
        /// </summary>
        private void BuildActivityHierarchyList(IActivity activity, List<IActivity> list)
        {
            list.Add(activity);
            foreach (var child in activity.ChildActivities)
                BuildActivityHierarchyList(child, list);
        }

        /// <summary>
        /// Children are removed before their parent, and they are looked up only when the parent is
        /// expanded. Each view is detached from its parent view before RemoveAndDispose takes it
        /// out of the flat list.
        /// </summary>
        private void RecursivelyRemoveViews(IActivityView view)
        {
            if (view.IsExpanded)
            {
                foreach (var item in view.Activity.ChildActivities)
                {
                    if (ActivityViews.Contains(item))
                    {
                        var childView = ActivityViews[item];
                        RecursivelyRemoveViews(childView);
                    }
                }
            }
            view.ReparentView(null);
            ActivityViews.RemoveAndDispose(view);
        }

        /// <summary>
        /// True when some earlier row at the same indent level can become the parent without
        /// crossing a shallower row. With levels [0, 1, 1], row 2 finds row 1 and can indent. Row 0
        /// never can.
        /// </summary>
        public bool CanIndent(IActivityView activityView)
        {
            int index = ActivityViews.IndexOf(activityView);
            if (index > 0)
            {
                var parentView = GetParentableActivityView(index - 1, activityView.IndentLevel);
                if (parentView != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Makes the nearest earlier sibling-level row the new parent of activityView, and places
        /// the activity after that parent's last visible child or at the end of its children. The
        /// model is reparented first and the view second.
        /// </summary>
        public void Indent(IActivityView activityView)
        {
            int index = ActivityViews.IndexOf(activityView);
            if (index > 0)
            {
                var parentView = GetParentableActivityView(index - 1, activityView.IndentLevel);
                if (parentView != null)
                {
                    using (new DelayUpdates())
                    {
                        Model.PrepareParenting(parentView.Activity, activityView.Activity);

                        var deps = Model.Dependencies;
                        if (deps != null)
                        {
                            // A parent candidate that has a FinishToFinish or StartToFinish
                            // dependency is rejected with a message box, and no activity is moved.
                            if (deps.IsActivityFinishDependentOnAnother(parentView.Activity))
                            {
                                MessageBox.Show("New parent cannot have a FinishToFinish or StartToFinish dependency.");
                                return;
                            }
                        }

                        // A collapsed parent takes the activity at the end of its children. An
                        // expanded one takes it just after the nearest row above at the child
                        // level. For example, if the last visible child Y of P sits at child index
                        // 1, the new index is 2. Without such a row, the index stays 0.
                        int parentIndex = 0;
                        if (!parentView.IsExpanded)
                            parentIndex = parentView.Activity.ChildActivities.Count;
                        else
                        {
                            int newParentIndex = LookForViewWithIndentLevel(activityView.IndentLevel + 1, index - 1, false);
                            if (newParentIndex != -1)
                            {
                                parentIndex = parentView.Activity.ChildActivities.IndexOf(ActivityViews[newParentIndex].Activity) + 1;
                            }
                        }

                        ReparentActivity(activityView, parentView, parentIndex);
                        activityView.ReparentView(parentView);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the activity from its current list (the parent's children or the model roots)
        /// and inserts it into the new one. It returns the position just after the inserted
        /// activity, so callers can thread the value through repeated calls and keep the moved
        /// items in order.
        /// </summary>
        private int ReparentActivity(IActivityView activityView, IActivityView newParent, int newIndex)
        {
            int oldActIndex = -1;
            if (activityView.ParentActivity != null)
            {
                oldActIndex = activityView.ParentActivity.ChildActivities.IndexOf(activityView.Activity);
                activityView.ParentActivity.ChildActivities.Remove(activityView.Activity);
            }
            else
            {
                oldActIndex = Model.Activities.IndexOf(activityView.Activity);
                Model.Activities.Remove(activityView.Activity);
            }

            // The preferred start time is re-applied while the activity is detached from both its
            // old and its new parent.
            Model.ApplyPreferredStartTimeOnActivity(activityView.Activity, activityView.Activity.PreferredStartTime);

            // Removal from the same parent shifts later positions down by one. For example, with
            // children [A, B, C, D], moving A (old 0) to 3 becomes index 2, which gives [B, C, A,
            // D] and returns 3.
            if (newParent == activityView.ParentView && newIndex > oldActIndex)
                newIndex--;
            if (newParent != null)
            {
                // For a parent, a negative index means append, and the returned value is the new
                // child count.
                if (newIndex < 0)
                {
                    newParent.Activity.ChildActivities.Add(activityView.Activity);
                    return newParent.Activity.ChildActivities.Count;
                }
                else
                {
                    newParent.Activity.ChildActivities.Insert(newIndex, activityView.Activity);
                    return newIndex + 1;
                }
            }
            else
            {
                // For the root list, a negative index is clamped to 0, so the activity goes first.
                if (newIndex < 0)
                    newIndex = 0;

                Model.Activities.Insert(newIndex, activityView.Activity);
                return newIndex + 1;
            }
        }

        /// <summary>
        /// Moves an activity one level up, placing it right after its old parent among the
        /// grandparent's children (or among the roots). The siblings that followed it then become
        /// its children, so the row order stays the same. For example, outdenting B under P with
        /// children [A, B, C] makes B a root after P with C as its child.
        /// </summary>
        public void Outdent(IActivityView activityView)
        {
            using (new DelayUpdates())
            {
                int index = ActivityViews.IndexOf(activityView);
                int indentLevel = activityView.IndentLevel;
                if (index > 0 && indentLevel > 0)
                {
                    if (indentLevel > 1)
                    {
                        // The row two levels up, found without crossing a shallower row, is the
                        // grandparent that will receive the activity.
                        var parentView = GetParentableActivityView(index - 1, indentLevel - 2);
                        if (parentView != null)
                        {
                            // A position after the old parent places the activity directly below
                            // it. If the old parent is not found, the index stays -1, which makes
                            // ReparentActivity append.
                            int parentIndex = parentView.Activity.ChildActivities.IndexOf(activityView.ParentActivity);
                            if (parentIndex != -1)
                                parentIndex++;

                            ReparentActivity(activityView, parentView, parentIndex);
                            activityView.ReparentView(parentView);
                        }
                    }
                    else if (indentLevel == 1) // top-level activity
                    {
                        // The nearest level-0 row above is the activity's root ancestor, and the
                        // activity is inserted right after it in Model.Activities.
                        int topLevelIndex = LookForViewWithIndentLevel(0, index - 1, false);
                        int nextRootIndex = Model.Activities.IndexOf(ActivityViews[topLevelIndex].Activity) + 1;

                        ReparentActivity(activityView, null, nextRootIndex);
                        activityView.ReparentView(null);
                    }

                    // These indices are the following rows at the old level, up to the first
                    // shallower row.
                    var childrenIndexes = GetActivitiesToBeMadeChildren(index + 1, indentLevel);

                    // Snapshot of the flat list taken before the loop, so the indices from
                    // GetActivitiesToBeMadeChildren refer to the rows as they stood before these
                    // moves.
                    var actViews = ActivityViews.ToList();
                    foreach (int i in childrenIndexes)
                    {
                        // Index -1 appends each former sibling to the end of the outdented
                        // activity's children, in their old order.
                        ReparentActivity(actViews[i], activityView, -1);
                        actViews[i].ReparentView(activityView);
                    }

                }

                // Runs even when no move happened, for example on row 0 or on a root activity.
                Model.ApplyPreferredStartTimeOnActivity(activityView.Activity, activityView.Activity.PreferredStartTime);
            }
        }

        /// <summary>
        /// Collapses each root's subtree, visiting children before parents; Model must be set.
        /// </summary>
        public void CollapseAll()
        {
            foreach (var activity in Model.Activities)
                CollapseAllRecursive(activity);
        }

        /// <summary>
        /// Post-order traversal: descendants are collapsed first, and then the activity itself if
        /// it is a parent. Activities without a row in the flat list are skipped together with
        /// their subtrees.
        /// </summary>
        private void CollapseAllRecursive(IActivity activity)
        {
            if (ActivityViews.Contains(activity))
            {
                var parentView = ActivityViews[activity];

                foreach (var child in parentView.Activity.ChildActivities)
                {
                    CollapseAllRecursive(child);
                }

                if (parentView.IsParent)
                    parentView.IsExpanded = false;
            }
        }

        /// <summary>
        /// Expands each root's subtree; Model must be set.
        /// </summary>
        public void ExpandAll()
        {
            foreach (var activity in Model.Activities)
                ExpandAllRecursive(activity);
        }

        /// <summary>
        /// Pre-order traversal: the parent is expanded before its children are visited, the reverse
        /// of CollapseAllRecursive.
        /// </summary>
        private void ExpandAllRecursive(IActivity activity)
        {
            if (ActivityViews.Contains(activity))
            {
                var parentView = ActivityViews[activity];

                if (parentView.IsParent)
                    parentView.IsExpanded = true;

                foreach (var child in parentView.Activity.ChildActivities)
                {
                    ExpandAllRecursive(child);
                }
            }
        }

        /// <summary>
        /// Asks the chart to show the activity's start time. A null view is ignored, and the method
        /// throws if GanttChart is not available yet.
        /// </summary>
        public void BringTaskIntoView(IActivityView selectedView)
        {
            if (selectedView != null)
            {
                DateTime startDate = selectedView.Activity.StartTime;

                if (GanttChart == null)
                    throw new Exception("The GanttChart is not loaded yet. Call this method after the GanttChart loads.");
                GanttChart.BringTimeIntoView(startDate);
            }
        }

        /// <summary>
        /// Returns the flat-list index of the last visible row in the view's subtree. With rows P,
        /// A, A1, B, where B is P's last unfiltered child and is collapsed, it returns 3. A
        /// collapsed or childless view returns its own index.
        /// </summary>
        public int GetIndexOfLastDescendant(IActivityView destview)
        {
            if (destview.Activity.ChildActivities.Count > 0 && destview.IsExpanded)
            {
                var lastChild = GetLastUnfilteredOutActivity(destview.Activity);
                if (lastChild != null)
                {
                    var lastChildView = ActivityViews[lastChild];
                    int descendantIndex = GetIndexOfLastDescendant(lastChildView);
                    if (descendantIndex != -1)
                        return descendantIndex;
                    return ActivityViews.IndexOf(lastChildView);
                }
            }
            return ActivityViews.IndexOf(destview);
        }

        /// <summary>
        /// Scans from the end and returns the last child that is not filtered out, or null when
        /// every child is.
        /// </summary>
        private IActivity GetLastUnfilteredOutActivity(IActivity parent)
        {
            for (int i = parent.ChildActivities.Count - 1; i >= 0; i--)
            {
                var child = parent.ChildActivities[i];
                if (!child.IsFilteredOut)
                    return child;
            }
            return null;
        }

        /// <summary>
        /// Returns an empty list rather than null when there is no model.
        /// </summary>
        public List<IActivity> GetCriticalPathActivities(TimeSpan timeBuffer)
        {
            if (Model != null)
            {
                return Model.GetCriticalActivities(timeBuffer);
            }
            return new List<IActivity>();
        }

        /// <summary>
        /// Forwards to the model; it does nothing without one.
        /// </summary>
        public void LevelResources(bool includeCompletingTasks, DateTime start)
        {
            if (Model != null)
                Model.LevelResources(includeCompletingTasks, start);
        }

        /// <summary>
        /// Returns the visual for the chart row at index. It finds the first task bar under the
        /// host and takes that bar's parent Panel, whose children are indexed like the table rows.
        /// The exceptions describe a template that does not match this layout.
        /// </summary>
        protected override Visual GetMatchingChartRow(int index)
        {
            if (TaskItemsControlHost == null)
                throw new Exception("GanttControl.TaskItemsControlHost is found to be null. This could happen if the GanttControl's " +
                  "template was customized in an unsupported way.");

            var taskItem = TaskItemsControlHost.GetChild<GanttTaskItemBar>(false);
            var container = VisualTreeHelper.GetParent(taskItem) as Panel;
            if(container == null)
                throw new Exception("Could not find the StackPanel that contains the GanttTaskItemBars. This could happen if the GanttControl's " +
                   "template was customized in an unsupported way.");
            return (Visual)container.Children[index];
        }

        /// <summary>
        /// Tells the base class to align the chart with the table by row position.
        /// </summary>
        protected override bool ShouldSyncChartToTableByRowPosition()
        {
            return true;
        }

        /// <summary>
        /// Forwards to the flat activity list.
        /// </summary>
        protected override void RefreshDisplayIndexOfChildren()
        {
            ActivityViews.RefreshDisplayIndexOfChildren();
        }

        /// <summary>
        /// Cached on first access and not looked up again afterwards.
        /// </summary>
        private GanttTaskItemsControl _taskItemsControlHost;

        /// <summary>
        /// The first read searches GanttChart.TopContentControl, so GanttChart must be loaded by
        /// then.
        /// </summary>
        public Control TaskItemsControlHost
        {
            get
            {
                if (_taskItemsControlHost == null)
                {
                    _taskItemsControlHost = this.GanttChart.TopContentControl.GetChild<GanttTaskItemsControl>(false);
                }
                return _taskItemsControlHost;
            }
        }

        /// <summary>
        /// Counts the rows shown under an expanded activity. Each child not filtered out counts one,
        /// plus its own visible descendants, and a collapsed activity counts zero. Example: an expanded activity
        /// whose children are an expanded one with two leaves and a collapsed one with three gives
        /// 1 + 2 + 1 = 4.
        /// </summary>
        private int GetVisibleChildCount(IActivity activity)
        {
            if (activity.ChildActivities.Count == 0 || !activity.IsExpanded)
                return 0;

            int visible = 0;
            foreach (var child in activity.ChildActivities)
            {
                if (child.IsFilteredOut)
                    continue;
                visible++;
                visible += GetVisibleChildCount(child);
            }

            return visible;
        }

        /// <summary>
        /// Collects the indices of the rows at exactly indentLevel, starting at index and stopping
        /// at the first shallower row. For example, levels [1, 2, 1, 0] from index 5 with
        /// indentLevel 1 give [5, 7].
        /// </summary>
        private List<int> GetActivitiesToBeMadeChildren(int index, int indentLevel)
        {
            var list = new List<int>();
            for (int i = index; i < ActivityViews.Count; i++)
            {
                if (ActivityViews[i].IndentLevel < indentLevel)
                {
                    break;
                }
                if (ActivityViews[i].IndentLevel == indentLevel)
                    list.Add(i);
            }
            return list;
        }

        /// <summary>
        /// Walks backwards from index and returns the first row at the requested level. A shallower
        /// row ends the search with null. For example, levels [0, 2, 2] searched for level 1 from
        /// index 2 reach the level-0 row and return null.
        /// </summary>
        internal IActivityView GetParentableActivityView(int index, int parentIndentLevel)
        {
            for (int i = index; i >= 0; i--)
            {
                if (ActivityViews[i].IndentLevel == parentIndentLevel)
                    return ActivityViews[i];
                if (ActivityViews[i].IndentLevel < parentIndentLevel)
                {
                    break;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear scan in either direction that returns the first index with the exact level, or
        /// -1. Unlike GetParentableActivityView, it does not stop at shallower rows.
        /// </summary>
        private int LookForViewWithIndentLevel(int indentLevel, int from, bool forward)
        {
            int i;
            if (forward)
            {
                for (i = from; i < ActivityViews.Count; i++)
                {
                    if (ActivityViews[i].IndentLevel == indentLevel)
                        return i;
                }
            }
            else
            {
                for (i = from; i >= 0; i--)
                {
                    if (ActivityViews[i].IndentLevel == indentLevel)
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Moves count rows starting at start so they land at dest, and returns how many visible
        /// rows moved. It does nothing and returns 0 when start equals dest or dest is past the
        /// end.
        /// </summary>
        internal int MoveRows(int start, int count, int dest, IActivityView parentHint, out int adjustedCount, out int adjustedDest)
        {
            adjustedCount = 0;
            adjustedDest = dest;

            if (start == dest || adjustedDest >= ActivityViews.Count )
                return 0;

            using (new DelayUpdates())
            {
                // Get parent and index of new position
                IActivityView destView = null;
                // A dest of -1 leaves destView null, so the moved rows become roots inserted from
                // position 0, because ReparentActivity clamps index -1.
                if (dest > -1)
                    destView = ActivityViews[dest];

                IActivityView newParentView = null;
                int index = -1;
                // When a parent is given, the rows are appended as that parent's last children.
                if (parentHint != null) // For TaskItem dragging
                {
                    newParentView = parentHint;
                    index = newParentView.Activity.ChildActivities.Count;
                }
                else
                {
                    if (destView == null)
                    {
                    }
                    else if (destView.IsParent && destView.IsExpanded)
                    {
                        // An expanded parent at the destination takes the rows as its first
                        // children.
                        newParentView = destView;
                        index = 0;
                    }
                    else
                    {
                        // Otherwise the rows become siblings placed just after the destination
                        // row, in its parent or among the roots.
                        newParentView = destView.ParentView;
                        if (newParentView != null)
                            index = newParentView.Activity.ChildActivities.IndexOf(destView.Activity) + 1;
                        else
                            index = Model.Activities.IndexOf(destView.Activity) + 1;
                    }
                }


                var realsourceviews = new List<IActivityView>();
                // Move the source items Similar to indenting.
                int indentLevel = ActivityViews[start].IndentLevel;
                for (int i = 0; i < count; i++)
                {
                    IActivityView sourceView = ActivityViews[start + i];
                    if (sourceView.IndentLevel <= indentLevel)
                    {
                        realsourceviews.Add(sourceView);
                        adjustedCount++;
                        if (sourceView.IsParent && sourceView.IsExpanded)
                        {
                            int visibleChildren = GetVisibleChildCount(sourceView.Activity);
                            adjustedCount += visibleChildren;
                            // Rows shallower than the first row skip past their visible
                            // descendants, so those descendants are not counted a second time.
                            if (sourceView.IndentLevel < indentLevel)
                                i += visibleChildren;
                        }
                    }
                }

                if (newParentView != null)
                {
                    foreach (var av in realsourceviews)
                    {
                        var sourceView = av;
                        // PrepareParenting is called only when the parent actually changes.
                        if (sourceView.ParentView != newParentView)
                            Model.PrepareParenting(newParentView.Activity, sourceView.Activity);

                        // The returned index feeds into the next iteration, so the moved rows keep
                        // their relative order.
                        index = ReparentActivity(sourceView, newParentView, index);
                        sourceView.ReparentView(newParentView);
                    }
                }
                else
                {
                    foreach (var av in realsourceviews)
                    {
                        var sourceView = av;

                        index = ReparentActivity(sourceView, null, index);
                        sourceView.ReparentView(null);
                    }
                }
            }
            return adjustedCount;
        }

        /// <summary>
        /// Switches the table to Extended selection, which the cached SelectionMode field does not
        /// record. It then selects the following rows that are deeper than the shallowest dragged
        /// row, so descendants move with the drag. For example, a range at level 1 followed by
        /// levels [2, 3, 1] adds the 2 and 3 rows.
        /// </summary>
        internal void OnBeforeDragStart(int start, int count)
        {
            IGanttTable.SelectionMode = DataGridSelectionMode.Extended;
            int minRootIndentLevel = int.MaxValue;
            for (int i = 0; i < count; i++)
            {
                if (ActivityViews[start + i].IndentLevel < minRootIndentLevel)
                    minRootIndentLevel = ActivityViews[start + i].IndentLevel;
            }

            for (int i = start + count; i < ActivityViews.Count; i++)
            {
                var childView = ActivityViews[i];
                if (childView.IndentLevel > minRootIndentLevel)
                {
                    IGanttTable.SelectedItems.Add(childView);
                }
                else
                    return;
            }
        }

        /// <summary>
        /// Creates the activity through the model and adds it to the list.
        /// </summary>
        public MelleRa.Windows.Controls.Gantt.Model.IActivity AddNewItem(object optionalArgument)
        {
            return Model.CreateNewActivity(optionalArgument, true);
        }

        public MelleRa.Windows.Controls.Gantt.Model.IActivity AddNewItem(object optionalArgument, bool addToList)
        {
            return Model.CreateNewActivity(optionalArgument, addToList);
        }

        public MelleRa.Windows.Controls.Gantt.Model.IActivity InsertNewItemAsSiblingBelow(object optionalArgument, int index)
        {
            return InsertNewItemAsSiblingBelow(optionalArgument, index, true);
        }

        /// <summary>
        /// Creates an activity and moves the last flat row to position index through the table. The
        /// target row is collapsed during the move and then restored, because in this class's
        /// MoveRows an expanded parent destination would take the moved rows as its children.
        /// </summary>
        public MelleRa.Windows.Controls.Gantt.Model.IActivity InsertNewItemAsSiblingBelow(object optionalArgument, int index, bool addToList)
        {
            var act = this.AddNewItem(optionalArgument, addToList);

            IActivityView view = null;
            bool expanded = true;

            if (index != -1)
            {
                view = ActivityViews[index];
                expanded = view.IsExpanded;
                view.IsExpanded = false;
            }
            // The new item is taken to be the last row of ActivityViews.
            this.IGanttTable.MoveRows(ActivityViews.Count - 1, 1, index);

            if (view != null)
                view.IsExpanded = expanded;

            return act;
        }

        public MelleRa.Windows.Controls.Gantt.Model.IActivity InsertNewItemAsChildOf(object optionalArgument, int destParent)
        {
            return InsertNewItemAsChildOf(optionalArgument, destParent, true);
        }

        /// <summary>
        /// Creates an activity and places the last flat row as a child of the row at destParent
        /// through the table.
        /// </summary>
        public MelleRa.Windows.Controls.Gantt.Model.IActivity InsertNewItemAsChildOf(object optionalArgument, int destParent, bool addToList)
        {
            var act = this.AddNewItem(optionalArgument, addToList);
            this.IGanttTable.InsertRowsAsChild(ActivityViews.Count - 1, 1, destParent);

            return act;
        }

        /// <summary>
        /// Tests one flag in the HighlightBehavior flags value, so other flags set alongside it do
        /// not change the result.
        /// </summary>
        private bool IsDepStackHighlightOn()
        {
            return (HighlightBehavior & GanttHighlightBehavior.HighlightFullDependencyStackOnMouseOver) ==
                    GanttHighlightBehavior.HighlightFullDependencyStackOnMouseOver;
        }
        /// <summary>
        /// Marks the whole predecessor chain and the whole successor chain of the activity, but
        /// only while full-stack highlighting is switched on.
        /// </summary>
        internal void OnActivityHighlighted(IActivity activity, bool highlighted)
        {
            if (IsDepStackHighlightOn())
            {
                HighlightDependentBarsRecursively(activity, true, highlighted);
                HighlightDependentBarsRecursively(activity, false, highlighted);
            }
        }
        /// <summary>
        /// Walks the predecessors of the line's target and the successors of its source, so the
        /// line itself and everything linked beyond both of its ends is marked.
        /// </summary>
        internal void OnDependencyHighlighted(IActivityDependency dep, bool highlighted)
        {
            if (IsDepStackHighlightOn())
            {
                HighlightDependentBarsRecursively(dep.ToActivity, true, highlighted);
                HighlightDependentBarsRecursively(dep.FromActivity, false, highlighted);
            }
        }
        /// <summary>
        /// Marks each dependency view and the activity view at its far end, then repeats from that
        /// activity in the same direction. The walk keeps no visited set, so an activity reached by
        /// several paths is processed once per path, and items without views are skipped.
        /// </summary>
        private void HighlightDependentBarsRecursively(IActivity activity, bool pred, bool highlighted)
        {
            IList<IActivityDependency> preds = null;
            if (pred)
                preds = Model.Dependencies.GetPredecessors(activity);
            else
                preds = Model.Dependencies.GetSuccessors(activity);

            foreach (var p in preds)
            {
                IDependencyView depView = DependencyViews.ContainsKey(p) ? DependencyViews[p] : null;
                if (depView != null)
                    depView.IsRelatedItemHighlighted = highlighted;
                if (pred)
                {
                    IActivityView predView = ActivityViews.Contains(p.FromActivity) ? ActivityViews[p.FromActivity] : null;
                    if (predView != null)
                        predView.IsRelatedItemHighlighted = highlighted;
                    HighlightDependentBarsRecursively(p.FromActivity, true, highlighted);
                }
                else
                {
                    IActivityView succView = ActivityViews.Contains(p.ToActivity) ? ActivityViews[p.ToActivity] : null;
                    if (succView != null)
                        succView.IsRelatedItemHighlighted = highlighted;
                    HighlightDependentBarsRecursively(p.ToActivity, false, highlighted);
                }
            }
        }

        /// <summary>
        /// Public delegate field. When a model is replaced, ModelPropertyChanged unhooks it from
        /// the outgoing model's ProvideDefaultWBSID event.
        /// </summary>
        public ProvideDefaultWBSIDHandler ProvideWBSID;

        #endregion
    }
}
