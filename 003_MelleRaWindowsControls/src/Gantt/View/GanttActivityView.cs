/*
 * Wraps one activity as a row view: a non-visual FrameworkElement whose dependency properties
 * carry per-row state such as expansion, selection, indent, parent and predecessor text for data
 * binding. It listens to the activity's property changes and child collection to keep IsParent and
 * IsRegularTask current. It derives IndentLevel and ParentActivity through bindings on its own
 * ParentView. Predecessor text flows both ways: the activity's string is copied in with write-back
 * suppressed, and a user edit is parsed and rebuilt into the model's dependencies. A dropped view
 * must be disposed, which detaches it from the activity's events and clears its bindings.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.ValueConverters;
using System.Windows.Data;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Represents a view of a model. It points to an activity
    /// and contains several UI/View specific properties such as
    /// IsSelected, IsExpanded, IndentLevel, etc.
    /// </summary>
    public class GanttActivityView : FrameworkElement, IActivityView, IParentData, IHasDisplayIndexInfo, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Horizontal step per indent level, also added once for rows without children; see
        /// LevelToIndentWidth.
        /// </summary>
        private const double EXPANDER_WIDTH = 12;

        private IActivity activity;
        private IGanttModel model;
        private GanttControl gc;

        #region Constructor

        /// <summary>
        /// While true, a change to PredecessorIndexString is not written back to the model; it is
        /// set only inside RefreshPredString.
        /// </summary>
        bool _ignorePredUpdates = false;

        /// <summary>
        /// IsExpanded is copied from the activity before any list can have subscribed to
        /// ExpandedChanged, so any callback it raises reaches no handler. IsParent and
        /// IsRegularTask are computed before the bindings and the indent width are set up.
        /// </summary>
        public GanttActivityView(IActivity activity, IActivityView parentView, IGanttModel model, GanttControl gc)
        {
            this.activity = activity;
            IsExpanded = activity.IsExpanded;
            this.ParentView = parentView;

            this.Model = model;
            this.GC = gc;

            this.activity.ChildActivities.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ChildActivities_CollectionChanged);
            this.activity.PropertyChanged += new PropertyChangedEventHandler(activity_PropertyChanged);

            OnChildListChanged();

            this.OnTimesChanged();

            {
                // ParentActivity follows ParentView.Activity through a binding on this element
                // itself, so it updates whenever ParentView is reassigned.
                Binding b = new Binding("ParentView.Activity");
                b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
                this.SetBinding(ParentActivityProperty, b);
            }

            {
                // IndentLevel's setter is private and unused; the value comes only from this
                // binding on the parent view's IndentLevel through the converter. A level change
                // on a parent therefore flows down to its descendants through their own bindings.
                Binding b = new Binding("ParentView.IndentLevel");
                b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
                b.Converter = new ParentViewToIndentConverter();
                this.SetBinding(IndentLevelProperty, b);
            }

            // The control-wide read-only binding is copied rather than reused. The copy keeps its
            // path, converter and parameter but takes this view as source, so the path is resolved
            // against each row's view.
            if (gc.IsTaskReadOnlyBinding != null)
            {
                Binding b = new Binding();
                b.Path = gc.IsTaskReadOnlyBinding.Path;
                b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
                b.Converter = gc.IsTaskReadOnlyBinding.Converter;
                b.ConverterParameter = gc.IsTaskReadOnlyBinding.ConverterParameter;
                this.SetBinding(IsReadOnlyProperty, b);
            }

            // Loads the activity's predecessor text with write-back suppressed, so constructing a
            // view never rewrites the model's dependencies.
            RefreshPredString(true);
            UpdateIndentWidth();
            
        }

        /// <summary>
        /// Detaches the handlers through which the activity refers to this view, and clears the
        /// three bindings so it stops tracking its parent view.
        /// </summary>
        public void Dispose()
        {
            activity.ChildActivities.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ChildActivities_CollectionChanged);
            activity.PropertyChanged -= new PropertyChangedEventHandler(activity_PropertyChanged);

            this.ClearValue(ParentActivityProperty);
            this.ClearValue(IndentLevelProperty);
            this.ClearValue(IsReadOnlyProperty);

        }
              
        /// <summary>
        /// Time and assignment changes re-evaluate IsRegularTask. Predecessor text changes are
        /// copied in, with write-back suppressed while the model's dependency collection reports it
        /// is mid-change.
        /// </summary>
        void activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "StartTime"
                || e.PropertyName == "EndTime"
                || e.PropertyName == "Assignments")
            {
                OnTimesChanged();
            }
            else if (e.PropertyName == "PredecessorIndexString")
            {
                RefreshPredString(Model.Dependencies._inCollectionChanged);
            }

        }
      
        private void OnTimesChanged()
        {
            UpdateIsRegularTask();
        }

        /// <summary>
        /// A regular task is neither a parent nor a milestone; its times themselves are not
        /// checked.
        /// </summary>
        private void UpdateIsRegularTask()
        {
            if (IsParent || Activity.IsMilestone)
                IsRegularTask = false;
            else
                IsRegularTask = true;
        }

        /// <summary>
        /// A milestone here is an activity whose end equals its start.
        /// </summary>
        public static void ConvertToMilestone(IActivity activity)
        {
            activity.EndTime = activity.StartTime;
        }

        /// <summary>
        /// Sets the end to the start plus one unit of the base time scale of the first of the two
        /// bottom headers; with no headers value, nothing changes.
        /// </summary>
        public static void ConvertToNormalTask(IActivity activity, GanttBase gc)
        {
            TimeScaleHeaderDefinitions headers = gc.GetValue(GanttBase.BottomTwoHeadersProperty) as TimeScaleHeaderDefinitions;
            if (headers != null)
            {
                TimeScaleType bt = headers[0].BaseTimeScaleType;
                TimeSpan ts = TimeComputingUtils.ConvertTimeUnitsToTimeSpan(bt, 1);

                activity.EndTime = activity.StartTime + ts;
            }
        }

        void ChildActivities_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnChildListChanged();
        }

        /// <summary>
        /// IsParent tracks whether the activity has any child activities, and IsRegularTask depends
        /// on it, so both are refreshed together.
        /// </summary>
        private void OnChildListChanged()
        {
            IsParent = Activity.ChildActivities.Count > 0;
            UpdateIsRegularTask();
        }

        /// <summary>
        /// The new parent view feeds the ParentActivity and IndentLevel bindings. A collapsed new
        /// parent is opened and closed again, and each assignment raises ExpandedChanged. A
        /// listening list therefore first inserts and then removes the rows under that parent.
        /// </summary>
        public void ReparentView(IActivityView parent)
        {
            if (parent == ParentView) return;

            ParentView = parent;

            if (parent != null && !parent.IsExpanded)
            {
                parent.IsExpanded = true;
                parent.IsExpanded = false;
            }
        }
        #endregion

        public IGanttModel Model
        {
            get { return model; }
            private set { model = value; }
        }

        private GanttControl GC
        {
            get { return gc; }
            set { gc = value; }
        }

        /// <summary>
        /// Reading returns this view. Assigning any value discards it and only raises
        /// PropertyChanged for Self, which makes bindings on Self re-read it.
        /// </summary>
        public GanttActivityView Self
        {
            get { return this; }
            set
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Self"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsRegularTask
        {
            get { return (bool)GetValue(IsRegularTaskProperty); }
            set { SetValue(IsRegularTaskProperty, value); }
        }

        public double IndentWidth
        {
            get { return (double)GetValue(IndentWidthProperty); }
            set { SetValue(IndentWidthProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
        }


        public double SelectionFillOpacity { get { return (double)GetValue(SelectionFillOpacityProperty); } }

        public Brush SelectionFill { get { return (Brush)GetValue(SelectionFillProperty); } }

        public bool IsHighlighted
        {
            get
            {
                return (bool)GetValue(IsHighlightedProperty);
            }
            set
            {
                SetValue(IsHighlightedProperty, value);
            }
        }

        public bool IsRelatedItemHighlighted
        {
            get
            {
                return (bool)GetValue(IsRelatedItemHighlightedProperty);
            }
            set
            {
                SetValue(IsRelatedItemHighlightedProperty, value);
            }
        }

        /// <summary>
        /// Forwards every highlight change to the control with the activity and the new state.
        /// </summary>
        private static void IsHighlightedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GanttActivityView)d).OnIsHighlightedChanged();            
        }

        internal void OnIsHighlightedChanged()
        {
            GC.OnActivityHighlighted(this.Activity, IsHighlighted);
        }

        #region IsExpanded changed event handler

        private static void IsExpandedChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GanttActivityView)d).OnExpandedChanged();
        }

        public event EventHandler ExpandedChanged;

        /// <summary>
        /// All handlers, including the flat list's row insertion or removal, run inside one
        /// DelayUpdates scope.
        /// </summary>
        private void OnExpandedChanged()
        {
            using (new DelayUpdates())
            {
                if (ExpandedChanged != null)
                    ExpandedChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region IndentLevel / IsParent coupling

        private static void IsParentAndIndentLevelChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GanttActivityView)d).UpdateIndentWidth();
        }

        private void UpdateIndentWidth()
        {
            this.IndentWidth = LevelToIndentWidth(this.IndentLevel, this.IsParent);
        }

        /// <summary>
        /// Each level above 0 adds one expander width, and a row without children adds one more. A
        /// level 0 leaf gives 12, a level 2 parent 24 and a level 2 leaf 36. Zero or negative
        /// levels add nothing for the level.
        /// </summary>
        public static double LevelToIndentWidth(int level, bool isparent)
        {
            double vl = 0;

            if (level > 0)
                vl += (level) * EXPANDER_WIDTH;

            if (!isparent)
                vl += EXPANDER_WIDTH;

            return vl;
        }

        #endregion
                
        #region IParentData Members

        bool IParentData.HasParent
        {
            get { return ParentView != null; }
        }

        object IParentData.Parent
        {
            get { return ParentView; }
        }

        #endregion

        #region IActivityView Members

        public int IndentLevel
        {
            get
            {
                return (int)GetValue(IndentLevelProperty);
            }
            private set
            {
                SetValue(IndentLevelProperty, value);
            }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Stored on the activity, not on this view, so the number stays with the activity when its
        /// row view is disposed and recreated on collapse and expand.
        /// </summary>
        public int DisplayIndex
        {
            get
            {
                return this.Activity.DisplayIndex;
            }
            set
            {
                this.Activity.DisplayIndex = value;
            }
        }
        #endregion

        public IActivity Activity
        {
            get { return activity; }
        }
        
        public IActivity ParentActivity
        {
            get { return (IActivity)GetValue(ParentActivityProperty); }
            set { SetValue(ParentActivityProperty, value); }
        }

        public bool IsParent
        {
            get { return (bool)GetValue(IsParentProperty); }
            set { SetValue(IsParentProperty, value); }
        }

        public IActivityView ParentView
        {
            get { return (IActivityView)GetValue(ParentViewProperty); }
            private set { SetValue(ParentViewProperty, value); }
        }

        #region PredecessorIndexString property

        /// <summary>
        /// This is an intermediate bindable property that is used
        /// as a two way binding target for the predecessor text.
        /// Changes to it are applied to the dependencies of the Activity.
        /// </summary>
        public string PredecessorIndexString
        {
            get
            {
                return (string)GetValue(PredecessorIndexStringProperty);
            }
            set
            {
                SetValue(PredecessorIndexStringProperty, value);
            }
        }


        private static void PredIndexStringChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((GanttActivityView)sender).UpdateActivityDependencies();
        }

        /// <summary>
        /// Applies the edited text as a grid edit, then reloads the activity's own string with
        /// write-back suppressed. The shown text becomes whatever the activity now reports, and
        /// that reload does not trigger another write-back.
        /// </summary>
        private void UpdateActivityDependencies()
        {
            if (_ignorePredUpdates) return;

            string preds = PredecessorIndexString;

            var model = this.Model;
            var activity = this.Activity;

            UpdateActivityDependency(model, activity, preds, NewDependencyAddScenarioType.UserGridEdit);

            RefreshPredString(true);
        }

        /// <summary>
        /// Replaces all of the activity's dependencies with those parsed from the text. The parser
        /// fills parallel arrays of predecessor indexes, dependency types and lags, reading lags
        /// with model.LagStringUnitsInHours. Existing dependencies are cleared in one DelayUpdates
        /// scope and new ones are created in a second. An entry is skipped when its index resolves
        /// to no activity or when the model refuses it, so the result can hold fewer dependencies
        /// than the text named.
        /// </summary>
        public static void UpdateActivityDependency(IGanttModel model, IActivity activity, string predText, NewDependencyAddScenarioType type)
        {

            int[] predIndex;
            DependencyType[] depTypes;
            TimeSpan[] lags;
            string ignoredPreds;

            DataBoundGanttModel.ProcessPredecessorString(predText, model.LagStringUnitsInHours, out predIndex, out depTypes, out lags, out ignoredPreds);
                           

            using (new DelayUpdates())
            {
                model.Dependencies.ClearDependencies(activity);
            }

            using (new DelayUpdates())
            {
                for (int i = 0; i < predIndex.Length; i++)
                {
                    IActivity predActivity = model[predIndex[i]];
                    if (predActivity == null) continue;

                    // The check runs under the caller's scenario: a grid edit, or None when undo
                    // re-applies a saved predecessor string.
                    if (!model.CanAddNewDependency(predActivity, activity, type))
                        continue;
                    var dep = model.CreateNewDependency(predActivity, activity, depTypes[i], lags[i]);
                }
            }
        }

        /// <summary>
        /// With false, the assignment writes back through UpdateActivityDependencies, but only if
        /// the text actually differs, since WPF raises the change callback only for a new value.
        /// The flag is reset in finally, so later edits are not left ignored even if this throws.
        /// </summary>
        private void RefreshPredString(bool ignoreUpdates)
        {
            try
            {
                _ignorePredUpdates = ignoreUpdates;
                PredecessorIndexString = this.Activity.PredecessorIndexString;
            }
            finally
            {
                _ignorePredUpdates = false;
            }
        }

        #endregion 

                
        /// <summary>
        /// Gives an empty parent name for top-level rows.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, Parent: {1}, Indent:{2}, IsParent:{3}", Activity.ActivityName,
                ParentActivity == null ? string.Empty : ParentActivity.ActivityName, this.IndentLevel, this.IsParent);
        }

        #region Dependency Properties

        /// <summary>
        /// IndentLevel and IsParent share one callback that recomputes IndentWidth.
        /// </summary>
        public static readonly DependencyProperty IndentLevelProperty =
            DependencyProperty.Register("IndentLevel", typeof(int), typeof(GanttActivityView), new PropertyMetadata(0, new PropertyChangedCallback(IsParentAndIndentLevelChangedCallback)));

        /// <summary>
        /// Defaults to true, so a view built for an expanded activity raises no change in its
        /// constructor; any change calls OnExpandedChanged.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(GanttActivityView), new PropertyMetadata(true, new PropertyChangedCallback(IsExpandedChangedCallback)));

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(GanttActivityView), new PropertyMetadata(false));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(GanttActivityView), new PropertyMetadata(false));

        public static readonly DependencyProperty IsParentProperty =
            DependencyProperty.Register("IsParent", typeof(bool), typeof(GanttActivityView), new PropertyMetadata(false, new PropertyChangedCallback(IsParentAndIndentLevelChangedCallback)));

        public static readonly DependencyProperty IsRegularTaskProperty =
            DependencyProperty.Register("IsRegularTask", typeof(bool), typeof(GanttActivityView), new PropertyMetadata(true));

        public static readonly DependencyProperty IndentWidthProperty =
            DependencyProperty.Register("IndentWidth", typeof(double), typeof(GanttActivityView), new PropertyMetadata(0d));

        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(GanttActivityView), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectionFillOpacityProperty =
            DependencyProperty.Register("SelectionFillOpacity", typeof(double), typeof(GanttActivityView), new PropertyMetadata(1d));

        public static readonly DependencyProperty SelectionFillProperty =
            DependencyProperty.Register("SelectionFill", typeof(Brush), typeof(GanttActivityView), new PropertyMetadata(null));

        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(GanttActivityView), new UIPropertyMetadata(false, new PropertyChangedCallback(IsHighlightedChanged)));

        public static readonly DependencyProperty IsRelatedItemHighlightedProperty =
            DependencyProperty.Register("IsRelatedItemHighlighted", typeof(bool), typeof(GanttActivityView), new UIPropertyMetadata(false));

        public static readonly DependencyProperty ParentActivityProperty =
            DependencyProperty.Register("ParentActivity", typeof(IActivity), typeof(GanttActivityView), new PropertyMetadata(null));

        public static readonly DependencyProperty ParentViewProperty =
            DependencyProperty.Register("ParentView", typeof(IActivityView), typeof(GanttActivityView), new PropertyMetadata(null));

        /// <summary>
        /// Changes call PredIndexStringChanged, which writes back to the model unless
        /// _ignorePredUpdates is set.
        /// </summary>
        public static readonly DependencyProperty PredecessorIndexStringProperty =
            DependencyProperty.Register("PredecessorIndexString", typeof(string), typeof(GanttActivityView), new PropertyMetadata(string.Empty, new PropertyChangedCallback(PredIndexStringChanged)));

        #endregion
    }
}
