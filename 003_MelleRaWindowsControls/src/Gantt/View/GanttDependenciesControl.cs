/*
 * Items control that shows dependency lines as GanttDependencyLine containers in a Gantt chart.
 * Every generated line shares one context menu with a Delete item. Opening a line's menu remembers
 * that line, and Delete passes the line's IDependencyView.DataSource to the overridable
 * OnRemoveDependencyLine, which does nothing in this class. Container creation and clearing are
 * reported to the ancestor GanttBase. Visibility is worked out from two bool properties, both when
 * either changes and when the template is applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt.Utils;


namespace MelleRa.Windows.Controls.Gantt.View
{
    public class GanttDependenciesControl : GanttItemsControlBase
    {
        /// <summary>
        /// This property and the toggle property share one change callback, so changing either
        /// reruns UpdateVisibility.
        /// </summary>
        public static readonly DependencyProperty UseChartVirtualizationProperty =
DependencyProperty.Register("UseChartVirtualization", typeof(bool), typeof(GanttDependenciesControl), new PropertyMetadata(false, VirtualizationSettingChanged));

        public static readonly DependencyProperty ToggleVisibilityForVirtualizationSettingProperty =
DependencyProperty.Register("ToggleVisibilityForVirtualizationSetting", typeof(bool), typeof(GanttDependenciesControl), new PropertyMetadata(false, VirtualizationSettingChanged));

        public static readonly DependencyProperty DependencyLineBarStrokeProperty =
DependencyProperty.Register("DependencyLineBarStroke", typeof(Brush), typeof(GanttDependenciesControl), new PropertyMetadata(null));

        public Brush DependencyLineBarStroke
        {
            get { return (Brush)GetValue(DependencyLineBarStrokeProperty); }
            set { SetValue(DependencyLineBarStrokeProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether to use the chart virtualization that displays only dependency lines in visible area.
        /// </summary>
        public bool UseChartVirtualization
        {
            get { return (bool)GetValue(UseChartVirtualizationProperty); }
            set { SetValue(UseChartVirtualizationProperty, value); }
        }

        /// <summary>
        /// Holds the line whose menu opened last. All lines share one menu, and the menu alone
        /// cannot tell which line was clicked, so the Delete click reads this field and then clears
        /// it.
        /// </summary>
        GanttDependencyLine _curCMLine = null;
        private static void VirtualizationSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GanttDependenciesControl)d).UpdateVisibility();
        }

        public GanttDependenciesControl()
        {
            this.DefaultStyleKey = typeof(GanttDependenciesControl);
            // A single menu instance is built per control and handed to every container in
            // GetContainerForItemOverride.
            this.DepLineContextMenu = CreateDepLineContextMenu();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Applies the rule here as well, so the defaults take effect even if neither property
            // ever changes; both defaults are false, which gives Collapsed.
            UpdateVisibility();
        }

        /// <summary>
        /// With the toggle off, the control is visible only when virtualization is on; the toggle
        /// inverts this, so toggle on with virtualization off gives Visible.
        /// </summary>
        private void UpdateVisibility()
        {
            if (ToggleVisibilityForVirtualizationSetting)
                this.Visibility = UseChartVirtualization ? Visibility.Collapsed : Visibility.Visible;
            else
                this.Visibility = UseChartVirtualization ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Determines whether to toggle the visibility based on the virtualization setting. If true,
        /// You must ensure that the GanttDependencyLinesPresenter/GanttTasksControl are not virtualized.
        /// </summary>
        public bool ToggleVisibilityForVirtualizationSetting
        {
            get { return (bool)GetValue(ToggleVisibilityForVirtualizationSettingProperty); }
            set { SetValue(ToggleVisibilityForVirtualizationSettingProperty, value); }
        }


        GanttBase _gc;
        /// <summary>
        /// Gets the parent Gantt Control.
        /// </summary>
        private GanttBase GC
        {
            get
            {
                // The ancestor is cached after the first lookup that finds one; if the lookup
                // gives null, the next access tries again.
                if (_gc == null) _gc = this.FindAncestor<GanttBase>();
                return _gc;
            }
        }

        System.Windows.Controls.ContextMenu _DepLineContextMenu;
        internal System.Windows.Controls.ContextMenu DepLineContextMenu
        {
            get { return _DepLineContextMenu; }
            set { _DepLineContextMenu = value; }
        }
        private System.Windows.Controls.ContextMenu CreateDepLineContextMenu()
        {
            ContextMenu _conMenu = new ContextMenu();
            MenuItem delItem = new MenuItem() { Header = "Delete" };
            _conMenu.Items.Add(delItem);
            delItem.Click += new RoutedEventHandler(delItem_Click);
            return _conMenu;
        }
        /// <summary>
        /// The line's DataContext is expected to implement IDependencyView, because its DataSource
        /// is what identifies the dependency to remove.
        /// </summary>
        private void delItem_Click(object sender, RoutedEventArgs e)
        {
            if (_curCMLine != null)
            {
                IDependencyView depView = _curCMLine.DataContext as IDependencyView;
                this.OnRemoveDependencyLine(depView.DataSource);
            }
            // The field is cleared after every click, so a later click cannot act on a stale line.
            _curCMLine = null;
        }

        /// <summary>
        /// When overridden in a derived class, removes the dependency when user deletes the dependency line from this control.
        /// </summary>
        /// <param name="depLineSource">The underlying data source specified for the line.</param>
        protected virtual void OnRemoveDependencyLine(object depLineSource)
        {
        }
        
        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            // Each new container gets the shared menu and the opening hook before the GanttBase
            // ancestor is told about it, so GC must resolve at this point.
            GanttDependencyLine _gdl = new GanttDependencyLine(this);
            _gdl.ContextMenu = this.DepLineContextMenu;
            _gdl.ContextMenuOpening += DepLine_ContextMenuOpening;
            GC.OnDependencyLineAdded(new DependencyLineEventArgs(_gdl));
            return _gdl;
        }

        private void DepLine_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            _curCMLine = (GanttDependencyLine)sender;
        }

        protected override void ClearContainerForItemOverride(System.Windows.DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
            // Items that are their own container were not generated here, so only generated lines
            // raise the removal notice.
            if (!ReferenceEquals(element, item))
                GC.OnDependencyLineRemoved(new DependencyLineEventArgs((GanttDependencyLine)element));
        }

        /// <summary>
        /// Only GanttDependencyLine items are used directly, and any other item gets a generated
        /// container.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            if (item is GanttDependencyLine)
                return true;
            else
                return false;
        }

    }
}
