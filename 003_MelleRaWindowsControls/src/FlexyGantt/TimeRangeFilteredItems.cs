/*
 * Maintains an observable collection of the source items that belong in the Gantt chart's visible
 * time range. ItemsSourceListening subscribes to the source collection and forwards its changes to
 * an overridable hook. TimeRangeFilteredItems filters once the chart is loaded and again, through
 * DelayUpdateUtil, when the view time range changes. It prefers the list returned by
 * RaiseFilterTasksByTimeRange and otherwise tests each item's bound times against the computed
 * range widened by Buffer. Single source adds and removes are applied without a full refilter.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    internal class ItemsSourceListening : ObservableCollection<object>, IDisposable
    {
        private FlexyGantt _fg;
        private IEnumerable _sourceItems;
        private Binding _startTimeBinding;
        private Binding _endTimeBinding;

        protected FlexyGantt FlexyGantt
        {
            get { return _fg; }
        }

        protected IEnumerable SourceItems
        {
            get { return _sourceItems; }
        }

        protected Binding StartTimeBinding
        {
            get { return _startTimeBinding; }
        }

        protected Binding EndTimeBinding
        {
            get { return _endTimeBinding; }
        }

        public ItemsSourceListening(FlexyGantt gantt, IEnumerable sourceItems, Binding startTimeBinding, Binding endTimeBinding)
        {
            _fg = gantt;
            _sourceItems = sourceItems;
            _startTimeBinding = startTimeBinding;
            _endTimeBinding = endTimeBinding;

            if (_sourceItems is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)_sourceItems).CollectionChanged += new NotifyCollectionChangedEventHandler(TimeRangeBasedItemsFilter_CollectionChanged);
            }
        }


        void TimeRangeBasedItemsFilter_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnSourceItemsCollectionChanged(e);
        }

        /// <summary>
        /// Does nothing here; the derived class supplies the handling.
        /// </summary>
        protected virtual void OnSourceItemsCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
        }

        #region IDisposable Members

        public virtual void Dispose()
        {
            if (_sourceItems != null && _sourceItems is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)_sourceItems).CollectionChanged -= new NotifyCollectionChangedEventHandler(TimeRangeBasedItemsFilter_CollectionChanged);
            }
        }

        #endregion
    }


    internal class TimeRangeFilteredItems : ItemsSourceListening, IUIUpdateable
    {
        /// <summary>
        /// The keyed result from the previous Filter call. When it is set, the next call updates by
        /// key instead of rebuilding, and null forces a full rebuild.
        /// </summary>
        LookUpList<string, object> _cachedFilteredList;

        public TimeSpan Buffer
        {
            get { return FlexyGantt.TimeRangeFilteredTasksTimeBuffer; }
        }

        public TimeRangeFilteredItems(FlexyGantt gantt, IEnumerable sourceItems, Binding startTimeBinding, Binding endTimeBinding) :
            base(gantt, sourceItems, startTimeBinding, endTimeBinding)
        {
            // If the chart is not loaded yet, filtering waits for its Loaded event. That handler
            // detaches itself, so the filter runs only once from that path.
            FlexyGantt.GanttChart.ViewTimeRangeChanged += new EventHandler(_gc_ViewTimeRangeChanged);

            if (this.FlexyGantt.GanttChart.IsLoaded)
                Filter();
            else
            {
                FlexyGantt.GanttChart.Loaded += new RoutedEventHandler(GanttChart_Loaded);
            }
        }

        public override void Dispose()
        {
            FlexyGantt.GanttChart.ViewTimeRangeChanged -= new EventHandler(_gc_ViewTimeRangeChanged);
            _cachedFilteredList = null;
            base.Dispose();
        }


        void GanttChart_Loaded(object sender, RoutedEventArgs e)
        {
            FlexyGantt.GanttChart.Loaded -= new RoutedEventHandler(GanttChart_Loaded);
            Filter();
        }

        void _gc_ViewTimeRangeChanged(object sender, EventArgs e)
        {
            // Refiltering is handed to DelayUpdateUtil instead of calling Filter here.
            DelayUpdateUtil.TryDelayedUpdate(this, null);
        }

        #region IUIUpdateable Members

        public void PartialUpdate(object tag)
        {
            TotalUpdate();
        }

        public void TotalUpdate()
        {
            Filter();
        }

        private void Filter()
        {
            // A non-null result replaces the built-in time-range test entirely.
            IEnumerable events = FlexyGantt.RaiseFilterTasksByTimeRange(SourceItems);

            if (events != null)
            {
                // This incremental path runs only when both the previous result and the new result
                // are keyed lists. First, items whose key the new list lacks are removed, walking
                // backwards so RemoveAt does not shift unvisited indexes. Then items whose key the
                // old list lacks are added. An item whose key is in both lists stays as the
                // existing object.
                if (_cachedFilteredList != null && events is LookUpList<string, object>)
                {
                    LookUpList<string, object> newEvents = events as LookUpList<string, object>;
                    for (int i = this.Count - 1; i >= 0; i--)
                    {
                        object item = this[i];
                        string key = _cachedFilteredList.GetKeyOf(item);
                        if (!newEvents.ContainsKey(key))
                        {
                            this.RemoveAt(i);
                        }
                    }

                    foreach (object item in newEvents)
                    {
                        var val = item;
                        string key = newEvents.GetKeyOf(item);
                        if (!_cachedFilteredList.ContainsKey(key))
                            this.Add(val);
                    }
                }
                else
                {
                    this.Clear();
                    foreach (object item in events)
                    {
                        var val = item;
                        this.Add(val);
                    }
                }
            }
            else
            {
                this.Clear();
                foreach (object item in SourceItems)
                {
                    var val = item;
                    bool isInRange = IsInTimeRange(val);
                    if (isInRange)
                        this.Add(val);
                }
            }

            // The cache is reset on every call, so a plain IEnumerable result or the built-in
            // filter sends the next call down the clear-and-copy path.
            _cachedFilteredList = null;
            if (events is LookUpList<string, object>)
                _cachedFilteredList = events as LookUpList<string, object>;
        }

        /// <summary>
        /// Items with either time equal to DateTime.MinValue are excluded. Otherwise an item is
        /// dropped only when both its ends lie on the same side outside the widened range. For
        /// example, with a view from 10:00 to 12:00 and a one-hour Buffer, 07:00–08:00 is dropped
        /// because both times fall before 09:00, while 08:00–13:00 is kept because it spans the
        /// range.
        /// </summary>
        private bool IsInTimeRange(object item)
        {
            var binder = new ValueBinder<DateTime>(item, StartTimeBinding, BindingMode.OneWay);
            DateTime start = binder.Value;
            binder = new ValueBinder<DateTime>(item, EndTimeBinding, BindingMode.OneWay);
            DateTime end = binder.Value;

            if (start != DateTime.MinValue && end != DateTime.MinValue)
            {
                if ((start < FlexyGantt.GanttChart.ComputedStartTime - Buffer && end < FlexyGantt.GanttChart.ComputedStartTime - Buffer) ||
                    (start > FlexyGantt.GanttChart.ComputedEndTime + Buffer && end > FlexyGantt.GanttChart.ComputedEndTime + Buffer))
                    return false;
                else
                    return true;
            }
            else
                return false;
        }
        #endregion

        protected override void OnSourceItemsCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            object item;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (object newItem in e.NewItems)
                    {
                        item = newItem;
                        if (IsInTimeRange(item))
                            this.Add(item);
                    }
                    // The collection no longer matches the cached keyed list, so the next Filter
                    // rebuilds fully instead of updating by key.
                    _cachedFilteredList = null;
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object oldItem in e.OldItems)
                    {
                        item = oldItem;
                        // Removing an item that was filtered out finds nothing and leaves the
                        // collection unchanged.
                        this.Remove(item);
                    }
                    _cachedFilteredList = null;
                    break;
                // Replace and Reset refilter from scratch, and actions without a case change
                // nothing.
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Reset:
                    Filter();
                    break;
            }
        }
    }

}
