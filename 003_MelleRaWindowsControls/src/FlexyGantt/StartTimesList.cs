/*
 * Holds a sorted list of distinct start times plus a count of how many additions share each time,
 * so a repeated time is stored once. Adding and removing both locate a time with the binary search
 * in GetMatchingEntryRecursively. GetMatchingEntry and GetTimeAtIndex expose that search and the
 * sorted entries to callers.
 */
using System;
using System.Collections.Generic;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    internal class StartTimesList
    {

        #region Variables

        private List<DateTime> _orderedStartTimes;
        private Dictionary<DateTime, int> _timeVsEntries;

        #endregion

        public StartTimesList()
        {
            _orderedStartTimes = new List<DateTime>();
            _timeVsEntries = new Dictionary<DateTime, int>();
        }

        /// <summary>
        /// Any index at or past the end yields DateTime.MinValue instead of an entry.
        /// </summary>
        public DateTime GetTimeAtIndex(int index)
        {
            if (_orderedStartTimes.Count <= index)
                return DateTime.MinValue;

            return _orderedStartTimes[index];
        }

        public void AddStartTimeToList(DateTime st)
        {
            if (_orderedStartTimes.Count == 0)
            {
                _orderedStartTimes.Add(st);
                _timeVsEntries[st] = 1;
            }
            else
            {
                // The index points at an equal entry or a neighbour, and the comparisons below
                // pick the slot. With [1, 3, 5], a value of 4 returns index 2 (value 5) and is
                // inserted at 2. A value of 6 also returns 2, but because 5 < 6 it goes in at 3.
                int index = GetMatchingEntryRecursively(0, _orderedStartTimes.Count - 1, st);

                if (_orderedStartTimes[index] == st)
                {
                    _timeVsEntries[st]++;
                }
                else if (_orderedStartTimes[index] < st)
                {
                    _orderedStartTimes.Insert(index + 1, st);
                    _timeVsEntries[st] = 1;
                }
                else if (_orderedStartTimes[index] > st)
                {
                    _orderedStartTimes.Insert(index, st);
                    _timeVsEntries[st] = 1;
                }
            }
        }

        public void RemoveStartTimeFromList(DateTime st)
        {
            if (_orderedStartTimes.Count == 0)
                return;

            int index = GetMatchingEntryRecursively(0, _orderedStartTimes.Count - 1, st);

            if (_orderedStartTimes[index] == st)
            {
                // A time leaves the sorted list only when its last count is removed. A time that
                // is not present changes nothing.
                _timeVsEntries[st]--;

                if (_timeVsEntries[st] == 0)
                {
                    _orderedStartTimes.RemoveAt(index);
                    _timeVsEntries.Remove(st);
                }
            }
        }

        public void Clear()
        {
            _timeVsEntries.Clear();
            _orderedStartTimes.Clear();
        }

        public int GetMatchingEntry(DateTime time)
        {
            if (_orderedStartTimes.Count == 0)
                return -1;

            return GetMatchingEntryRecursively(0, _orderedStartTimes.Count - 1, time);
        }


        /// <summary>
        /// Returns the index of an equal entry, or else the first later entry. A time before all
        /// entries gives startPos and one after all gives lastPos. Tracing [1, 3, 5] for 4: neither
        /// end matches, and the middle entry 3 &lt; 4, so the search continues on [2, 2], where 4
        /// &lt; 5 returns 2.
        /// </summary>
        private int GetMatchingEntryRecursively(int startPos, int lastPos, DateTime time)
        {
            if (time < _orderedStartTimes[startPos])
                return startPos;

            if (_orderedStartTimes[lastPos] < time)
                return lastPos;

            if (time == _orderedStartTimes[startPos])
                return startPos;

            if (time == _orderedStartTimes[lastPos])
                return lastPos;

            int pos = (lastPos + startPos) / 2;

            if (_orderedStartTimes[pos] == time)
                return pos;

            if (_orderedStartTimes[pos] < time)
                return GetMatchingEntryRecursively(pos + 1, lastPos, time);
            else
                return GetMatchingEntryRecursively(startPos, pos, time);
        }

    }
}
