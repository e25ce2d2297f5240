using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Represents a collection of intervals with methods for their addition.
    /// </summary>
    public class TimePeriodCollection : IEnumerable<TimePeriod>
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="TimePeriodCollection"/> class.
        /// </summary>
        public TimePeriodCollection()
        {
            this._intervals = new List<TimePeriod>();
            // Start begins at MaxValue and Finish at MinValue, so the first Add always sets both;
            // on an empty collection Start is later than Finish.
            this._start = DateTime.MaxValue;
            this._duration = TimeSpan.Zero;
            this._end = DateTime.MinValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimePeriodCollection"/> class initialized with another enumerable collection of instances of <see cref="TimePeriod"/>.
        /// </summary>
        /// <param name="initialValues">Enumerable collection of <see cref="TimePeriod"/>, used to initialize the <see cref="TimePeriodCollection"/>.<para>If no initialization values are required, use it to identity the default constructor.</para></param>
        public TimePeriodCollection(IEnumerable<TimePeriod> initialValues)
            : this()
        {
            if (initialValues != null)
            {
                AddRange(initialValues);
            }
        } 
        #endregion

        /// <summary>
        /// Adds an instance of <see cref="TimePeriod"/> to the collection.
        /// </summary>
        /// <param name="timePeriod">An instance of <see cref="TimePeriod"/> to add.</param>
        /// <remarks>
        /// Adding an instance of <see cref="TimePeriod"/> with the following members (in pseudo-code):
        /// <code>
        /// timePeriod.Start = DateTime.Today;
        /// timePeriod.End = DateTime.Today.AddHours(2);
        /// </code>
        /// is the same as adding TimePeriod to an empty collection (without any other TimePeriods in the collection), as follows:
        /// <code>
        /// TimePeriodCollection timePeriodCollection = new TimePeriodCollection();
        /// timePeriodCollection.Add(new TimePeriod(DateTime.Today, DateTime.Today.AddHours(2)));
        /// </code>
        /// which results in the properties of <c>timePeriodCollection</c> object contain the following values:
        /// <code>
        /// timePeriodColleciton.Start == timePeriod.Start == DateTime.Today
        /// timePeriodCollection.End == timePeriod.End == DateTime.Today.AddHours(2)
        /// </code>
        /// <code>
        /// timePeriodColleciton.Count == 1
        /// timePeriodCollection[0] == timePeriod == new TimePeriod(DateTime.Today, DateTime.Today.AddHours(2))
        /// </code>
        /// <code>
        /// timePeriodColleciton.Finish == DateTime.Today.AddHours(2)
        /// timePeriodColleciton.Start == DateTime.Today
        /// timePeriodColleciton.Duration == new TimeSpan(2, 0, 0)
        /// </code>
        /// </remarks>
        public void Add(TimePeriod timePeriod)
        {
            // Only the local copy is marked read-only; the caller's struct is unchanged.
            timePeriod.IsReadOnly = true;

            if (timePeriod.Duration < TimeSpan.Zero)
            {
                // Inverted periods are normalised to positive duration, so every stored interval
                // runs forward in time.
                timePeriod = new TimePeriod(timePeriod.End, timePeriod.Start, true);
            }

            // A period starting at or after the current Finish skips the scan and is appended at
            // the end.
            if (timePeriod.Start < this._end)
            {
                for (int i = 0; i < this.Count; i++)
                {
                    TimePeriod currentTimePeriod = this._intervals[i];

                    // Fully before this interval with no overlap: inserted here, and the total
                    // grows by its whole duration.
                    if (timePeriod.End < currentTimePeriod.Start)
                    {
                        this._intervals.Insert(i, timePeriod);

                        if (timePeriod.Start < this._start)
                        {
                            this._start = timePeriod.Start;
                        }

                        this._duration += timePeriod.Duration;

                        return;
                    }
                    else if (timePeriod.Start < currentTimePeriod.Start)
                    {
                        // The new period starts before the current one and reaches into it; which
                        // branch runs depends on whether it also touches the previous interval.
                        TimePeriod? previous = ((i > 0) ? this._intervals[i - 1] : (TimePeriod?)null);

                        if (!previous.HasValue || timePeriod.Start > previous.Value.End)
                        {
                            TimePeriod merged = currentTimePeriod.Union(timePeriod);
                            this._intervals[i] = merged;
                            TimeSpan absorbed = AbsorbFollowing(i);
                            merged = this._intervals[i];

                            if (merged.Start < this._start)
                            {
                                this._start = merged.Start;
                            }

                            // Only the growth of the merged interval is added to the total, e.g.
                            // [9:00-11:00] merged with [8:00-10:00] adds 1 hour.
                            this._duration += merged.Duration - currentTimePeriod.Duration - absorbed;

                            if (merged.End > this._end)
                            {
                                this._end = merged.End;
                            }

                            return;
                        }
                        else
                        {
                            TimePeriod prev = previous.Value;
                            // Here the current interval is joined with the previous one and with
                            // the new period.
                            TimePeriod merged = currentTimePeriod.Union(prev).Union(timePeriod);
                            this._intervals.RemoveAt(i);
                            // After RemoveAt the previous interval is still at i-1, so the merge
                            // replaces it in place.
                            this._intervals[i - 1] = merged;
                            TimeSpan absorbed = AbsorbFollowing(i - 1);
                            merged = this._intervals[i - 1];
                            this._duration += merged.Duration - currentTimePeriod.Duration - prev.Duration - absorbed;

                            if (merged.End > this._end)
                            {
                                this._end = merged.End;
                            }

                            return;
                        }
                    }
                    else if (timePeriod.Start < currentTimePeriod.End)
                    {
                        // The new period starts inside the current interval; the next interval
                        // decides whether the two can bridge.
                        TimePeriod? next = ((i < this.Count - 1) ? this._intervals[i + 1] : (TimePeriod?)null);

                        if (!next.HasValue || timePeriod.End < next.Value.Start)
                        {
                            TimePeriod merged = currentTimePeriod.Union(timePeriod);
                            this._intervals[i] = merged;

                            this._duration += merged.Duration - currentTimePeriod.Duration;

                            if (merged.End > this._end)
                            {
                                this._end = merged.End;
                            }

                            return;
                        }
                        else
                        {
                            TimePeriod nxt = next.Value;
                            TimePeriod merged = currentTimePeriod.Union(timePeriod).Union(nxt);
                            // After RemoveAt the next interval has shifted down to index i, so the
                            // merge overwrites it.
                            this._intervals.RemoveAt(i);
                            this._intervals[i] = merged;
                            TimeSpan absorbed = AbsorbFollowing(i);
                            merged = this._intervals[i];
                            // The durations of all intervals folded into the merge are subtracted here.
                            this._duration += merged.Duration - currentTimePeriod.Duration - nxt.Duration - absorbed;

                            if (merged.End > this._end)
                            {
                                this._end = merged.End;
                            }

                            return;
                        }
                    }
                }
            }

            // Reached when the period starts at or after Finish, or no interval caught it during
            // the scan.
            this._intervals.Add(timePeriod);

            if (timePeriod.Start < this._start)
            {
                this._start = timePeriod.Start;
            }

            this._duration += timePeriod.Duration;
            // Finish is set to this period's end outright, not compared with the old value.
            this._end = timePeriod.End;
        }

        /// <summary>
        /// Adds an enumerable collection of instances of <see cref="TimePeriod"/> to the current instance.
        /// </summary>
        /// <param name="timeIntervals">Enumerable collection of instances of <see cref="TimePeriod"/> to add to the collection.</param>
        /// <remarks>
        /// <para>
        /// Adding an instance of <see cref="TimePeriodCollection"/> with multiple elements to another instance of <see cref="TimePeriodCollection"/> is the same as
        /// adding each element contained in the parameter object to the current instance of <see cref="TimePeriodCollection"/>.
        /// </para>
        /// <para>
        /// <example>
        /// In the following code the final result of <c>intervalsCollection</c> would contain elements <c>[1], [2] and [3]</c>:
        /// <code>
        /// TimePeriod intervalCollection1; // assume containing a single element [1]
        /// TimePeriod intervalCollection2; // assume containing two elements [2] and [3]
        /// intervalCollection1.AddRange(intervalCollection2);
        /// </code>
        /// while the following code has the same result:
        /// <code>
        /// TimePeriod intervalCollection1; // assume containing a single element [1]
        /// TimePeriod intervalCollection2; // assume containing two elements [2] and [3]
        /// intervalCollection1.Add(intervalCollection2[0]);
        /// intervalCollection1.Add(intervalCollection2[1]);
        /// </code>        
        /// </example>
        /// </para>
        /// </remarks>
        public void AddRange(IEnumerable<TimePeriod> timeIntervals)
        {
            // Each element goes through Add, so normalising and merging apply one at a time in
            // input order.
            foreach (TimePeriod interval in timeIntervals)
            {
                this.Add(interval);
            }
        }

        private TimeSpan AbsorbFollowing(int index)
        {
            TimeSpan removed = TimeSpan.Zero;
            while (index + 1 < this._intervals.Count && this._intervals[index + 1].Start <= this._intervals[index].End)
            {
                removed += this._intervals[index + 1].Duration;
                this._intervals[index] = this._intervals[index].Union(this._intervals[index + 1]);
                this._intervals.RemoveAt(index + 1);
            }
            return removed;
        }

        /// <summary>
        /// Returns the enumerator of <see cref="IEnumerator"/>, which allows you to step through all elements of the collection.
        /// </summary>
        /// <see cref="IEnumerator"/>
        public IEnumerator<TimePeriod> GetEnumerator()
        {
            return this._intervals.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Gets a subset of elements from the current instance of <see cref="TimePeriodCollection"/>, sorted by <see cref="TimePeriod.Start"/> 
        /// member of <see cref="TimePeriod"/>, in ascending order.
        /// </summary>
        public IEnumerable<TimePeriod> Ascending
        {
            get
            {
                // Deferred LINQ query: it sorts on every enumeration and reflects later Adds.
                var result = from interval in this._intervals
                             orderby interval.Start ascending
                             select interval;
                return result;
            }
        }

        /// <summary>
        /// Gets the count of the elements in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                return _intervals.Count;
            }
        }

            /// <summary>
        /// Returns a subset of elements from the current instance of <see cref="TimePeriodCollection"/>, sorted by <see cref="TimePeriod.Start"/> 
        /// member of <see cref="TimePeriod"/>, in descending order.
        /// </summary>       
        public IEnumerable<TimePeriod> Descending
        {
            get
            {
                // Deferred and re-sorted on each enumeration, like Ascending.
                var result = from interval in this._intervals
                             orderby interval.Start descending
                             select interval;
                return result; ;
            }
        }

        private TimeSpan _duration;

        /// <summary>
        /// Gets the total duration of the time taken up by all intervals in the collection.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return this._duration;
            }
        }

        private DateTime _end;

        /// <summary>
        /// Returns the end of all instances of <see cref="TimePeriod"/> in the current collection, regardless of the ordering.
        /// </summary>
        public DateTime Finish
        {
            get
            {
                return this._end;
            }
        }

        private List<TimePeriod> _intervals;

        /// <summary>
        /// Gets an instance of <see cref="TimePeriod"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to retrieve. </param>
        /// <returns>An instance of <see cref="TimePeriod"/> at the specified index.</returns>
        public TimePeriod this[int index]
        {
            get
            {
                return this._intervals[index];
            }
        }

        private DateTime _start;

        /// <summary>
        /// Returns the start of all instances of <see cref="TimePeriod"/> in the current collection, regardless of the ordering.
        /// </summary>
        public DateTime Start
        {
            get
            {
                return this._start;
            }
        }
    }
}
