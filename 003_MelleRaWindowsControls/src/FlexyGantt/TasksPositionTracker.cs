/*
 * Tracks the start times of a source collection's items so callers can find the nearest task start
 * before or after a given time. Each item's start is read through the start-time binding and
 * counted in a StartTimesList. Add and remove events on the collection update that list, and other
 * changes rebuild it. A changed start time on an existing item reaches the list only through
 * UpdateTimes. Dispose detaches from the collection and empties the list.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class TasksPositionTracker
    {
        #region Fields
        private FlexyGantt _fg;
        private IEnumerable _sourceItems;
        private Binding _startTimeBinding;
        private StartTimesList _startTimesList;
        #endregion

        #region Properties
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
        #endregion


        public TasksPositionTracker(FlexyGantt gantt, IEnumerable sourceItems, Binding startTimeBinding)
        {
            _fg = gantt;
            _sourceItems = sourceItems;
            _startTimeBinding = startTimeBinding;

            if (_sourceItems is INotifyCollectionChanged) 
            {
                ((INotifyCollectionChanged)_sourceItems).CollectionChanged += new NotifyCollectionChangedEventHandler(TimeRangeBasedItemsFilter_CollectionChanged); 
            }

            _startTimesList = new StartTimesList();
            InitOrderedList();
        }


        #region Public Methods

        /// <summary>
        /// Both values are needed because the list counts occurrences: the old time loses one count
        /// and the new time gains one.
        /// </summary>
        public void UpdateTimes(DateTime newValue, DateTime oldValue)
        {
            _startTimesList.RemoveStartTimeFromList(oldValue);
            _startTimesList.AddStartTimeToList(newValue);
        }

        /// <summary>
        /// True when some stored start lies strictly before time. With starts [10, 20, 30], a time
        /// of 20 matches index 1, which has an earlier entry, so the result is true. A time of 35
        /// lands past the end, so it is also true. Times of 5 and 10 resolve to index 0, so they
        /// give false.
        /// </summary>
        public bool AreTasksAvailableBefore(DateTime time)
        {
            int i = _startTimesList.GetMatchingEntry(time);

            if (i == -1)
                return false;
            else if (time <= _startTimesList.GetTimeAtIndex(i) && i > 0)
                return true;
            else if (time > _startTimesList.GetTimeAtIndex(i))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the latest start strictly before time, or DateTime.MinValue when there is none.
        /// With [10, 20, 30], a time of 25 resolves to index 2 and gives 20, 35 gives 30, and 10
        /// gives MinValue.
        /// </summary>
        public DateTime GetNextTaskStartTimeLeft(DateTime time)
        {
            int i = _startTimesList.GetMatchingEntry(time);

            if (i == -1)
                return DateTime.MinValue;
            else if (time <= _startTimesList.GetTimeAtIndex(i) && i > 0)
                return _startTimesList.GetTimeAtIndex(i-1);
            else if (time > _startTimesList.GetTimeAtIndex(i))
                return _startTimesList.GetTimeAtIndex(i);
            else
                return DateTime.MinValue;
        }

        /// <summary>
        /// True when some stored start is at or after time. The matching entry is earlier than time
        /// only when time lies beyond the last entry.
        /// </summary>
        public bool AreTasksAvailableAfter(DateTime time)
        {
            int i = _startTimesList.GetMatchingEntry(time);

            if (i == -1)
                return false;
            else if (time <= _startTimesList.GetTimeAtIndex(i))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the earliest start at or after time, so a start equal to time is returned
        /// itself. With [10, 20, 30], a time of 20 gives 20, 25 gives 30, and 35 gives
        /// DateTime.MinValue.
        /// </summary>
        public DateTime GetNextTaskStartTimeRight(DateTime time)
        {
            int i = _startTimesList.GetMatchingEntry(time);

            if (i == -1)
                return DateTime.MinValue;
            else if (time <= _startTimesList.GetTimeAtIndex(i))
                return _startTimesList.GetTimeAtIndex(i);
            else
                return DateTime.MinValue;
        } 
        #endregion

        #region Private Helpers

        /// <summary>
        /// A null item counts as DateTime.MinValue, which is then stored like any other start.
        /// </summary>
        private DateTime GetStartTime(object item)
        {
            if (item == null)
                return DateTime.MinValue;

            var binder = new ValueBinder<DateTime>(item, StartTimeBinding, BindingMode.OneWay);
            var val = binder.Value;
            return val;
        }
        #endregion

        #region Events

        private void TimeRangeBasedItemsFilter_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnSourceItemsCollectionChanged(e);
        }

        /// <summary>
        /// Each added or removed item adjusts one count. Every other action reaches the default
        /// case and rebuilds the whole list from SourceItems.
        /// </summary>
        protected virtual void OnSourceItemsCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            object item;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (object newItem in e.NewItems)
                    {
                        item = newItem;
                        _startTimesList.AddStartTimeToList(GetStartTime(item));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object oldItem in e.OldItems)
                    {
                        item = oldItem;
                        _startTimesList.RemoveStartTimeFromList(GetStartTime(item));
                    }
                    break;
                default:
                    InitOrderedList();
                    break;
            }
        }



        private void InitOrderedList()
        {
            _startTimesList.Clear();

            foreach (object item in SourceItems)
                _startTimesList.AddStartTimeToList(GetStartTime(item));
        }



        #endregion


        internal void Dispose()
        {
            if (_sourceItems is INotifyCollectionChanged) 
            {
                ((INotifyCollectionChanged)_sourceItems).CollectionChanged -= new NotifyCollectionChangedEventHandler(TimeRangeBasedItemsFilter_CollectionChanged); 
            }
            _startTimesList.Clear();

        }
    }
}
