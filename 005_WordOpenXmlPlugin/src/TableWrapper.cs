/*
 * Wraps a Word table from the Open XML SDK and expands template rows and columns marked with
 * #{...} tags. A count function from the caller says how many copies a tag needs. Rows or columns
 * are then cloned that many times, and each copy's tags get an open bracket filled with that
 * copy's index. Rows is a deferred Select over the table's rows, so every lookup re-reads the
 * table and sees rows inserted by earlier steps. The SpanRows methods read vertical merges and
 * CopySubRow writes them, which lets whole merged blocks, or only the right-hand part of a row, be
 * repeated.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Elvedex.Common;
namespace WordOpenXmlPlugin
{
    public class TableWrapper
    {
        public TableWrapper(Table table)
        {
            _table = table;
            Properties = table.Elements<TableProperties>();
            Rows = table.Elements<TableRow>().Select(row => new RowWrapper(row));
        }
        public IEnumerable<TableProperties> Properties { get; set; }

        public IEnumerable<RowWrapper> Rows { get; set; }

        /// <summary>
        /// Builds a row with one cell per string, in array order, and appends it below the last
        /// row.
        /// </summary>
        public void AddRow(string[] rowData)
        {
            RowWrapper r = new RowWrapper(new TableRow());

            foreach (string s in rowData)
            {
                r.AddCell(s);
            }

            _table.Append(r.BaseRow);
        }

        /// <summary>
        /// Clones row rowIndex with its content and places the clone below row insertAfter. The
        /// clone's first startFromCell cells continue a vertical merge, so only the cells from
        /// startFromCell onward appear as new: with 2, cells 0 and 1 merge with the cells above.
        /// </summary>
        public void CopySubRow(int rowIndex, int startFromCell, int insertAfter)
        {
            RowWrapper source = Rows.ElementAt(rowIndex);
            TableRow clone = (TableRow)source.BaseRow.CloneNode(true);

            // Take is deferred, so Count and ElementAt re-walk the clone's cells on every pass;
            // each of these cells is expected to carry TableCellProperties.
            IEnumerable<TableCell> subRow = clone.Elements<TableCell>().Take(startFromCell);

            for (int i = 0; i < subRow.Count(); i++)
            {
                TableCell c = subRow.ElementAt(i);
                TableCellProperties p = c.GetFirstChild<TableCellProperties>();
                VerticalMerge vm;

                // A VerticalMerge with no Val continues a merge, so any existing mark is replaced
                // by one.
                if ((vm = p.GetFirstChild<VerticalMerge>()) != null)
                {
                    p.RemoveChild(vm);
                }

                p.Append(new VerticalMerge());

                // The matching source cell must open the merge, so it gets Restart only when it
                // has no mark yet; an already marked cell keeps its mark, which lets an existing
                // merge grow.
                var cell = source.Cells.ElementAt(i);
                var prop = cell.GetFirstChild<TableCellProperties>();
                var vMerge = prop.GetFirstChild<VerticalMerge>();

                if (vMerge == null)
                {
                    var tableCellProperties = prop;
                    OpenXmlElement[] openXmlElements = new OpenXmlElement[1];
                    openXmlElements[0] = new VerticalMerge { Val = MergedCellValues.Restart };
                    tableCellProperties.Append(openXmlElements);
                }
            }

            // insertAfter is resolved against the current rows, because the clone is not yet part
            // of the table.
            _table.InsertAfter(clone, Rows.ElementAt(insertAfter).BaseRow);
        }

        /// <summary>
        /// The copy lands at rowIndex + 1, and the rows below it shift down by one.
        /// </summary>
        public void CopyRow(int rowIndex)
        {
            RowWrapper r = Rows.ElementAt(rowIndex);
            TableRow clone = (TableRow)r.BaseRow.CloneNode(true);
            _table.InsertAfter(clone, r.BaseRow);
        }

        /// <summary>
        /// Places a copy of the cell at columnIndex to its right in every row, then widens the
        /// table by the first row's cell width: a table of 5000 with a cell of 1200 becomes 6200.
        /// </summary>
        public void CopyColumn(int columnIndex)
        {
            string width = string.Empty;

            foreach (RowWrapper r in Rows)
            {
                TableCell clone = (TableCell)r[columnIndex].CloneNode(true);

                if (string.IsNullOrEmpty(width))
                {
                    width = clone.GetFirstChild<TableCellProperties>().TableCellWidth.Width.Value;
                }

                r.BaseRow.InsertAfter(clone, r[columnIndex]);
            }

            TableProperties p = _table.GetFirstChild<TableProperties>();
            int totalWidth = int.Parse(p.TableWidth.Width.Value) + int.Parse(width);

            p.TableWidth.Width.Value = totalWidth.ToString();
        }

        /// <summary>
        /// Counts the rows that this row's merges reach upward, itself included: for each
        /// continuing cell, it takes the row above's count plus one and keeps the largest. With row
        /// 0 Restart and rows 1 and 2 continuing, the counts are 1, 2 and 3; a negative index gives
        /// 0.
        /// </summary>
        public int SpanRowsUp(int rowIndex)
        {
            if (rowIndex < 0)
            {
                return 0;
            }

            TableRow row = Rows.ElementAt(rowIndex).BaseRow;
            int result = 1;

            // Non-cell children such as row properties hold no cell properties and are skipped.
            foreach (OpenXmlElement element in row)
            {
                int found = 0;
                TableCellProperties p = element.GetFirstChild<TableCellProperties>();

                if (p != null)
                {
                    VerticalMerge vm = p.GetFirstChild<VerticalMerge>();

                    if (vm != null)
                    {
                        // A merge mark without Val, or with Continue, continues the merge above:
                        // it adds this row and looks further up. A Restart starts the merge here.
                        if (vm.Val == null || vm.Val == MergedCellValues.Continue)
                        {
                            found = SpanRowsUp(rowIndex - 1) + 1;
                        }

                        result = result < found ? found : result;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Counts the rows that a merge reaches downward from this row, itself included, by
        /// checking whether the next row continues it. In the same example, row 0 gives 3 and row 1
        /// gives 2; the last row gives 1, and an index past the end gives 0.
        /// </summary>
        public int SpanRowsDown(int rowIndex)
        {
            if (rowIndex == Rows.Count() - 1)
            {
                return 1;
            }

            if (rowIndex + 1 > Rows.Count())
            {
                return 0;
            }

            TableRow row = Rows.ElementAt(rowIndex + 1).BaseRow;
            int result = 1;

            for (int i = 0; i < row.Count(); i++)
            {
                int found = 0;
                TableCellProperties p = row.ElementAt(i).GetFirstChild<TableCellProperties>();

                if (p != null)
                {
                    VerticalMerge vm = p.GetFirstChild<VerticalMerge>();

                    if (vm != null)
                    {
                        if (vm.Val == null || vm.Val == MergedCellValues.Continue)
                        {
                            found = SpanRowsDown(rowIndex + 1) + 1;
                        }
                    }

                    result = result < found ? found : result;
                }
            }

            return result;
        }

        /// <summary>
        /// Both halves count the row itself: row 1 gives 2 + 2 - 1 = 3.
        /// </summary>
        public int SpanRows(int rowIndex)
        {
            return SpanRowsUp(rowIndex) + SpanRowsDown(rowIndex) - 1;
        }

        /// <summary>
        /// Scans rows top to bottom and keys only rows where FindCells returns an entry.
        /// </summary>
        public FindRowsResult FindRows(Regex regex)
        {
            FindRowsResult result = new FindRowsResult();

            for (int i = 0; i < Rows.Count(); i++)
            {
                var cells = Rows.ElementAt(i).FindCells(regex);

                if (cells.Count > 0)
                {
                    result.Add(i, cells);
                }
            }

            return result;
        }

        /// <summary>
        /// True when every found row lies inside the merge that reaches down from the lowest found
        /// row. Keys 2 and 4 with SpanRowsDown(2) = 3 cover rows 2 to 4, and 4 &lt; 5.
        /// </summary>
        public bool IsMerged(FindRowsResult findRowsResult)
        {
            int max = findRowsResult.Keys.Max();
            int min = findRowsResult.Keys.Min();

            return max < SpanRowsDown(min) + min;
        }

        public bool IsMerged(int row1, int row2)
        {
            if (row1 > row2)
            {
                int temp = row1;
                row1 = row2;
                row2 = temp;
            }

            return row2 < SpanRowsDown(row1) + row1;
        }

        /// <summary>
        /// Each unordered pair is visited once: a key enters processed before its inner loop, so it
        /// skips itself and later outer keys skip it.
        /// </summary>
        public void GroupNestedTables(FindRowsResult findRowsResult)
        {
            HashSet<int> processed = new HashSet<int>();

            foreach (int key in findRowsResult.Keys)
            {
                if (processed.Add(key))
                {
                    foreach (int other in findRowsResult.Keys)
                    {
                        if (!processed.Contains(other))
                        {
                            IsMerged(key, other);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first row holding an [R] tag, and its first matching cell, pick the column to
        /// repeat.
        /// </summary>
        public void ExpandRight(Func<string, int, int, int> countFunc)
        {
            var rows = FindRows(TagsHelper.ExpandRightTag);

            if (rows.Count < 1)
            {
                return;
            }

            int rIndex = rows.First().Key;
            int cIndex = rows[rIndex].First().Key;
            string tag = TagsHelper.TagNameFull.Match(rows[rIndex][cIndex]).Value;
            int count = countFunc(tag, 0, 0);

            if (count <= 0)
            {
                return;
            }

            // The column is copied before its tags are filled, so the copy still holds open tags
            // for the next pass: with count 3, columns c, c+1 and c+2 get 0, 1 and 2.
            for (int i = 0; i < count; i++)
            {
                if (i < count - 1)
                {
                    CopyColumn(cIndex + i);
                }

                // One-bracket tags get the index in their first bracket, two-bracket tags in their
                // second.
                ParseTags(cIndex + i, TagsHelper.TableTag(1, false), 0, i, false);
                ParseTags(cIndex + i, TagsHelper.TableTag(2, false), 1, i, false);
            }
        }

        /// <summary>
        /// Expands one group of tags whose second bracket is still open, then calls itself. Filled
        /// tags no longer match TableTag(2, false), so each call moves to the next group, and the
        /// calls end when no group is left or the count is not positive.
        /// </summary>
        public void ExpandNested(Func<string, int, int, int> countFunc)
        {
            if (countFunc == null)
            {
                throw new ArgumentNullException("countFunc");
            }

            Regex sReg = TagsHelper.TableTag(2, false);
            FindRowsResult result = FindRows(sReg);

            if (result.Count == 0)
            {
                return;
            }

            string tag = result.First().Value.First().Value;
            int firstIndex = TagsHelper.GetFirstIndex(tag);
            tag = TagsHelper.TagName.Match(tag).Value;
            int count = countFunc(tag, 1, firstIndex);

            if (count <= 0)
            {
                return;
            }

            ExpandNestedTable(result, count);
            ExpandNested(countFunc);
        }

        /// <summary>
        /// Repeats the row block around the first [D] tag count times, one copy under another. up
        /// and down take in the vertical merge around that row, so a merged block is repeated
        /// whole.
        /// </summary>
        public void ExpandExternal(Func<string, int, int, int> countFunc)
        {
            if (countFunc == null)
            {
                throw new ArgumentNullException("countFunc");
            }

            Regex eReg = TagsHelper.ExpandDownTag;
            FindRowsResult result = FindRows(eReg);

            if (result.Count == 0)
            {
                return;
            }

            string tag = result.First().Value.First().Value;
            tag = TagsHelper.TagName.Match(tag).Value;
            int count = countFunc(tag, 0, 0);

            if (count <= 0)
            {
                return;
            }

            int up = SpanRowsUp(result.Keys.First());
            int down = SpanRowsDown(result.Keys.First());
            int rowSpan = up + down - 1;

            for (int i = 0; i < count; i++)
            {
                int index = result.Keys.First();

                if (i < count - 1)
                {
                    // Copies each row of a merged block, in order, below the block's end. With tag
                    // row 5, up 2, down 1 and span 2, row 4 lands at 6 and then row 5 at 7.
                    if (up > 1 || down > 1)
                    {
                        int min = result[index].Keys.Min();

                        for (int j = index - up + 1; j < index; j++)
                        {
                            CopySubRow(j, min, j + rowSpan - 1);
                        }

                        for (int j = index; j < index + down; j++)
                        {
                            CopySubRow(j, min, j + rowSpan - 1);
                        }
                    }
                    else
                    {
                        CopyRow(index);
                    }
                }

                // Tags are filled after copying, so the copy keeps open brackets.
                for (int j = index - up + 1; j < index + down; j++)
                {
                    ParseTags(j, TagsHelper.TableTag(1, false), 0, i);
                    ParseTags(j, TagsHelper.TableTag(2, false), 0, i);
                }

                // Moves the key by the block height so the next pass works on the fresh copy.
                if (i < count - 1)
                {
                    FindCellResult temp = result[index];
                    result.Remove(index);
                    result.Add(index + up + down - 1, temp);
                }
            }
        }

        public void ParseTags(int rowIndex, Regex regex, int dimension, int tagIndex)
        {
            RowWrapper row = Rows.ElementAt(rowIndex);

            foreach (TableCell cell in row.Cells)
            {
                ProcessCell(cell, regex, dimension, tagIndex);
            }
        }

        /// <summary>
        /// When isRow is false, index is a column, and that cell is processed in every row.
        /// </summary>
        public void ParseTags(int index, Regex regex, int dimension, int tagIndex, bool isRow)
        {
            if (isRow)
            {
                ParseTags(index, regex, dimension, tagIndex);
            }
            else
            {
                foreach (RowWrapper row in Rows)
                {
                    ProcessCell(row[index], regex, dimension, tagIndex);
                }
            }
        }

        /// <summary>
        /// Parses each match, overwrites one bracket and writes the text back: #{PRICE[D]:0.00}
        /// with dimension 0 and tagIndex 3 becomes #{PRICE[3]:0.00}.
        /// </summary>
        private void ProcessCell(TableCell cell, Regex regex, int dimension, int tagIndex)
        {
            var matches = regex.Matches(cell.InnerText);

            if (matches.Count == 0)
            {
                return;
            }

            foreach (Match match in matches)
            {
                Tag t = new Tag(match.Value);
                t.Dimensions[dimension] = tagIndex.ToString();
                CellUtility.ReplaceText(cell, match.Value, t.ToString());
            }
        }

        /// <summary>
        /// Each pass copies the tag row, from cIndex on, below itself before filling the tags, then
        /// steps to the copy, so rows index, index+1 and so on get 0, 1 and so on in their second
        /// bracket.
        /// </summary>
        private void ExpandNestedTable(FindRowsResult findResult, int count)
        {
            int index = findResult.Keys.First();
            int cIndex = findResult[index].Keys.First();

            for (int i = 0; i < count; i++)
            {
                if (i < count - 1)
                {
                    CopySubRow(index, cIndex, index);
                }

                ParseTags(index, TagsHelper.TableTag(2, false), 1, i);
                index++;
            }
        }

        private Table _table;
    }
}
