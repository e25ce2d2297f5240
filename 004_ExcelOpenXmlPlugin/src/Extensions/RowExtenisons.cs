/*
 * Keeps a row's cells in column order when a new cell is added to it.
 */
using System.Linq;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelOpenXmlPlugin.Extensions
{
    public static class RowExtenisons
    {
        public static void InsertCell(this Row row, Cell cell)
        {
            // This is the first cell whose column sorts after the new one. A cell in the same
            // column is not matched, so the new cell lands after it.
            var refCell = row.Elements<Cell>().FirstOrDefault(x => CellHelper.CompareColumn(x.CellReference, cell.CellReference) > 0);
            if (refCell != null)
            {
                row.InsertBefore(cell, refCell);
            }
            else
            {
                row.AppendChild(cell);
            }
        }
    }
}
