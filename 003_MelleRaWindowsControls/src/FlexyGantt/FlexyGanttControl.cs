using System;
using System.Windows;
using System.Collections;
using System.Collections.Generic;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    /********
     Events
    ********/

    /// <summary>
    /// Event arg for internally thrown TimesChange event.
    /// </summary>
    public class TimesChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the data source.
        /// </summary>
        /// <value>The data source.</value>
        public object DataSource { get; private set; }
        /// <summary>
        /// Returns the new start time after the event has occurred.
        /// </summary>
        /// <value>The start time.</value>
        public DateTime StartTime { get; private set; }
        /// <summary>
        /// Returns the new end time after the event has occurred.
        /// </summary>
        /// <value>The end time.</value>
        public DateTime EndTime { get; private set; }
        /// <summary>
        /// Returns the type of TimesChange occurred: ChildMoved, StartDateChange or EndDateChange.
        /// </summary>
        /// <value>The type of change.</value>
        public TaskTimeChangingType Type { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimesChangeEventArgs"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="type">The type.</param>
        public TimesChangeEventArgs(object dataSource, DateTime start, DateTime end, TaskTimeChangingType type)
        {
            // The values are fixed at construction. Outside code can only read them, because the
            // setters are private.
            DataSource = dataSource;
            StartTime = start;
            EndTime = end;
            Type = type;
        }
    }

    /// <summary>
    /// Event arg for internally thrown TimesChanging event.
    /// </summary>
    public class TimesChangingEventArgs : TimesChangeEventArgs
    {
        /// <summary>
        /// Sets/Gets the new start time when the event has occurred.
        /// </summary>
        /// <value>The start time.</value>
        public new DateTime StartTime { get; set; }
        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        /// <value>The end time.</value>
        public new DateTime EndTime { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimesChangingEventArgs"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="type">The type.</param>
        public TimesChangingEventArgs(object dataSource, DateTime start, DateTime end, TaskTimeChangingType type)
            : base(dataSource, start, end, type)
        {
            // StartTime and EndTime here hide the base properties with "new", so the handler can
            // edit these copies. The base copies keep the constructor values. Code that reads the
            // event through a TimesChangeEventArgs reference sees the original times, not a
            // handler's edits.
            StartTime = start;
            EndTime = end;
        }
    }

    /// <summary>
    /// Event arg for internally thrown DeleteDependencyClicked event.
    /// </summary>
    public class DeleteDependencyClickedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the dependency information.
        /// </summary>
        /// <value>The dependency information.</value>
        public object DependencyInfo { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteDependencyClickedEventArgs"/> class.
        /// </summary>
        /// <param name="depInfo">The dependency info.</param>
        public DeleteDependencyClickedEventArgs(object depInfo)
        {
            // The dependency info is typed as object and passed through unchecked. Handlers must
            // cast it to whatever the raising code supplies.
            this.DependencyInfo = depInfo;
        }
    }

    /// <summary>
    /// Event arg for FilterTasksByTimeRange event.
    /// </summary>
    public class FilterTasksByTimeRangeEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the source list.
        /// </summary>
        /// <value>The source list.</value>
        public IEnumerable SourceList { get; private set; }
        /// <summary>
        /// The modified list after filtering is done.
        /// </summary>
        /// <value>The filtered list.</value>
        public IEnumerable FilteredList { get; set; }
        /// <summary>
        /// Gets the time range start.
        /// </summary>
        /// <value>The time range start.</value>
        public DateTime TimeRangeStart { get; private set; }
        /// <summary>
        /// Gets the time range end.
        /// </summary>
        /// <value>The time range end.</value>
        public DateTime TimeRangeEnd { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterTasksByTimeRangeEventArgs" /> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="timeRangeStart">The time range start.</param>
        /// <param name="timeRangeEnd">The time range end.</param>
        public FilterTasksByTimeRangeEventArgs(IEnumerable source, DateTime timeRangeStart, DateTime timeRangeEnd)
        {
            // FilteredList is not set here and stays null until a handler assigns it. Callers must
            // treat null as "no filtering was done".
            SourceList = source;
            TimeRangeStart = timeRangeStart;
            TimeRangeEnd = timeRangeEnd;
        }
    }
}
