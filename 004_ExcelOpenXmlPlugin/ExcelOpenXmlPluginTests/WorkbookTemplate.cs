/*
 * A fluent builder for test templates. Cell, Table and ChartTitle only record settings, and Save
 * writes them into a new .xltx with one sheet. Cells are written as shared strings, grouped into
 * rows and sorted by row, then by column. An optional chart part comes first, then an optional
 * table part. CellText reads a cell of the first sheet back. It resolves shared-string indexes, so
 * tests can compare what was written.
 */
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using A = DocumentFormat.OpenXml.Drawing;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;

namespace ExcelOpenXmlPlugin.Tests
{
    /// <summary>
    /// Builds small .xltx templates for the tests: shared-string cells, a table and a chart title.
    /// </summary>
    internal class WorkbookTemplate
    {
        /// <summary>
        /// Keyed by cell reference, so setting the same cell twice keeps the last text.
        /// </summary>
        private readonly Dictionary<string, string> _cells = new Dictionary<string, string>();
        private string _tableReference;
        private string[] _tableColumns;
        private string _chartTitle;

        public WorkbookTemplate Cell(string reference, string text)
        {
            _cells[reference] = text;
            return this;
        }

        /// <summary>
        /// Only one table is kept. A later call replaces the range and the column names.
        /// </summary>
        public WorkbookTemplate Table(string reference, params string[] columns)
        {
            _tableReference = reference;
            _tableColumns = columns;
            return this;
        }

        public WorkbookTemplate ChartTitle(string text)
        {
            _chartTitle = text;
            return this;
        }

        public void Save(string path)
        {
            using (var document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Template))
            {
                var workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();
                var sharedStrings = workbookPart.AddNewPart<SharedStringTablePart>();
                sharedStrings.SharedStringTable = new SharedStringTable();
                var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                var sheetData = new SheetData();
                worksheetPart.Worksheet = new Worksheet(sheetData);
                workbookPart.Workbook.AppendChild(new Sheets(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Sheet1" }));

                // Rows go in ascending order, with each row's cells in column order. For example,
                // B2, A1 and A2 become row 1 holding A1 and row 2 holding A2 then B2.
                foreach (var row in _cells.GroupBy(c => CellHelper.GetRowIndex(c.Key)).OrderBy(g => g.Key))
                {
                    var sheetRow = new Row { RowIndex = (uint)row.Key };
                    foreach (var cell in row.OrderBy(c => CellHelper.GetColumnIndex(CellHelper.GetColumnName(c.Key))))
                    {
                        // Each text gets a new shared string item, even when the same text was
                        // added before. The cell stores that item's zero-based position.
                        sharedStrings.SharedStringTable.AppendChild(new SharedStringItem(new Text(cell.Value)));
                        var index = sharedStrings.SharedStringTable.ChildElements.Count - 1;
                        sheetRow.AppendChild(new Cell { CellReference = cell.Key, DataType = CellValues.SharedString, CellValue = new CellValue(index.ToString()) });
                    }
                    sheetData.AppendChild(sheetRow);
                }

                // The drawing element is appended before the table parts, which matches the order
                // the worksheet schema gives its children.
                if (_chartTitle != null)
                    AddChart(worksheetPart);

                if (_tableReference != null)
                {
                    var tablePart = worksheetPart.AddNewPart<TableDefinitionPart>();
                    // Column ids start at 1, and Count equals the number of columns appended.
                    var columns = new TableColumns { Count = (uint)_tableColumns.Length };
                    for (var i = 0; i < _tableColumns.Length; i++)
                        columns.AppendChild(new TableColumn { Id = (uint)(i + 1), Name = _tableColumns[i] });
                    // The AutoFilter covers the same range as the table.
                    tablePart.Table = new Table(new AutoFilter { Reference = _tableReference }, columns)
                    {
                        Id = 1, Name = "Table1", DisplayName = "Table1", Reference = _tableReference
                    };
                    worksheetPart.Worksheet.AppendChild(new TableParts(new TablePart { Id = worksheetPart.GetIdOfPart(tablePart) }) { Count = 1 });
                }
            }
        }

        /// <summary>
        /// Adds a chart with only a title and an empty plot area. It is anchored from column 4, row
        /// 0 to column 10, row 15, counting zero-based.
        /// </summary>
        private void AddChart(WorksheetPart worksheetPart)
        {
            var drawingsPart = worksheetPart.AddNewPart<DrawingsPart>();
            worksheetPart.Worksheet.AppendChild(new Drawing { Id = worksheetPart.GetIdOfPart(drawingsPart) });
            var chartPart = drawingsPart.AddNewPart<ChartPart>();
            chartPart.ChartSpace = new C.ChartSpace(new C.Chart(
                new C.Title(new C.ChartText(new C.RichText(new A.BodyProperties(), new A.ListStyle(),
                    new A.Paragraph(new A.Run(new A.Text(_chartTitle)))))),
                new C.PlotArea(new C.Layout())));
            drawingsPart.WorksheetDrawing = new Xdr.WorksheetDrawing(new Xdr.TwoCellAnchor(
                new Xdr.FromMarker(new Xdr.ColumnId("4"), new Xdr.ColumnOffset("0"), new Xdr.RowId("0"), new Xdr.RowOffset("0")),
                new Xdr.ToMarker(new Xdr.ColumnId("10"), new Xdr.ColumnOffset("0"), new Xdr.RowId("15"), new Xdr.RowOffset("0")),
                new Xdr.GraphicFrame(
                    new Xdr.NonVisualGraphicFrameProperties(new Xdr.NonVisualDrawingProperties { Id = 2, Name = "Chart 1" }, new Xdr.NonVisualGraphicFrameDrawingProperties()),
                    new Xdr.Transform(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = 0, Cy = 0 }),
                    new A.Graphic(new A.GraphicData(new C.ChartReference { Id = drawingsPart.GetIdOfPart(chartPart) }) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/chart" })),
                new Xdr.ClientData()));
        }

        /// <summary>
        /// The text a cell of the first sheet shows: shared, inline or a number.
        /// </summary>
        public static string CellText(SpreadsheetDocument document, string reference)
        {
            // Only the first worksheet part is searched, matching the reference text exactly.
            var cell = document.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<Cell>().FirstOrDefault(c => c.CellReference == reference);
            if (cell == null)
                return null;
            // A shared-string cell holds a zero-based index into the shared string table's items.
            if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
                return document.WorkbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().ElementAt(int.Parse(cell.CellValue.Text)).InnerText;
            if (cell.DataType != null && cell.DataType.Value == CellValues.InlineString)
                return cell.InlineString.InnerText;
            // Any other cell returns its raw value text, or null when it has no value.
            return cell.CellValue == null ? null : cell.CellValue.Text;
        }
    }
}
