/*
 * End-to-end tests of the Excel template plug-in. Each test saves a small template built by
 * WorkbookTemplate into a fresh temp folder and fills the plug-in's DataForOutput with tag/value
 * pairs. It then runs the plug-in and reopens the produced workbook read-only to check cells,
 * tables, drawings and charts. Tags are written as #{NAME}, with an optional format after a colon,
 * an index in brackets, or [D] for a row expanded once per array item.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using NUnit.Framework;
using A = DocumentFormat.OpenXml.Drawing;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;

namespace ExcelOpenXmlPlugin.Tests
{
    [TestFixture]
    public class ExcelOpenXmlTests
    {
        private string _folder;

        [SetUp]
        public void CreateFolder()
        {
            // The culture is set to invariant so that formats such as N2 give "3.14" with a dot
            // whatever the machine's locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // A GUID in "N" form gives each test its own folder, so template and result files
            // never clash between tests.
            _folder = Path.Combine(Path.GetTempPath(), "ExcelOpenXmlTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
        }

        [TearDown]
        public void DeleteFolder()
        {
            // The delete is recursive because the folder still holds the template, the result and
            // any pictures.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Runs the plug-in as the host does and opens the workbook it made.
        /// </summary>
        private SpreadsheetDocument Run(WorkbookTemplate template, params object[] tagsAndValues)
        {
            // The template is saved with the .xltx extension, while TemplateFile names it without
            // one. The plug-in adds the extension, as the missing-template test's message shows.
            template.Save(Path.Combine(_folder, "template.xltx"));
            var plugin = new ExcelOpenXml
            {
                TemplateFile = Path.Combine(_folder, "template"),
                TargetPath = _folder,
                TargetFileName = "result"
            };
            // The arguments alternate tag and value: even positions are tag names cast to string,
            // and the next position is that tag's value.
            for (var i = 0; i < tagsAndValues.Length; i += 2)
                plugin.DataForOutput[(string)tagsAndValues[i]] = tagsAndValues[i + 1];
            plugin.Run();
            Assert.AreEqual(Path.Combine(_folder, "result.xlsx"), plugin.ResultFileName);
            // The document is opened read-only and returned open, so each caller must dispose it,
            // which the tests do with using.
            return SpreadsheetDocument.Open(plugin.ResultFileName, false);
        }

        [Test]
        public void ScalarTagsAreReplacedWithAndWithoutFormat()
        {
            // NAME has no format and keeps its surrounding text. SUM's "N2" rounds 3.14159 to two
            // decimals.
            using (var result = Run(new WorkbookTemplate().Cell("A1", "Name: #{NAME}").Cell("B1", "#{SUM:N2}"), "NAME", "Bolt", "SUM", 3.14159))
            {
                Assert.AreEqual(SpreadsheetDocumentType.Workbook, result.DocumentType);
                Assert.AreEqual("Name: Bolt", WorkbookTemplate.CellText(result, "A1"));
                Assert.AreEqual("3.14", WorkbookTemplate.CellText(result, "B1"));
            }
        }

        [Test]
        public void ValueWithXmlCharactersReachesTheCellAsText()
        {
            // The ampersand and angle brackets must come out as the same characters, not as
            // escaped markup.
            using (var result = Run(new WorkbookTemplate().Cell("A1", "#{DEPT}"), "DEPT", "R&D <1>"))
            {
                Assert.AreEqual("R&D <1>", WorkbookTemplate.CellText(result, "A1"));
            }
        }

        [Test]
        public void SameTagTwiceInOneCellIsReplacedTwice()
        {
            using (var result = Run(new WorkbookTemplate().Cell("A1", "#{TITLE} / #{TITLE}"), "TITLE", "Plan"))
            {
                Assert.AreEqual("Plan / Plan", WorkbookTemplate.CellText(result, "A1"));
            }
        }

        [Test]
        public void ElementTagsTakeTheirArrayElement()
        {
            // NAMES[1] picks the second item of a flat array. M[1][0] picks the first item of the
            // second inner array.
            var template = new WorkbookTemplate().Cell("A1", "#{NAMES[1]}").Cell("A2", "#{M[1][0]}");
            using (var result = Run(template, "NAMES", new[] { "a", "b", "c" }, "M", new[] { new[] { "x", "y" }, new[] { "z" } }))
            {
                Assert.AreEqual("b", WorkbookTemplate.CellText(result, "A1"));
                Assert.AreEqual("z", WorkbookTemplate.CellText(result, "A2"));
            }
        }

        [Test]
        public void EmptyArrayAddsNoRows()
        {
            var plugin = new ExcelOpenXml();
            // An empty array is checked through CountAddRow alone, without a template or a Run.
            plugin.DataForOutput["NAMES"] = new string[0];
            Assert.AreEqual(0, plugin.CountAddRow("NAMES"));
        }

        [Test]
        public void TableRowIsExpandedPerItemAndRowsBelowMove()
        {
            // Row 2 holds the [D] tags inside table A1:B3, and the Total row below it must move
            // down as rows are added.
            var template = new WorkbookTemplate()
                .Cell("A1", "Name").Cell("B1", "Qty")
                .Cell("A2", "#{NAME[D]}").Cell("B2", "#{QTY[D]}")
                .Cell("A3", "Total").Cell("B3", "#{TOTAL}")
                .Table("A1:B3", "Name", "Qty");
            using (var result = Run(template, "NAME", new[] { "Bolt", "Nut", "Washer" }, "QTY", new[] { "5", "7", "9" }, "TOTAL", "21"))
            {
                // Three items fill rows 2–4, so the Total row moves from row 3 to row 5.
                CollectionAssert.AreEqual(new[] { "Bolt", "Nut", "Washer", "Total" }, new[] { "A2", "A3", "A4", "A5" }.Select(r => WorkbookTemplate.CellText(result, r)));
                CollectionAssert.AreEqual(new[] { "5", "7", "9", "21" }, new[] { "B2", "B3", "B4", "B5" }.Select(r => WorkbookTemplate.CellText(result, r)));
                var table = result.WorkbookPart.WorksheetParts.First().TableDefinitionParts.First().Table;
                // The table reference and its auto-filter both grow by the two added rows, from
                // A1:B3 to A1:B5.
                Assert.AreEqual("A1:B5", table.Reference.Value);
                Assert.AreEqual("A1:B5", table.AutoFilter.Reference.Value);
            }
        }

        [Test]
        public void TwoTagsInOneExpandedCellTakeTheirOwnValues()
        {
            var template = new WorkbookTemplate()
                .Cell("A1", "Item")
                .Cell("A2", "#{NAME[D]} (#{CODE[D]})")
                .Table("A1:A2", "Item");
            // Both tags in the copied cell take the same item index, so each row pairs a name with
            // its own code.
            using (var result = Run(template, "NAME", new[] { "Bolt", "Nut" }, "CODE", new[] { "M8", "M6" }))
            {
                Assert.AreEqual("Bolt (M8)", WorkbookTemplate.CellText(result, "A2"));
                Assert.AreEqual("Nut (M6)", WorkbookTemplate.CellText(result, "A3"));
            }
        }

        [Test]
        public void TableWithARowHoldingOnlyANoteBesideItIsStillExpanded()
        {
            // C3 lies outside the table's A1:A3 range. The test checks that a row holding only
            // that note does not stop the [D] row from being expanded.
            var template = new WorkbookTemplate()
                .Cell("A1", "Name").Cell("A2", "#{NAME[D]}").Cell("C3", "Note")
                .Table("A1:A3", "Name");
            using (var result = Run(template, "NAME", new[] { "Bolt", "Nut" }))
            {
                Assert.AreEqual("Bolt", WorkbookTemplate.CellText(result, "A2"));
                Assert.AreEqual("Nut", WorkbookTemplate.CellText(result, "A3"));
            }
        }

        [Test]
        public void PictureIsAnchoredAtItsTagCellAndTheTagGoes()
        {
            var picturePath = Path.Combine(_folder, "logo.png");
            // The 40×20 bitmap is written and disposed first, so the file is complete before it is
            // opened again below.
            using (var bitmap = new Bitmap(40, 20))
                bitmap.Save(picturePath, System.Drawing.Imaging.ImageFormat.Png);

            using (var logo = new Bitmap(picturePath))
            using (var result = Run(new WorkbookTemplate().Cell("C2", "#{LOGO}").Table("A5:A6", "Col"), "LOGO", logo))
            {
                var worksheetPart = result.WorkbookPart.WorksheetParts.First();
                var anchor = worksheetPart.DrawingsPart.WorksheetDrawing.Elements<Xdr.OneCellAnchor>().Single();
                // Marker indexes are zero-based, so column C becomes 2 and row 2 becomes 1.
                Assert.AreEqual("2", anchor.FromMarker.ColumnId.Text);
                Assert.AreEqual("1", anchor.FromMarker.RowId.Text);
                Assert.AreEqual(1, worksheetPart.DrawingsPart.ImageParts.Count());
                var blip = anchor.Descendants<A.Blip>().Single();
                // The blip's embed id must point to the image part that was added to the drawing.
                Assert.IsInstanceOf<ImagePart>(worksheetPart.DrawingsPart.GetPartById(blip.Embed));
                // The 40×20 source keeps its 2:1 ratio in the anchor extent, within one unit.
                Assert.AreEqual(2.0 * anchor.Extent.Cy.Value, anchor.Extent.Cx.Value, 1.0);
                // Once the picture is placed, the tag text is removed and the cell is left empty.
                Assert.AreEqual("", WorkbookTemplate.CellText(result, "C2"));
            }
        }

        [Test]
        public void TagsInChartTextAreReplaced()
        {
            using (var result = Run(new WorkbookTemplate().Cell("A1", "x").ChartTitle("Report #{PERIOD}"), "PERIOD", "Q1"))
            {
                var chart = result.WorkbookPart.WorksheetParts.First().DrawingsPart.ChartParts.First();
                // Chart text lives in the chart part, not in the cells, so tag replacement must
                // also reach the chart's text runs.
                Assert.AreEqual("Report Q1", chart.ChartSpace.Descendants<A.Text>().Single().Text);
            }
        }

        [Test]
        public void MissingTemplateGivesItsError()
        {
            // No template file is saved here, so opening the template fails before any output is
            // written.
            var plugin = new ExcelOpenXml { TemplateFile = Path.Combine(_folder, "absent"), TargetPath = _folder, TargetFileName = "result" };

            var error = Assert.Throws<Exception>(() => plugin.Run());

            // The outer exception wraps the open failure. The inner one names the missing template
            // with .xltx added to the bare name.
            Assert.AreEqual("Ошибка при открытии документа.", error.Message);
            Assert.AreEqual("Отсутствует шаблон с указанным именем absent.xltx.", error.InnerException.Message);
        }
    }
}
