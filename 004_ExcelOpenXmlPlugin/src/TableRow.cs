/*
 * A list of cells tied to the worksheet row they came from, with a settable row index stored apart
 * from that row.
 */
using System.Collections.Generic;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelOpenXmlPlugin
{
	public class TableRow : List<Cell>
	{
		public TableRow(Row worksheetRow, IEnumerable<Cell> cells, int rowIndex)
			: base(cells)
		{
			WorksheetRow = worksheetRow;
			RowIndex = rowIndex;
		}

		public int RowIndex { get; set; }
		public Row WorksheetRow { get; private set; }
	}
}
