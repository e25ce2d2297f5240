/*
 * Renumbers a row and rewrites each cell's reference to match, either to a fixed index or shifted
 * by a delta.
 */
using System;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelOpenXmlPlugin
{
	public static class RowHelper
	{
		public static void SetRowIndex(Row row, int index)
		{
			row.RowIndex.Value = (uint)index;
			ForEachCell(row, (cell) => { cell.CellReference.Value = CellHelper.GetColumnName(cell.CellReference) + index; });
		}

		public static void IncreaseRowIndex(Row row, uint delta)
		{
			row.RowIndex.Value = row.RowIndex + delta;
			// Each cell keeps its column letters and gets its own row number plus delta, so C5
			// with delta 2 becomes C7.
			ForEachCell(row, (cell) => { cell.CellReference.Value = CellHelper.GetColumnName(cell.CellReference) + (CellHelper.GetRowIndex(cell.CellReference) + delta); });
		}

		private static void ForEachCell(Row row, Action<Cell> action)
		{
			var cells = row.Elements<Cell>();
			foreach (var cell in cells)
			{
				action(cell);
			}
		}
	}
}
