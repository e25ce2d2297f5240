/*
 * Keeps a GanttControl's ItemsSource and the IGanttModel built from it in step. When the
 * ItemsSource is updated, the DataSource setter moves the collection-change subscription to the
 * new source, and UpdateModel either uses a source that is already an IGanttModel or builds a
 * DataBoundGanttModel from the control's bindings and settings, applying the control's filter.
 * Replace and Reset notifications make the control rebuild its model. Reset also saves the
 * vertical scroll position and restores it on the table's next layout pass through a one-time
 * LayoutUpdated handler. Add and Remove notifications are ignored here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Collections.Specialized;
using System.Windows.Automation.Provider;


namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Holds the data source for a gantt control, as well as the created gantt model.
    /// </summary>
    internal class GanttControlDataConnection
    {
            #region Fields

            private IEnumerable _dataSource;
            private GanttControl _ganttControl;
           
            private IGanttModel _model;

            #endregion Fields

            /// <summary>
            /// Initializes a new instance of the GanttControlDataConnection class.
            /// </summary>
            /// <param name="gc">The GanttControl that this instance is associated with</param>
            public GanttControlDataConnection(GanttControl gc)
            {
                this.GanttControl = gc;
            }

            #region Properties

            private GanttControl GanttControl
            {
                get { return _ganttControl; }
                set { _ganttControl = value; }
            }

            /// <summary>
            /// Gets or sets the data source to be used for the gantt control.
            /// </summary>
            private IEnumerable DataSource
            {
                get
                {
                    return _dataSource;
                }
                set
                {
                    // Assigning the same reference does nothing; otherwise the old source is
                    // unhooked before the new one is hooked, so the handler is never attached to
                    // two collections.
                    if (_dataSource != value)
                    {
                        if (_dataSource != null)
                            UnwireDataSourceEvents();

                        _dataSource = value;

                        if (_dataSource != null)
                            WireDataSourceEvents();
                    }
                }
            }

            /// <summary>
            /// Gets or sets the IGanttModel instance that will be used to select data from the DataSource
            /// </summary>
            public IGanttModel Model
            {
                get { return _model; }
                set { _model = value; }
            }

            #endregion Properties

            #region Methods

            /// <summary>
            /// Called when the ItemsSource on the GanttControl has been updated
            /// </summary>
            internal void OnItemsSourceUpdated()
            {
                DataSource = GanttControl.ItemsSource;

                UpdateModel(DataSource);
            }

            /// <summary>
            /// A null source clears the model, a source that already implements IGanttModel is used
            /// as is, and any other enumerable is wrapped in a new DataBoundGanttModel.
            /// </summary>
            private void UpdateModel(IEnumerable items)
            {
                if (items == null)
                    Model = null;
                else if (items is IGanttModel)
                    Model = items as IGanttModel;
                else
                {
                    var ganttControl = this.GanttControl;
                    this.Model = new DataBoundGanttModel(items,
                                            ganttControl.ProjectStartDate, ganttControl.ProjectEndDate, ganttControl.ScheduleFrom,
                                            ganttControl.ValidateDependencySetting, ganttControl.EnforceDependencyConstraints, ganttControl.AutoCalculateSummaryTaskTimes,
                                            ganttControl.AdjustDurationOnAssignment, ganttControl.LagStringUnitsInHours, ganttControl.IDBinding,
                                            ganttControl.SortOrderBinding, ganttControl.NameBinding,
                                            ganttControl.IndentLevelBinding, ganttControl.StartTimeBinding, ganttControl.PreferredStartTimeBinding,
                                            ganttControl.EffortBinding, ganttControl.EndTimeBinding, ganttControl.PredecessorIndicesBinding, ganttControl.ProgressPercentBinding,
                                            ganttControl.ScheduleBinding,ganttControl.DescriptionBinding,
                                            ganttControl.ResourceItemsSource, ganttControl.ResourceNameBinding, ganttControl.ResourceIDBinding,
                                            ganttControl.ResourceScheduleBinding, ganttControl.AssignedResourcesBinding, ganttControl.WBSIDBinding,
                                            ganttControl.CustomProgressCalculation,ganttControl.WorkTimeSchedule,
                                            ganttControl.Model_ShouldEnforceDependencyConstraints, ganttControl.ProvideWBSID,ganttControl.AssgnResourcesStringConverter)
                    {
                        CanShiftInProgressTasks = ganttControl.CanShiftInProgressTasks
                    };

                    // The filter is applied only to a newly built model, never to a source that
                    // was already an IGanttModel.
                    if (ganttControl.FilterActivites != null)
                        this.Model.Filter(ganttControl.FilterActivites, ganttControl.FilterOptions);
                }
            }

            private void UnwireDataSourceEvents()
            {
                // Sources that do not implement INotifyCollectionChanged are never subscribed, so
                // their changes go unnoticed here.
                INotifyCollectionChanged notifyingSource = this.DataSource as INotifyCollectionChanged;
                if (notifyingSource != null)
                {
                    notifyingSource.CollectionChanged -= NotifyingDataSource_CollectionChanged;
                }
            }

            private void WireDataSourceEvents()
            {
                INotifyCollectionChanged notifyingSource = this.DataSource as INotifyCollectionChanged;
                if (notifyingSource != null)
                {
                    notifyingSource.CollectionChanged += NotifyingDataSource_CollectionChanged;
                }
            }
            /// <summary>
            /// Written when a Reset arrives and read by GanttTable_LayoutUpdated after the model
            /// has been rebuilt.
            /// </summary>
            double oldVScrollPercent = 0;
            private void NotifyingDataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                switch (e.Action)
                {
                    // Add and Remove cause no model refresh from this handler.
                    case NotifyCollectionChangedAction.Add:
                        {
                            break;
                        }
                    case NotifyCollectionChangedAction.Remove:
                        {
                            break;
                        }
                    case NotifyCollectionChangedAction.Replace:
                        {
                            // Clearing DataSource unhooks this handler first and makes the next
                            // assignment, even of the same collection, count as a change that
                            // hooks it again.
                            this.DataSource = null;
                            this.GanttControl.RefreshModelBinding();
                            break;
                        }
                    case NotifyCollectionChangedAction.Reset:
                        {
                            // With the grid visible, the position comes from the table's scroll
                            // provider when there is one; otherwise it comes from the chart,
                            // scroll syncing is suppressed and the chart is moved to the top.
                            if (this.GanttControl.GanttChart.IsGridVisible)
                            {
                                if (this.GanttControl.GanttTable.GetScrollProvider() != null)
                                    this.oldVScrollPercent =  this.GanttControl.GanttTable.GetScrollProvider().VerticalScrollPercent;
                            }
                            else
                            {
                                this.oldVScrollPercent = this.GanttControl.GanttChart.GetVerticalScrollPercent();
                                this.GanttControl.ignoreChartScroll = true;
                                this.GanttControl.ignoreGridScroll = true;
                                this.GanttControl.GanttChart.SetVerticalScrollPercent(0);
                               
                            }
                            this.DataSource = null;
                            this.GanttControl.RefreshModelBinding();
                            // The handler removes itself on its first call, so the saved position
                            // is applied once, after the rebuilt table has been laid out.
                            this.GanttControl.GanttTable.LayoutUpdated += GanttTable_LayoutUpdated;
                            break;
                        }
                }
            }

            /// <summary>
            /// Restores the vertical scroll percent saved during the Reset.
            /// </summary>
            void GanttTable_LayoutUpdated(object sender, EventArgs e)
            {
                IScrollProvider scrollProv = this.GanttControl.GanttTable.GetScrollProvider();
                if (scrollProv != null)
                {
                    // Setting a vertical percent is only valid when the content can scroll; -1
                    // (NoScroll) leaves the horizontal part as it is.
                    if (scrollProv.VerticallyScrollable)
                        scrollProv.SetScrollPercent(-1, this.oldVScrollPercent);
                }
                this.GanttControl.GanttTable.LayoutUpdated -= GanttTable_LayoutUpdated;
            }

            #endregion Methods
    }
}
