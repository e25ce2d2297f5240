/*
 * These helpers work on a sheet's rows. They read a rectangular block of cells between two corner
 * references, find a row by its index, and insert a row so that rows stay ordered by index.
 */
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelOpenXmlPlugin.Extensions
{
    public static class SheetDataExtensions
    {
        /// <summary>
        /// The first reference must be the top-left corner, or nothing is returned. Each existing
        /// row in the inclusive range gives one array of the cells present within the column
        /// bounds. Missing rows or cells are skipped, not padded. For A1 to C2, with row 1 full and
        /// row 2 holding only B2, the result is [[A1,B1,C1],[B2]].
        /// </summary>
        public static Cell[][] GetRange(this SheetData sheetData, string cellReference1, string cellReference2)
        {
            int firstRow = CellHelper.GetRowIndex(cellReference1);
            int lastRow = CellHelper.GetRowIndex(cellReference2);

            var firstColumnName = CellHelper.GetColumnName(cellReference1);
            var lastColumnName = CellHelper.GetColumnName(cellReference2);

            var rangeRows = new List<List<Cell>>();

            foreach (var r in sheetData.Descendants<Row>().Where(r => r.RowIndex >= firstRow && r.RowIndex <= lastRow).ToArray()) // ToArray материализует нужные строки в память, можно менять после этого содержимое исходного дерева
            {
                var rangeCells = new List<Cell>();
                foreach (Cell cell in r)
                {
                    var columnName = CellHelper.GetColumnName(cell.CellReference.Value);
                    if (CellHelper.CompareColumn(columnName, firstColumnName) >= 0 && CellHelper.CompareColumn(columnName, lastColumnName) <= 0)
                    {
                        rangeCells.Add(cell);
                    }
                }

                rangeRows.Add(rangeCells);
            }

            return rangeRows.Select(x => x.ToArray()).ToArray();
        }

        /// <summary>
        /// Only direct child rows are searched, and null is returned when no row has that index.
        /// </summary>
        public static Row GetRowByIndex(this SheetData sheetData, int rowIndex)
        {
            return sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex == rowIndex);
        }

        public static void InsertRow(this SheetData sheetData, Row row)
        {
            // The new row goes before the first row with a larger index, so an existing row with
            // an equal index stays ahead of it.
            var refRow = sheetData.Elements<Row>().FirstOrDefault(x => x.RowIndex > row.RowIndex);
            if (refRow != null)
            {
                sheetData.InsertBefore(row, refRow);
            }
            else
            {
                sheetData.AppendChild(row);
            }
        }
    }
}
