/*
 * Batches UI refreshes: while an update session is open, update requests are queued instead of
 * applied, and closing the session replays them. BeginUpdate opens a session only when none is
 * open, and TryDelayedUpdate either queues the item or calls PartialUpdate at once. EndUpdate
 * closes the session and calls each queued item from last to first, with PartialUpdate and its
 * stored tag or with TotalUpdate when no single tag was kept. DelayUpdates wraps BeginUpdate and
 * EndUpdate for a using block, so only the scope that opened the session closes it. All state is
 * static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelleRa.Windows.Controls.Gantt
{
    public class DelayUpdateUtil
    {
        /// <summary>
        /// Maps a queued item to the tag for its partial update; an item with no entry gets a
        /// TotalUpdate.
        /// </summary>
        private static Dictionary<IUIUpdateable, object> _dirtyDic;
        /// <summary>
        /// Ordered queue of items to refresh, without duplicates, replayed in reverse by EndUpdate.
        /// </summary>
        private static List<IUIUpdateable> _dirtyList;

        static DelayUpdateUtil()
        {
            _dirtyDic = new Dictionary<IUIUpdateable, object>();
            _dirtyList = new List<IUIUpdateable>();
            IsUpdating = false;
        }

        public static bool IsUpdating { get; private set; }

        /// <summary>
        /// Returns false, and leaves the open session and its queue untouched, when a session is
        /// already open.
        /// </summary>
        public static bool BeginUpdate()
        {
            if (IsUpdating) return false;
            _dirtyDic.Clear();
            _dirtyList.Clear();
            IsUpdating = true;
            return true;
        }

        public static void TryDelayedUpdate(IUIUpdateable ui, object tag)
        {
            TryDelayedUpdate(ui, tag, null);
        }

        public static void TryDelayedUpdate(IUIUpdateable ui, object tag, Type insertBeforeType)
        {
            if (IsUpdating) DelayUpdate(ui, tag, insertBeforeType);
            else ui.PartialUpdate(tag);
        }

        /// <summary>
        /// Takes the item out of the queue so EndUpdate will not call it.
        /// </summary>
        public static void RemoveUpdates(IUIUpdateable ui)
        {
            _dirtyList.Remove(ui);
        }

        internal static void DelayUpdate(IUIUpdateable ui, object tag)
        {
            DelayUpdate(ui, tag, null);
        }

        internal static void DelayUpdate(IUIUpdateable ui, object tag, Type insertBeforeType)
        {
            if (_dirtyList.Contains(ui) == false)
            {
                // If no queued item has insertBeforeType, the item is added at the end.
                if (insertBeforeType != null)
                {
                    int chdCntr = -1;
                    bool inserted = false;
                    foreach (IUIUpdateable chd in _dirtyList)
                    {
                        chdCntr++;
                        if (chd.GetType() == insertBeforeType)
                        {
                            _dirtyList.Insert(chdCntr, ui);
                            inserted = true;
                            break;
                        }
                    }
                    if (!inserted) _dirtyList.Add(ui);
                }
                else
                {
                    _dirtyList.Add(ui);
                }
                // A null tag stores nothing, so the item gets a TotalUpdate.
                if (tag != null) _dirtyDic[ui] = tag;
            }
            else
            {
                // A second request with a different tag object (reference comparison) drops the
                // tag, turning the item's partial update into a TotalUpdate; the same tag keeps it
                // partial.
                if (_dirtyDic.ContainsKey(ui) && _dirtyDic[ui] != tag) _dirtyDic.Remove(ui);
            }
        }

        public static void EndUpdate()
        {
            // Cleared first, so a TryDelayedUpdate made while the queue is replayed runs at once
            // instead of being queued.
            IsUpdating = false;

            IUIUpdateable[] items = new IUIUpdateable[_dirtyList.Count];
            _dirtyList.CopyTo(items);
            Dictionary<IUIUpdateable, object> dic = new Dictionary<IUIUpdateable, object>();
            CopyDictionary(_dirtyDic, dic);

            // The replay works on the copies, leaving the shared queue empty for any session
            // opened during it.
            _dirtyDic.Clear();
            _dirtyList.Clear();

            for (int i = items.Length - 1; i >= 0; i--)
            {
                IUIUpdateable ui = items[i];
                if (dic.ContainsKey(ui)) ui.PartialUpdate(dic[ui]);
                else ui.TotalUpdate();
            }

            items = null;
            dic.Clear();
        }

        private static void CopyDictionary(Dictionary<IUIUpdateable, object> source, Dictionary<IUIUpdateable, object> dest)
        {
            foreach (var key in source.Keys) dest[key] = source[key];
        }
    }

    /// <summary>
    /// Opens an update session in its constructor and closes it on Dispose only if this instance
    /// opened it, so nested scopes leave the outer session running.
    /// </summary>
    public class DelayUpdates : IDisposable
    {
        private bool startedBeginUpdate = false;

        public DelayUpdates()
        {
            startedBeginUpdate = DelayUpdateUtil.BeginUpdate();
        }

        public void Dispose()
        {
            if (startedBeginUpdate) DelayUpdateUtil.EndUpdate();
        }
    }
}
