/*
 * Static helpers that build WordprocessingML elements for tests. Save writes those elements into a
 * document or template with a single body. Cell, Row and Table nest into tables whose cells all
 * have the same width. RowTexts flattens a table back into one string per row for assertions.
 */
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace WordOpenXmlPlugin.Tests
{
    /// <summary>
    /// Builds the small documents and templates of the tests.
    /// </summary>
    internal static class WordTemplate
    {
        public static void Save(string path, WordprocessingDocumentType type, params OpenXmlElement[] bodyElements)
        {
            using (var document = WordprocessingDocument.Create(path, type))
            {
                var body = new Body(bodyElements);
                // The section properties are appended after every given element, so they are the
                // body's final child.
                body.AppendChild(new SectionProperties(new PageSize { Width = 11906, Height = 16838 }));
                document.AddMainDocumentPart().Document = new Document(body);
            }
        }

        public static Paragraph Paragraph(params string[] runs)
        {
            // Space preserve keeps leading and trailing spaces in each run's text.
            return new Paragraph(runs.Select(text => new Run(new Text(text) { Space = SpaceProcessingModeValues.Preserve })));
        }

        public static TableCell Cell(string text, MergedCellValues? merge = null)
        {
            // Each cell is 2000 twentieths of a point wide, the same width Table uses to size the
            // table.
            var properties = new TableCellProperties(new TableCellWidth { Width = "2000", Type = TableWidthUnitValues.Dxa });
            if (merge.HasValue)
                properties.AppendChild(merge.Value == MergedCellValues.Continue ? new VerticalMerge() : new VerticalMerge { Val = merge.Value });
            return new TableCell(properties, Paragraph(text));
        }

        public static Table Table(params TableRow[] rows)
        {
            // The width is 2000 times the first row's cell count. For example, 3 cells give
            // "6000".
            var table = new Table(new TableProperties(new TableWidth { Width = (2000 * rows[0].Elements<TableCell>().Count()).ToString(), Type = TableWidthUnitValues.Dxa }));
            table.Append(rows);
            return table;
        }

        public static TableRow Row(params TableCell[] cells)
        {
            return new TableRow(cells);
        }

        /// <summary>
        /// The text of each row's cells, joined by "|".
        /// </summary>
        public static string[] RowTexts(Table table)
        {
            // A row with cells "a" and "b" gives "a|b".
            return table.Elements<TableRow>().Select(row => string.Join("|", row.Elements<TableCell>().Select(cell => cell.InnerText))).ToArray();
        }
    }
}
