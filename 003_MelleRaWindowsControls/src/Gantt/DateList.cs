/*
 * Keys each DateTime by the ticks of its date part, so values on the same calendar day share one
 * key.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    using System;

    using MelleRa.Windows.Controls.Gantt.Utils;

    public class DateList : LookUpList<long, DateTime>
    {
        protected override long GetKeyFromValue(DateTime value)
        {
            return value.Date.Ticks;
        }
    }
}
