using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Provides means of representing a time period.
    /// </summary>
    public struct TimePeriod : IEquatable<TimePeriod>, IComparable<TimePeriod>
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TimePeriod"/> class.
        /// </summary>
        /// <param name="start">The start date and time of the period.</param>
        /// <param name="duration">The timespan between the start and the end of the period.</param>
        public TimePeriod(DateTime start, TimeSpan duration) : this(start, duration, false) { }

        /// <summary>
        /// Empty spans MinValue to MinValue and is read-only, so IsEmpty is true for it.
        /// </summary>
        static TimePeriod()
        {
            _emptyPeriod = new TimePeriod(DateTime.MinValue, DateTime.MinValue, true);
        }
        #endregion

        private static TimePeriod _emptyPeriod;

        /// <summary>
        /// An empty, read-only instance of <see cref="TimePeriod"/>.
        /// </summary>
        public static TimePeriod Empty
        {
            get
            {
                // Returns a copy of the struct; changing that copy does not touch the shared
                // field, and setters on it throw while it stays read-only.
                return _emptyPeriod; ;
            }
        }

        /// <summary>
        /// Indicates whether the current instance of <see cref="TimePeriod"/> is empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Any period with both bounds at MinValue counts as empty, read-only or not.
                return this.Start == DateTime.MinValue && this.End == DateTime.MinValue;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimePeriod"/> class.
        /// </summary>
        /// <param name="start">Lower bound of the time period.</param>
        /// <param name="finish">Upper bound of the time period.</param>
        public TimePeriod(DateTime start, DateTime finish) : this(start, finish - start)
        {
        }

        internal TimePeriod(DateTime start, DateTime end, bool isReadOnly) : this(start, end - start, isReadOnly) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimePeriod"/> class.
        /// </summary>
        /// <param name="start">The start date and time of the period.</param>
        /// <param name="duration">The timespan between the start and the end of the period.</param>
        /// <param name="isReadOnly">Indicates whether or not the current instance of <see cref="TimePeriod"/> should be read-only.</param>
        public TimePeriod(DateTime start, TimeSpan duration, bool isReadOnly) : this()
        {
            // we prevent creating a period where the start time is in the past part of DateTime.MinValue but
            // the duration is sufficient to push the end of the period past DateTime.MinValue, and we prevent the same
            // problem at the opposite extreme.
            if (duration > TimeSpan.Zero && duration > DateTime.MaxValue - start)
            {
                // Clamps so start plus duration cannot pass MaxValue; DateTime.Add would otherwise
                // throw ArgumentOutOfRangeException.
                duration = DateTime.MaxValue - start;
            }
            else if (duration < TimeSpan.Zero && duration < DateTime.MinValue - start)
            {
                // Same clamp for negative durations ending before MinValue.
                duration = DateTime.MinValue - start;
            }

            this._start = start;
            this._duration = duration;
            // End is stored, not computed, so every setter that changes start or duration must
            // recompute it.
            this._end = start.Add(duration);

            this.IsReadOnly = isReadOnly;
        }

        /// <summary>
        /// Returns a copy of a given range
        /// </summary>
        /// <param name="from">The source range to be cloned.</param>
        /// <returns>A new clone of the source range.</returns>
        public TimePeriod Clone(TimePeriod from)
        {
            // Uses only the argument; the instance it is called on is ignored.
            return new TimePeriod(from.Start, from.End, from.IsReadOnly);
        }

        private bool _isReadOnly;

        internal bool IsReadOnly
        {
            get { return this._isReadOnly; }
            set { this._isReadOnly = value; }
        }

        private DateTime _start;

        /// <summary>
        /// Gets/sets the Lower bound of the time period.
        /// </summary>
        [Category("Content")]
        public DateTime Start
        {
            get
            {
                return this._start;
            }
            set
            {
                if (this.IsReadOnly) throw new Exception("Cannot set Start on a ReadOnly TimePeriod.");
                if (value != this._start)
                {
                    this._start = value;
                    // Moving Start keeps Duration and shifts End with it; Start itself is not
                    // clamped here, so Add can throw near the limits.
                    this._end = this._start.Add(this._duration);
                }
            }
        }

        private TimeSpan _duration;

        /// <summary>
        /// Gets/sets the length of the time period.
        /// </summary>
        [Category("Content")]
        public TimeSpan Duration
        {
            get
            {
                return this._duration;
            }
            set
            {
                if (this.IsReadOnly) throw new Exception("Cannot set Duration on a ReadOnly TimePeriod.");

                // we prevent creating a period where the start time is in the past part of DateTime.MinValue but
                // the duration is sufficient to push the end of the period past DateTime.MinValue, and we prevent the same
                // problem at the opposite extreme.
                if (value > TimeSpan.Zero && value > DateTime.MaxValue - this._start)
                {
                    // Same clamping as the constructor, applied before the equality check so a
                    // clamped value still counts as a change.
                    value = DateTime.MaxValue - this._start;
                }
                else if (value < TimeSpan.Zero && value < DateTime.MinValue - this._start)
                {
                    value = DateTime.MinValue - this._start;
                }

                if (value != this._duration)
                {
                    this._duration = value;
                    this._end = this._start.Add(this._duration);
                }
            }
        }

        private DateTime _end;

        /// <summary>
        /// Gets/sets Upper bound of the time period.
        /// </summary>
        [Category("Content")]
        public DateTime End
        {
            get
            {
                return this._end;
            }
            set
            {
                if (this.IsReadOnly) throw new Exception("Cannot set End on a ReadOnly TimePeriod.");
                // End is set through Duration, so Start stays fixed and the same clamping applies.
                this.Duration = value - this.Start;
            }
        }

        /// <summary>
        /// Determines whether the current instance of <see cref="TimePeriod"/> equals to another instance of <see cref="TimePeriod"/>.
        /// </summary>
        /// <param name="other">The other instance of <see cref="TimePeriod"/> to compare with.</param>
        /// <returns>Returns <c>true</c> if the current instance is considered equal to another instance of <see cref="TimePeriod"/>.
        /// Otherwise returns <c>false</c>.</returns>
        public bool Equals(TimePeriod other)
        {
            // Note that we don't compare ReadOnly here because two objects with the same values
            // are considered equal regardles of their ReadOnly flags.
            return this.Start.Equals(other.Start) && this.Duration.Equals(other.Duration);
        }

        /// <summary>
        /// Compares this instance of <see cref="TimePeriod"/> with another instance of <see cref="TimePeriod"/> and indicates where this instance falls in the sorting order.
        /// </summary>
        /// <param name="value">The value to compare with this instance of <see cref="TimePeriod"/>.</param>
        /// <returns>A 32-bit signed integer that indicates sorting order of this instance of <see cref="TimePeriod"/> compared to another instance of <see cref="TimePeriod"/>.
        /// </returns>
        public int CompareTo(TimePeriod other)
        {
            // Orders by Start only; two periods with equal starts compare as 0 even when their
            // durations differ, while Equals treats them as different.
            return this.Start.CompareTo(other.Start);
        }

        /// <summary>
        /// Returns the instance of <see cref="TimePeriod"/> representing the intersection of the current instance of <see cref="TimePeriod"/> and another instance of <see cref="TimePeriod"/>.
        /// <remarks>
        /// It is assumed that the intersection is solely defined by the start and the end of each instance. The orientation of time has nothing to do with
        /// start/end being casual or inverted, per se. In other words, two instances can be equal in theory but differ in representation:
        /// while one is oriented along the positive path of time and is actually defined starting at a lower value, another is inverted and
        /// is defined starting at a higher value.
        /// <para>in the following example:</para>
        /// <code>
        /// TimePeriod a = new TimePeriod(DateTime.Today, DateTime.Today.AddHours(2));
        /// TimePeriod b = new TimePeriod(DateTime.Today.AddHours(2), DateTime.Today);
        /// TimePeriod intersection = a.Intersect(b);
        /// </code>
        /// <para>the value of intersection will contain a TimePeriod with Start value of
        /// <code>DateTime.Today.AddHours(2)</code> and End value of <code>DateTime.Today</code>.
        /// </para>
        /// </remarks>
        /// </summary>
        /// <param name="other">Another instance of <see cref="TimePeriod"/>, which intersects with this instance.</param>
        /// <returns>The intersection of the two instances.</returns>
        public TimePeriod? Intersect(TimePeriod other)
        {
            DateTime lowOpen, highOpen, lowClosed, highClosed;

            if (IsPositiveDuration(this))
            {
                lowOpen = this.Start;
                highOpen = this.End;
            }
            else
            {
                lowOpen = this.End;
                highOpen = this.Start;
            }

            if (IsPositiveDuration(other))
            {
                lowClosed = other.Start;
                highClosed = other.End;
            }
            else
            {
                lowClosed = other.End;
                highClosed = other.Start;
            }

            // Bounds are inclusive: periods that merely touch (one ends where the other starts)
            // intersect, giving a zero-length period.
            if (lowOpen > highClosed || highOpen < lowClosed)
            {
                // no intersection, returning null
                return null;
            }
            else
            {
                DateTime start = (lowOpen > lowClosed ? lowOpen : lowClosed);
                DateTime end = (highOpen < highClosed ? highOpen : highClosed);
                // Result keeps the orientation when both inputs share it; with mixed orientation
                // it comes back inverted.
                if (IsPositiveDuration(this) == IsPositiveDuration(other))
                    return new TimePeriod(start, end);
                else
                    return new TimePeriod(end, start);
            }
        }

        private static bool IsPositiveDuration(TimePeriod tp)
        {
            // Zero duration counts as positive.
            return tp.Duration >= TimeSpan.Zero;
        }

        /// <summary>
        /// Returns the instance of <see cref="TimePeriod"/> representing the union of the current instance of <see cref="TimePeriod"/> and another instance of <see cref="TimePeriod"/>.
        /// </summary>
        /// <param name="other">Another instance of <see cref="TimePeriod"/>, which intersects with this instance.</param>
        /// <remarks>
        /// It is assumed that the intersection is solely defined by the start and the end of each instance. The orientation of time has nothing to do with
        /// start/end being casual or inverted, per se. In other words, two instances can be equal in theory but differ in representation:
        /// while one is oriented along the positive path of time and is actually defined starting at a lower value, another is inverted and
        /// is defined starting at a higher value.
        /// <para>in the following example:</para>
        /// <code>
        /// TimePeriod a = new TimePeriod(DateTime.Today, DateTime.Today.AddHours(2));
        /// TimePeriod b = new TimePeriod(DateTime.Today.AddHours(2), DateTime.Today);
        /// TimePeriod union = a.Union(b);
        /// </code>
        /// <para>the value of union will contain a TimePeriod with Start value of <code>DateTime.Today</code>
        /// and End value of <code>DateTime.Today.AddHours(2)</code>.
        /// </para>
        /// </remarks>
        /// <returns>The union of the two instances.</returns>
        public TimePeriod Union(TimePeriod other)
        {
            DateTime lowOpen, highOpen, lowClosed, highClosed;

            if (IsPositiveDuration(this))
            {
                lowOpen = this.Start;
                highOpen = this.End;
            }
            else
            {
                lowOpen = this.End;
                highOpen = this.Start;
            }

            if (IsPositiveDuration(other))
            {
                lowClosed = other.Start;
                highClosed = other.End;
            }
            else
            {
                lowClosed = other.End;
                highClosed = other.Start;
            }

            // Union spans from the lower to the higher bound even when the inputs do not overlap,
            // so any gap between them is included.
            DateTime start = (lowOpen < lowClosed ? lowOpen : lowClosed);
            DateTime end = (highOpen > highClosed ? highOpen : highClosed);

            return new TimePeriod(start, end);
        }
    }
}
