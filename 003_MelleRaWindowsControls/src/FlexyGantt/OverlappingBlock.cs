/*
 * Groups TaskItemControl items whose times overlap and lays them out in rows. The block's
 * StartTime and EndTime span all its members; the span is recomputed when an item is added, and
 * when one is removed while members remain. GetBlocksFromEntities splits the members first-fit
 * into sub-blocks in which no two items overlap. ComputeIndicesAndHeight then passes each item its
 * row index and a per-row share of its height.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    internal class OverlappingBlock
    {
        private List<TaskItemControl> entities;
        public OverlappingBlock(TaskItemControl entity)
        {
            StartTime = entity.StartTime;
            EndTime = entity.EndTime;
            entities = new List<TaskItemControl>();
            entities.Add(entity);
        }

        public List<TaskItemControl> Entities
        {
            get
            {
                return entities;
            }
        }
        private DateTime startTime;
        public DateTime StartTime
        {
            get { return startTime; }
            private set { startTime = value; }
        }
        private DateTime endTime;
        public DateTime EndTime
        {
            get { return endTime; }
            private set { endTime = value; }
        }

        /// <summary>
        /// Two intervals overlap when t1 starts inside t2, ends inside t2, or strictly contains t2.
        /// Touching ends do not overlap: [1,2] and [2,3] fail all three tests. Members equal to t1
        /// are skipped.
        /// </summary>
        internal bool IsOverlappingWithExcludeCurrentItem(TaskItemControl t1)
        {
            foreach (TaskItemControl t2 in entities)
            {
                if (t2 == t1)
                    continue;
                if (t1.StartTime >= t2.StartTime && t1.StartTime < t2.EndTime)
                    return true;
                if (t1.EndTime > t2.StartTime && t1.EndTime <= t2.EndTime)
                    return true;
                if (t2.StartTime > t1.StartTime && t2.EndTime < t1.EndTime)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// With compareWithSingleEntity the test runs against the block's whole span rather than
        /// each member. An item that falls in a gap between members therefore still counts as
        /// overlapping.
        /// </summary>
        internal bool IsOverlapping(TaskItemControl t1, bool compareWithSingleEntity)
        {
            if (compareWithSingleEntity)
            {
                if (t1.StartTime >= this.StartTime && t1.StartTime < this.EndTime)
                    return true;
                if (t1.EndTime > this.StartTime && t1.EndTime <= this.EndTime)
                    return true;
                if (this.StartTime > t1.StartTime && this.EndTime < t1.EndTime)
                    return true;
            }
            else
            {
                foreach (TaskItemControl t2 in entities)
                {
                    if (t1.StartTime >= t2.StartTime && t1.StartTime < t2.EndTime)
                        return true;
                    if (t1.EndTime > t2.StartTime && t1.EndTime <= t2.EndTime)
                        return true;
                    if (t2.StartTime > t1.StartTime && t2.EndTime < t1.EndTime)
                        return true;
                }
            }
            return false;
        }
        public void AddEntity(TaskItemControl newEntity)
        {
            if (!this.Entities.Contains(newEntity))
            {
                this.Entities.Add(newEntity);
                UpdateTimeLength();
            }
        }
        /// <summary>
        /// Removing the last member leaves the old span in place, because UpdateTimeLength is
        /// skipped.
        /// </summary>
        public bool RemoveEntity(TaskItemControl removeEntity)
        {
            bool result = this.Entities.Remove(removeEntity);
            if (result && this.Entities.Count > 0)
            {
                UpdateTimeLength();
            }
            return result;
        }
        internal void UpdateTimeLength()
        {
            if (Entities.Count > 0)
            {
                StartTime = Entities.Min((TaskItemControl e) => e.StartTime);
                EndTime = Entities.Max((TaskItemControl e) => e.EndTime);
            }
        }

        public void ComputeIndicesAndHeight()
        {
            var blocks = GetBlocksFromEntities();
            for (int i = 0; i < blocks.Count; i++)
            {
                var block = blocks[i];
                foreach (TaskItemControl et in block.Entities)
                {
                    // BI is the row count unless the item's height is a number smaller than it.
                    // For example, height 30 with 2 rows gives BI 2 and passes (30 - 2 *
                    // MarginForBars) / 2.
                    double BI = (blocks.Count > et.Height && (!double.IsNaN(et.Height))) ?
                        et.Height : blocks.Count;
                    et.UpdateTaskItem(i, (et.Height - TaskItemControl.MarginForBars * 2) / BI, blocks.Count > 1);
                }
            }
        }

        /// <summary>
        /// Each item, in list order, joins the first sub-block that holds nothing it overlaps, or
        /// else opens a new one. For example, A[1,3], B[2,4] and C[3,5] put A and C in row 0 and B
        /// in row 1.
        /// </summary>
        internal List<OverlappingBlock> GetBlocksFromEntities()
        {
            List<OverlappingBlock> blocks = new List<OverlappingBlock>();
            bool foundblocktoinsertentity;
            foreach (TaskItemControl entity in this.Entities)
            {
                foundblocktoinsertentity = false;
                foreach (var v in blocks)
                {
                    if (!(v.IsOverlapping(entity, false)))
                    {
                        v.AddEntity(entity);
                        foundblocktoinsertentity = true;
                        break;
                    }
                }
                if (!(foundblocktoinsertentity))
                    blocks.Add(new OverlappingBlock(entity));
            }

            return blocks;
        }

        /// <summary>
        /// Rebuilds the rows on each call.
        /// </summary>
        public int GetRowCount()
        {
            return GetBlocksFromEntities().Count;
        }
    }
}
