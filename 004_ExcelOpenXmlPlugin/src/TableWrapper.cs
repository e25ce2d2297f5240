/*
 * Wraps one spreadsheet table, identified by its range reference such as "B2:E10", and edits the
 * rows of the worksheet's SheetData that fall inside it. ExpandExternal finds a row carrying a
 * "[D]" expand-down tag and asks countFunc how many entries it needs. It then shifts lower rows
 * down, clones the template row for each extra entry, and writes the entry number into each tag's
 * brackets; Fill later swaps the numbered tags for values. Row indexes given to the public methods
 * are table-relative, so 0 is the first row of the range. The table reference is shared state:
 * AddRow grows its last cell, and the column bounds of the range limit which cells MoveRow moves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using ExcelOpenXmlPlugin.Extensions;
using Elvedex.Common.ReportServices;

namespace ExcelOpenXmlPlugin
{
	public class TableWrapper
	{
		private readonly Table _table;
		private readonly Workbook _workbook;
		private readonly Worksheet _worksheet;
		private readonly CellHelper _cellHelper;
		private readonly SheetData _sheetData;

		public TableWrapper(Workbook workbook, Worksheet worksheet, Table table)
		{
			_workbook = workbook;
			_worksheet = worksheet;
			_table = table;
			_cellHelper = new CellHelper(_workbook);
			_sheetData = _worksheet.GetFirstChild<SheetData>();
		}

		public TableRow[] GetRows()
		{
			IEnumerable<Cell[]> rows = _sheetData.GetRange(FirstCellReference, LastCellReference);
			// Each row of the range gets the worksheet Row of its first cell; a row with no cells
			// in range falls back to the worksheet row at first row + index.
			return rows.Select((cells, index) => new TableRow(cells.Length > 0 ? cells.First().GetRow() : _sheetData.GetRowByIndex(ToWorksheetRowIndex(index)), cells, index)).ToArray();
		}

		/// <summary>
		/// Первая ячейка (левая верхняя)
		/// </summary>
		private string FirstCellReference
		{
			get { return _table.Reference.Value.Split(':')[0]; }
		}

		/// <summary>
		/// Последняя ячейка (правая нижняя)
		/// </summary>
		private string LastCellReference
		{
			get { return _table.Reference.Value.Split(':')[1]; }
			// Text replacement on the whole reference: if the first cell equals the last one, both
			// halves are rewritten. The autoFilter range ends on the same cell and grows with it.
			set
			{
				if (_table.AutoFilter != null && _table.AutoFilter.Reference != null)
					_table.AutoFilter.Reference.Value = _table.AutoFilter.Reference.Value.Replace(LastCellReference, value);
				_table.Reference.Value = _table.Reference.Value.Replace(LastCellReference, value);
			}
		}

		/// <summary>
		/// Уникальное имя таблицы
		/// </summary>
		public string Name
		{
			get { return _table.Name; }
		}

		public void ExpandExternal(Func<string, int, int> countFunc, IReportInfo reportInfo)
		{
			if (countFunc == null)
				throw new ArgumentNullException("countFunc");

			Regex regex = TagsHelper.ExpandDownTag;
			Dictionary<int, Dictionary<int, string>> allRows = FindRows(regex);

			if (allRows.Count == 0)
				return;

			// Only the first tag of the first matching row names the size request, e.g. "NAME"
			// from "#{NAME[D]}".
			string tagName = TagsHelper.TagName.Match(allRows.First().Value.First().Value).Value;
			int size = countFunc(tagName, 0);

			// A size of zero or less leaves the table untouched.
			if (size <= 0)
				return;

			int firstRowIndex = allRows.First().Key;
			TableRow sourceRow = GetRows()[firstRowIndex];

			// Rows below the template are pushed down first so the copies land in free rows, e.g.
			// size 4 shifts them by 3.
			MoveRows(sourceRow, size - 1, reportInfo);

			for (int i = 1; i < size && !reportInfo.IsCancel; i++)
			{
				// Copying covers 50 to 100 percent, e.g. i = 1 of 4 reports 62.
				reportInfo.ReportProgress((int)(((double)i / size) * 50) + 50);
				AddRow(sourceRow, firstRowIndex + i, i);
			}

			// Done after copying because AddRow clones the template cells, which must still be
			// shared strings holding the "[D]" tag; once converted, SetCellTagIndex skips them.
			// This runs even after cancellation.
			AddIndexTagToRow(sourceRow, 0);
			reportInfo.ReportProgress(100);
		}

		/// <summary>
		/// Keys are table-relative row indexes and values map each cell's position in the row to
		/// its first match; rows without a match are left out.
		/// </summary>
		private Dictionary<int, Dictionary<int, string>> FindRows(Regex regex)
		{
			Dictionary<int, Dictionary<int, string>> result = new Dictionary<int, Dictionary<int, string>>();
			TableRow[] rows = GetRows();
			for (int rowIndex = 0; rowIndex < rows.Length; rowIndex++)
			{
				Dictionary<int, string> cells = FindCells(regex, rows[rowIndex]);
				if (cells.Count > 0)
					result.Add(rowIndex, cells);
			}
			return result;
		}

		public Dictionary<int, string> FindCells(Regex regex, TableRow row)
		{
			Dictionary<int, string> result = new Dictionary<int, string>();
			for (int i = 0; i < row.Count; i++)
			{
				// The key is the cell's position in the TableRow, not its column letter.
				string cellText = _cellHelper.GetCellText(row[i]);
				Match match = regex.Match(cellText);
				if (match.Success)
					result.Add(i, match.Value);
			}
			return result;
		}

		/// <summary>
		/// Возвращает глубину объединяемых ячеек.
		/// При этом при рассмотрении ячеек верхних строк учитывается нижние, рассмотренные на предыдущем шаге, следующая по счёту ячейка лежит в той же колонки, что и ячейка их нижней строки
		/// </summary>
		/// <param name="rowIndex">Индекс строки</param>
		/// <param name="cellIndex">индекс ячейки в строке, таким образом он учитывается при рассмотрении одной конкретной строки, выполняемой рекурсивно</param>
		/// <param name="up">направление объединения, указывает какую строку рассматривать следующей</param>
		/// <returns>Глубина объединения</returns>
		private int SpanRows(int rowIndex, int cellIndex, bool up)
		{
			// Counts this row plus each following row while the shared edge has no border. Trace
			// downward: if row r has no bottom border, r+1 has no top border, and r+2 has a top
			// border, the result is 1 + 1 = 2.
			var newRowIndex = rowIndex + (up ? -1 /*вверх*/ : 1 /*вниз*/);

			TableRow[] rows = GetRows();
			TableRow row = rows[rowIndex];
			TableRow newRow = rows[newRowIndex];

			// An adjacent row with no cells ends the walk with 0.
			if (newRow.Count == 0)
				return 0;

			var borderStyle = _cellHelper.GetCellBorderStyle(row[cellIndex]);
			// Null when the adjacent row is shorter; it is read only under the same length check.
			var nextBorderStyle = newRow.Count > cellIndex ? _cellHelper.GetCellBorderStyle(newRow[cellIndex]) : null;

			//Если ячейка существует, но для неё задана граница - объединение ячеек закончилось
			if (newRow.Count > cellIndex)
				if (!String.IsNullOrEmpty(nextBorderStyle[(up ? Border.Bottom : Border.Top)]))
					return 1;

			return 1 + (String.IsNullOrEmpty(borderStyle[up ? Border.Top : Border.Bottom]) ? SpanRows(newRowIndex, cellIndex, up) : 0);
		}

		public int SpanRows(int sheetIndex, int rowIndex)
		{
			// The first argument goes in as the row index and the second as the cell index. Both
			// directions count the starting row, so one is subtracted, e.g. up 2 and down 3 gives
			// 4.
			return SpanRows(sheetIndex, rowIndex, true) + SpanRows(sheetIndex, rowIndex, false) - 1;
		}

		/// <summary>
		/// Добавляет строку в таблицу
		/// </summary>
		/// <param name="sourceRow">Добавляемая строка</param>
		/// <param name="destRowIndex">Индекс вставки (начиная с 0)</param>
		/// <param name="tagIndex">Порядковый номер строки, для задания индекса тэга</param>
		public void AddRow(TableRow sourceRow, int destRowIndex, int tagIndex)
		{
			int destWorksheetRowIndex = ToWorksheetRowIndex(destRowIndex);
			Row row = _sheetData.GetRowByIndex(destWorksheetRowIndex);
			// A missing row becomes a shallow clone of the template row, keeping its attributes
			// but no cells. It is inserted after the last row with a lower index, so SheetData
			// stays in row order.
			if (row == null)
			{
				row = (Row)sourceRow.WorksheetRow.CloneNode(false);
				row.RowIndex.Value = (UInt32)destWorksheetRowIndex;
				_sheetData.InsertAfter(row, _sheetData.Elements<Row>().Last(x => x.RowIndex.Value < destWorksheetRowIndex));
			}

			// Deep clones leave the template cells unchanged; each clone is re-pointed to the
			// destination, e.g. "C5" copied to worksheet row 8 becomes "C8".
			foreach (var cell in sourceRow.Select(cell => (Cell)cell.CloneNode(true)))
			{
				cell.CellReference = cell.GetColumn() + destWorksheetRowIndex;
				SetCellTagIndex(cell, tagIndex);
				row.InsertCell(cell);
			}
			// Each added row moves the table's last cell, and its autoFilter, one row down.
			EndRowIndex++;
		}

		/// <summary>
		/// Последняя строка таблицы 
		/// </summary>
		protected int EndRowIndex
		{
			// E.g. last cell "D10" reads as 10; assigning 12 makes it "D12".
			get { return CellHelper.GetRowIndex(LastCellReference); }
			set { LastCellReference = CellHelper.GetColumnName(LastCellReference) + value; }
		}

		public void AddIndexTagToRow(TableRow cells, int index)
		{
			foreach (Cell cell in cells)
				SetCellTagIndex(cell, index);
		}

		private int ToWorksheetRowIndex(int rowIndex)
		{
			// E.g. first cell "B3" and table row 2 give worksheet row 5.
			return (CellHelper.GetRowIndex(FirstCellReference) + rowIndex);
		}

		private void MoveRows(TableRow afterRow, int delta, IReportInfo reportInfo)
		{
			// Only worksheet rows below the template that hold a cell within the table's columns
			// are moved. They are processed bottom-up so a moved row never lands on one not yet
			// moved; progress runs 0 to 50 percent.
			Row[] rows = _sheetData.Elements<Row>().Where(row => row.RowIndex.Value > afterRow.WorksheetRow.RowIndex.Value && row.Elements<Cell>().Any(InTableRange)).ToArray();
			for (int i = (rows.Length - 1); i >= 0 && !reportInfo.IsCancel; i--)
			{
				Row row = rows[i];
				reportInfo.ReportProgress((int)(((double)(rows.Length - i) / rows.Length) * 50));
				MoveRow(row, (int)((long)row.RowIndex.Value + delta));
			}
		}

		private bool InTableRange(Cell cell)
		{
			return CellHelper.CompareColumn(cell.GetColumn(), CellHelper.GetColumnName(FirstCellReference)) >= 0
				   && CellHelper.CompareColumn(cell.GetColumn(), CellHelper.GetColumnName(LastCellReference)) <= 0;
		}

		private void MoveRow(Row row, int rowIndex)
		{
			Row targetRow = _sheetData.GetRowByIndex(rowIndex);

			if (targetRow == null)
			{
				targetRow = (Row)row.CloneNode(false);
				targetRow.RowIndex.Value = (uint)rowIndex;
				((SheetData)row.Parent).InsertRow(targetRow);
			}

			// The cells are copied to an array first because they are removed from the row inside
			// the loop.
			foreach (OpenXmlElement element in row.ToArray())
			{
				Cell cell = (Cell)element;
				string columnName = cell.GetColumn();
				// Cells outside the table's columns stay in the old row, which is deleted only
				// once it has no cells left.
				if (CellHelper.CompareColumn(columnName, CellHelper.GetColumnName(FirstCellReference)) >= 0
					&& CellHelper.CompareColumn(columnName, CellHelper.GetColumnName(LastCellReference)) <= 0)
				{
					// E.g. "C7" moved by 3 becomes "C10".
					cell.CellReference.Value = columnName + ((OpenXmlSimpleType)targetRow.RowIndex);
					row.RemoveChild(cell);
					targetRow.InsertCell(cell);
				}
			}

			if (!row.Any())
				row.Remove();
		}

		private void SetCellTagIndex(Cell cell, int rowIndex)
		{
			// Only shared-string cells are changed, so a cell already turned into an inline string
			// is left as is on a second call.
			if (cell.CellValue == null
				|| cell.DataType == null
				|| cell.DataType.Value != CellValues.SharedString)
				return;

			// The cell value is the item's position in the shared string table.
			int sharedIndex = int.Parse(cell.CellValue.Text);
			SharedStringItem sharedStringItem = _workbook.WorkbookPart.SharedStringTablePart.SharedStringTable
				.Elements<SharedStringItem>().ElementAt(sharedIndex);
			string tag = TagsHelper.TagFull.Match(sharedStringItem.InnerText).Value;
			if (tag.Length > 0)
			{
				// The shared item keeps its original tag text; only this cell gets its own
				// numbered copy.
				cell.DataType = CellValues.InlineString;
				// For "#{NAME[D]}" and index 3 this yields "#{NAME[3]}"; the bracket content of
				// each tag is replaced, the rest kept.
				cell.InlineString = new InlineString { Text = new Text(TagsHelper.TagFull.Replace(sharedStringItem.InnerText,
					match => TagsHelper.TagNameShort.Replace(match.Value, "$1[" + rowIndex + "]$3"))) };
			}
		}

		public int SpanRows(int rowIndex, bool up)
		{
			// The result is at least 1 even when every cell gives 0.
			int maxSpan = 1;
			IEnumerable<Cell> cells = GetRows().ElementAt(rowIndex);
			for (int columnIndex = 0; columnIndex < cells.Count(); columnIndex++)
			{
				int span = SpanRows(rowIndex, columnIndex, up);
				maxSpan = maxSpan < span ? span : maxSpan;
			}
			return maxSpan;
		}

		public void Fill(Dictionary<string, object> tags)
		{
			foreach (TableRow row in GetRows())
			{
				// Only inline-string cells are examined, which are the ones SetCellTagIndex
				// produced.
				foreach (Cell cell in row.Where(cell => cell.DataType != null && cell.DataType.Value == CellValues.InlineString))
				{
					string cellText = cell.InlineString.Text.Text;
					MatchCollection tagsCollection = TagsHelper.TagFull.Matches(cellText);
					if (tagsCollection.Count > 0)
					{
						foreach (Match match in tagsCollection)
						{
							string fullTagName = match.Value;
							// E.g. "#{NAME[3]:N2}" yields the key "NAME[3]", so dictionary keys
							// carry the indexes but not the format. Tags with no key stay as text.
							string tagName = TagsHelper.TagNameFull.Match(fullTagName).Value;
							if (String.IsNullOrEmpty(tagName) || !tags.ContainsKey(tagName))
								continue;

							object value = tags[tagName];
							// Replaces every occurrence of this full tag in the text gathered so
							// far.
							string newText = cellText.Replace(fullTagName, value.ToString());
							cellText = newText;
							double number;
							// If the whole text parses as a number, the cell becomes numeric with
							// invariant formatting, e.g. "#{SUM[2]}" with 42 becomes the number
							// 42. "Total #{SUM[2]}" stays text.
							if (Double.TryParse(newText, out number))
							{
								cell.InlineString = null;
								cell.DataType.Value = CellValues.Number;
								cell.CellValue.Text = number.ToString(System.Globalization.CultureInfo.InvariantCulture);
							}
							else
							{
								cell.InlineString.Text.Text = newText;
							}
						}
					}
				}
			}
		}
	}
}
