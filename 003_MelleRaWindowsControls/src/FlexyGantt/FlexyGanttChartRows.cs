/*
 * Hosts the task rows of a FlexyGantt and shows or collapses itself according to two boolean
 * properties. Once the template is applied it takes its task templates and parent time bindings
 * from the FlexyGantt ancestor. Each item gets a TasksListControl container. Creating and clearing
 * a container raise load and unload notifications on the ancestor GanttChart, and cleared
 * containers are disposed. Both ancestors are looked up lazily, so this control must sit in a
 * visual tree under them.
 */
namespace MelleRa.Windows.Controls.FlexyGantt
{
    using MelleRa.Windows.Controls.Gantt;
    using MelleRa.Windows.Controls.Gantt.Utils;
	using MelleRa.Windows.Controls.Gantt.View;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media.Animation;

    public class FlexyGanttChartRows : GanttChartRows
    {
        /// <summary>
        /// A flag that decides how the visibility follows the `UseChartVirtualization` option. When on, the rows are
        /// collapsed while chart virtualization is on and visible while it is off; when off, the reverse applies.
        /// </summary>
        /// <remarks>The default value is `true`</remarks>
        public static readonly DependencyProperty ToggleVisibilityForVirtualizationSettingProperty =
            DependencyProperty.Register("ToggleVisibilityForVirtualizationSetting",
                typeof(bool),
                typeof(FlexyGanttChartRows),
                new PropertyMetadata(true, VirtualizationSettingChanged));

        public bool ToggleVisibilityForVirtualizationSetting
        {
            get { return (bool)GetValue(ToggleVisibilityForVirtualizationSettingProperty); }
            set { SetValue(ToggleVisibilityForVirtualizationSettingProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so with the toggle at its default of true the rows start visible.
        /// </summary>
        public static readonly DependencyProperty UseChartVirtualizationProperty =
            DependencyProperty.Register("UseChartVirtualization",
                typeof(bool),
                typeof(FlexyGanttChartRows),
                new PropertyMetadata(false, VirtualizationSettingChanged));

        public bool UseChartVirtualization
        {
            get { return (bool)GetValue(UseChartVirtualizationProperty); }
            set { SetValue(UseChartVirtualizationProperty, value); }
        }

        /// <summary>
        /// Both visibility properties share this callback, so a change to either recomputes
        /// visibility from the current values of both.
        /// </summary>
        private static void VirtualizationSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as FlexyGanttChartRows;
            c.UpdateVisibility();
        }

        public FlexyGanttChartRows()
        {
            this.DefaultStyleKey = typeof(FlexyGanttChartRows);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The two templates are bound to GC, so later changes on the FlexyGantt flow through.
            // The parent start and end bindings are copied once here, so a later reassignment on
            // GC is not picked up.
            this.SetBinding(TaskItemTemplateProperty, new Binding("TaskItemTemplate") { Source = GC });
            ParentTaskStartTimeBinding = GC.ParentTaskStartTimeBinding;
            ParentTaskEndTimeBinding = GC.ParentTaskEndTimeBinding;
            this.SetBinding(ParentTaskItemTemplateProperty, new Binding("ParentTaskItemTemplate") { Source = GC });

            // Applies the visibility rule after the template exists. Property changes made earlier
            // also ran the rule.
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            // With toggle true and virtualization true the result is Collapsed, and with
            // virtualization false it is Visible. With toggle false the results swap:
            // virtualization true gives Visible.
            if (ToggleVisibilityForVirtualizationSetting)
                this.Visibility = UseChartVirtualization ? Visibility.Collapsed : Visibility.Visible;
            else
                this.Visibility = UseChartVirtualization ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// These forward to GC on every read rather than storing a copy.
        /// </summary>
        public Binding TaskListBinding { get { return GC.TaskListBinding; } }
        public Binding ParentTaskListBinding { get { return GC.ParentTaskListBinding; } }

        public Binding TaskStartTimeBinding { get { return GC.TaskStartTimeBinding; } }
        public Binding TaskEndTimeBinding { get { return GC.TaskEndTimeBinding; } }

        public static readonly DependencyProperty TaskItemTemplateProperty =
            DependencyProperty.Register("TaskItemTemplate",
                typeof(DataTemplate),
                typeof(FlexyGanttChartRows),
                new PropertyMetadata(null));

        public DataTemplate TaskItemTemplate
        {
            get { return (DataTemplate)GetValue(TaskItemTemplateProperty); }
            set { SetValue(TaskItemTemplateProperty, value); }
        }

        private Binding parentTaskStartTimeBinding;
        private Binding parentTaskEndTimeBinding;

        public Binding ParentTaskStartTimeBinding { get => parentTaskStartTimeBinding; set => parentTaskStartTimeBinding = value; }
        public Binding ParentTaskEndTimeBinding { get => parentTaskEndTimeBinding; set => parentTaskEndTimeBinding = value; }

        public static readonly DependencyProperty ParentTaskItemTemplateProperty =
            DependencyProperty.Register("ParentTaskItemTemplate",
                typeof(DataTemplate),
                typeof(FlexyGanttChartRows),
                new PropertyMetadata(null));

        public DataTemplate ParentTaskItemTemplate
        {
            get { return (DataTemplate)GetValue(ParentTaskItemTemplateProperty); }
            set { SetValue(ParentTaskItemTemplateProperty, value); }
        }

        /// <summary>
        /// Cached after the first successful lookup. A null result is not cached, so the tree is
        /// searched again on the next access.
        /// </summary>
        private FlexyGantt _gc;
        public FlexyGantt GC
        {
            get
            {
                if (_gc == null)
                    _gc = this.FindAncestor<FlexyGantt>();
                return _gc;
            }
        }

        private GanttChart _gchart;
        protected internal GanttChart GanttChart
        {
            get
            {
                if (_gchart == null)
                    _gchart = this.FindAncestor<GanttChart>();
                return _gchart;
            }
        }

        /// <summary>
        /// Raises the loading event before the ItemsControl receives the new row.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            var t = new TasksListControl(this);
            GanttChart.OnLoadingRow(new GanttChartRowEventArgs(t));
            return t;
        }

        /// <summary>
        /// The unloading event runs before Dispose, so handlers still see a live row.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
            var e = (TasksListControl)element;
            GanttChart.OnUnloadingRow(new GanttChartRowEventArgs(e));
            ((IDisposable)e).Dispose();
        }

        /// <summary>
        /// Items that are already TasksListControl instances are used directly, so no container is
        /// created for them and no loading event is raised.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            if (item is TasksListControl)
                return true;
            else
                return false;
        }
    }
}
