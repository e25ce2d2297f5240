/*
 * End-to-end tests of the Word template plug-in and of the document combiner. Each test builds a
 * .dotx template from WordTemplate's static helpers and sets tag/value pairs on a new plug-in. It
 * then runs the plug-in and reopens the resulting .docx read-only. Paragraph tests cover formats,
 * tags split over runs, line breaks, preserved spaces and hyperlinks. Table tests cover rows
 * copied down with [D], columns copied right with [R], nested arrays, vertical merges and the
 * event raised per filled cell.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml.Wordprocessing;
using Elvedex.Specificator.PluginBase.Events;
using NUnit.Framework;
using static WordOpenXmlPlugin.Tests.WordTemplate;

namespace WordOpenXmlPlugin.Tests
{
    [TestFixture]
    public class WordOpenXmlTests
    {
        private string _folder;

        [SetUp]
        public void CreateFolder()
        {
            // The invariant culture keeps numeric formats such as N2 and 0.00 using a dot in the
            // expected strings.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // Each test gets its own GUID-named folder, which TearDown removes again with all its
            // files.
            _folder = Path.Combine(Path.GetTempPath(), "WordOpenXmlTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
        }

        [TearDown]
        public void DeleteFolder()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Returns the plug-in without running it, so a test can subscribe to events or change a
        /// property first. The arguments alternate tag name and value.
        /// </summary>
        private WordOpenXml CreatePlugin(OpenXmlElement[] body, params object[] tagsAndValues)
        {
            // The body is stored as a Template-type document under the .dotx extension.
            // TemplateFile below names it without the extension.
            Save(Path.Combine(_folder, "template.dotx"), WordprocessingDocumentType.Template, body);
            var plugin = new WordOpenXml { TemplateFile = Path.Combine(_folder, "template"), TargetPath = _folder, TargetFileName = "result" };
            for (var i = 0; i < tagsAndValues.Length; i += 2)
                plugin.DataForOutput[(string)tagsAndValues[i]] = tagsAndValues[i + 1];
            return plugin;
        }

        /// <summary>
        /// Runs the plug-in as the host does and opens the document it made.
        /// </summary>
        private WordprocessingDocument Run(OpenXmlElement[] body, params object[] tagsAndValues)
        {
            var plugin = CreatePlugin(body, tagsAndValues);
            plugin.Run();
            Assert.AreEqual(Path.Combine(_folder, "result.docx"), plugin.ResultFileName);
            // The result is opened read-only and must be disposed by the caller.
            return WordprocessingDocument.Open(plugin.ResultFileName, false);
        }

        private static Body BodyOf(WordprocessingDocument document)
        {
            return document.MainDocumentPart.Document.Body;
        }

        [Test]
        public void ParagraphTagIsReplacedWithItsFormat()
        {
            using (var result = Run(new OpenXmlElement[] { Paragraph("Total: #{TOTAL:N2}") }, "TOTAL", 3.14159))
            {
                // The output is a regular document even though its source is a template.
                Assert.AreEqual(WordprocessingDocumentType.Document, result.DocumentType);
                Assert.AreEqual("Total: 3.14", BodyOf(result).Elements<Paragraph>().First().InnerText);
            }
        }

        [Test]
        public void EachTagOfAParagraphKeepsItsOwnFormat()
        {
            // Both tags get the value 3, yet only TOTAL uses 0.00, so a format must not leak into
            // another tag of the same paragraph.
            using (var result = Run(new OpenXmlElement[] { Paragraph("Total: #{TOTAL:0.00}, count #{COUNT}") }, "TOTAL", 3, "COUNT", 3))
            {
                Assert.AreEqual("Total: 3.00, count 3", BodyOf(result).Elements<Paragraph>().First().InnerText);
            }
        }

        [Test]
        public void TagSplitOverRunsIsReplaced()
        {
            // The tag is split between the first two runs, so it can only be found in the
            // paragraph's joined text.
            using (var result = Run(new OpenXmlElement[] { Paragraph("Name: #{NA", "ME}", " end") }, "NAME", "Bolt"))
            {
                Assert.AreEqual("Name: Bolt end", BodyOf(result).Elements<Paragraph>().First().InnerText);
            }
        }

        [Test]
        public void LineBreakInValueStaysInsideRuns()
        {
            using (var result = Run(new OpenXmlElement[] { Paragraph("#{ADDRESS}") }, "ADDRESS", "Main street 1\nTown"))
            {
                var paragraph = BodyOf(result).Elements<Paragraph>().First();
                // The newline becomes exactly one Break, and that Break must sit inside a run, not
                // directly under the paragraph, or validation would fail.
                CollectionAssert.IsEmpty(paragraph.Elements<Break>());
                Assert.AreEqual(1, paragraph.Descendants<Break>().Count());
                // InnerText leaves out the Break, so the two lines appear joined.
                Assert.AreEqual("Main street 1Town", paragraph.InnerText);
                CollectionAssert.IsEmpty(new OpenXmlValidator().Validate(result));
            }
        }

        [Test]
        public void SpacesAtRunEndsArePreserved()
        {
            using (var result = Run(new OpenXmlElement[] { Paragraph("#{A}") }, "A", "one \ntwo"))
            {
                // The newline splits the value into runs, and the first text ends in a space. That
                // space needs xml:space="preserve" to survive.
                var first = BodyOf(result).Descendants<Text>().First();
                Assert.AreEqual("one ", first.Text);
                Assert.AreEqual(SpaceProcessingModeValues.Preserve, first.Space.Value);
            }
        }

        [Test]
        public void HyperlinkTextIsNotRepeated()
        {
            var paragraph = Paragraph("See ");
            // The hyperlink and the content-control run carry their own text. The expected
            // InnerText shows each piece only once after the tag in the last run is replaced.
            paragraph.AppendChild(new Hyperlink(new Run(new Text("site"))) { Anchor = "top" });
            paragraph.AppendChild(new SdtRun(new SdtContentRun(new Run(new Text(" or page") { Space = SpaceProcessingModeValues.Preserve }))));
            paragraph.AppendChild(new Run(new Text(" for #{NAME}") { Space = SpaceProcessingModeValues.Preserve }));
            using (var result = Run(new OpenXmlElement[] { paragraph }, "NAME", "Bolt"))
            {
                Assert.AreEqual("See site or page for Bolt", BodyOf(result).Elements<Paragraph>().First().InnerText);
            }
        }

        [Test]
        public void AlignmentIsSetOnAParagraphWithoutProperties()
        {
            var cell = Cell("Bolt");
            // The cell's paragraph has no properties yet, so setting the alignment must create
            // them first.
            CellUtility.SetAllign(cell, JustificationValues.Center);
            Assert.AreEqual(JustificationValues.Center, cell.GetFirstChild<Paragraph>().ParagraphProperties.Justification.Val.Value);
        }

        private static Table PartsTable()
        {
            // A header row followed by one row of [D] tags, which is copied once per item.
            return Table(
                Row(Cell("Name"), Cell("Qty")),
                Row(Cell("#{NAME[D]}"), Cell("#{QTY[D]}")));
        }

        [Test]
        public void RowWithDownTagsIsExpandedPerItem()
        {
            using (var result = Run(new OpenXmlElement[] { PartsTable() }, "NAME", new[] { "Bolt", "Nut", "Washer" }, "QTY", new[] { "5", "7", "9" }))
            {
                CollectionAssert.AreEqual(new[] { "Name|Qty", "Bolt|5", "Nut|7", "Washer|9" }, RowTexts(BodyOf(result).Elements<Table>().Single()));
            }
        }

        [Test]
        public void EachFilledArrayCellRaisesTableCellComplited()
        {
            var plugin = CreatePlugin(new OpenXmlElement[] { PartsTable() }, "NAME", new[] { "Bolt", "Nut" }, "QTY", new[] { "5", "7" });
            var events = new List<TableCellComplitedEventArgs>();
            // Events are recorded in the order they are raised, to check both their content and
            // their sequence.
            plugin.TableCellComplited += (sender, args) => events.Add(args);

            plugin.Run();

            // Each entry is tag, row, column, item index. Row 1 is the first copied row below the
            // header, and events follow cell by cell, then row by row.
            CollectionAssert.AreEqual(new[] { "NAME 1 0 0", "QTY 1 1 0", "NAME 2 0 1", "QTY 2 1 1" },
                events.Select(e => string.Format("{0} {1} {2} {3}", e.Tag, e.Row, e.Column, e.Index)));
            Assert.IsInstanceOf<TableCell>(events[0].Cell);
            // The event's cell is already filled when it is raised.
            Assert.AreEqual("Bolt", ((TableCell)events[0].Cell).InnerText);
        }

        [Test]
        public void FormatHoldingTheTagNameIsKeptForEachItem()
        {
            // The tag name N also appears inside the format N2, and each item must still be
            // formatted rather than having the format text changed. 1.5 becomes "1.50" and 2
            // becomes "2.00".
            var table = Table(Row(Cell("#{N[D]:N2}")));
            using (var result = Run(new OpenXmlElement[] { table }, "N", new[] { 1.5, 2 }))
            {
                CollectionAssert.AreEqual(new[] { "1.50", "2.00" }, RowTexts(BodyOf(result).Elements<Table>().Single()));
            }
        }

        [Test]
        public void ColumnWithRightTagIsExpandedPerItem()
        {
            // [R] tags copy their cell to the right once per item, so each row grows from two
            // cells to four.
            var table = Table(Row(Cell("Month"), Cell("#{MONTH[R]}")), Row(Cell("Sum"), Cell("#{SUM[R]}")));
            using (var result = Run(new OpenXmlElement[] { table }, "MONTH", new[] { "Jan", "Feb", "Mar" }, "SUM", new[] { "1", "2", "3" }))
            {
                var resultTable = BodyOf(result).Elements<Table>().Single();
                CollectionAssert.AreEqual(new[] { "Month|Jan|Feb|Mar", "Sum|1|2|3" }, RowTexts(resultTable));
                Assert.AreEqual("8000", resultTable.GetFirstChild<TableProperties>().TableWidth.Width.Value);
            }
        }

        [Test]
        public void NestedRowsAreExpandedUnderTheirGroupWhichStartsAMerge()
        {
            // ITEM[][D] takes an inner array per group: a1 and a2 under A, b1 under B. Each
            // group's first cell is merged down over its items.
            var table = Table(Row(Cell("Group"), Cell("Item")), Row(Cell("#{GROUP[D]}"), Cell("#{ITEM[][D]}")));
            using (var result = Run(new OpenXmlElement[] { table }, "GROUP", new[] { "A", "B" }, "ITEM", new[] { new[] { "a1", "a2" }, new[] { "b1" } }))
            {
                var resultTable = BodyOf(result).Elements<Table>().Single();
                CollectionAssert.AreEqual(new[] { "Group|Item", "A|a1", "A|a2", "B|b1" }, RowTexts(resultTable));
                var firstCells = resultTable.Elements<TableRow>().Select(row => row.Elements<TableCell>().First().TableCellProperties.GetFirstChild<VerticalMerge>()).ToArray();
                // The group's first row starts the vertical merge. The next row carries a vMerge
                // with no value, which in WordprocessingML continues the merge.
                Assert.AreEqual(MergedCellValues.Restart, firstCells[1].Val.Value);
                Assert.IsNull(firstCells[2].Val);
            }
        }

        [Test]
        public void NestedRowsTakeTheirGroupFromTheBracketNotFromDigitsInTheName()
        {
            // The digits in G1 and ITEM2 must not be read as group links. Only the empty brackets
            // make ITEM2 nested.
            var table = Table(Row(Cell("#{G1[D]}"), Cell("#{ITEM2[][D]}")));
            using (var result = Run(new OpenXmlElement[] { table }, "G1", new[] { "A", "B" }, "ITEM2", new[] { new[] { "a1", "a2" }, new[] { "b1" } }))
            {
                CollectionAssert.AreEqual(new[] { "A|a1", "A|a2", "B|b1" }, RowTexts(BodyOf(result).Elements<Table>().Single()));
            }
        }

        [Test]
        public void MergedBlockIsRepeatedWithoutTheHeaderAbove()
        {
            // The [D] row starts a vertical merge that continues into the row below, so both rows
            // form one block copied per item, and the header stays single.
            var table = Table(
                Row(Cell("Name"), Cell("Notes")),
                Row(Cell("#{NAME[D]}", MergedCellValues.Restart), Cell("first")),
                Row(Cell("", MergedCellValues.Continue), Cell("second")));
            using (var result = Run(new OpenXmlElement[] { table }, "NAME", new[] { "a", "b" }))
            {
                CollectionAssert.AreEqual(new[] { "Name|Notes", "a|first", "|second", "b|first", "|second" }, RowTexts(BodyOf(result).Elements<Table>().Single()));
            }
        }

        [Test]
        public void MergedFooterBelowTheExpandedRowIsKeptOnce()
        {
            var table = PartsTable();
            // This merged pair sits below the [D] row but has no tag, so it must appear only once,
            // after the copies.
            table.Append(
                Row(Cell("Total", MergedCellValues.Restart), Cell("sum")),
                Row(Cell("", MergedCellValues.Continue), Cell("vat")));
            using (var result = Run(new OpenXmlElement[] { table }, "NAME", new[] { "Bolt", "Nut" }, "QTY", new[] { "5", "7" }))
            {
                CollectionAssert.AreEqual(new[] { "Name|Qty", "Bolt|5", "Nut|7", "Total|sum", "|vat" }, RowTexts(BodyOf(result).Elements<Table>().Single()));
            }
        }

        [Test]
        public void EmptyTargetFileNameGivesItsError()
        {
            var plugin = CreatePlugin(new OpenXmlElement[] { Paragraph("x") });
            // The empty name is set after CreatePlugin, so the template exists and only the output
            // name is missing.
            plugin.TargetFileName = "";

            var error = Assert.Throws<Exception>(() => plugin.Run());

            // The outer message reports the open failure, and the inner one says the output file
            // name is missing.
            Assert.AreEqual("Ошибка при открытии документа.", error.Message);
            Assert.AreEqual("Отсутствует имя выходного файла.", error.InnerException.Message);
        }

        [Test]
        public void CombinedDocumentKeepsTheFirstBodyAndImportsTheOthers()
        {
            // Each source document holds one paragraph named after its file, so the imported parts
            // can be told apart.
            var paths = new[] { "first", "second", "third" }.Select(name =>
            {
                var path = Path.Combine(_folder, name + ".docx");
                Save(path, WordprocessingDocumentType.Document, Paragraph(name + " text"));
                return path;
            }).ToArray();
            var resultPath = Path.Combine(_folder, "combined.docx");

            // The second document stays open for writing in another program.
            using (File.Open(paths[1], FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
                new WordDocumentCombine().Combine(paths, resultPath);

            using (var result = WordprocessingDocument.Open(resultPath, false))
            {
                var body = BodyOf(result);
                // The first document's body is copied as it stands, while the other two are not
                // merged as paragraphs.
                Assert.AreEqual("first text", body.Elements<Paragraph>().Single().InnerText);
                var chunks = body.Elements<AltChunk>().ToArray();
                Assert.AreEqual(2, chunks.Length);
                for (var i = 0; i < chunks.Length; i++)
                {
                    // Each altChunk id points to an import part holding a whole document, and the
                    // parts keep the order of the source paths.
                    var part = (AlternativeFormatImportPart)result.MainDocumentPart.GetPartById(chunks[i].Id);
                    using (var imported = WordprocessingDocument.Open(part.GetStream(), false))
                        Assert.AreEqual(new[] { "second text", "third text" }[i], BodyOf(imported).InnerText);
                }
                // The imported chunks go before the section properties, which stay last in the
                // body.
                Assert.IsInstanceOf<SectionProperties>(body.LastChild);
                CollectionAssert.IsEmpty(new OpenXmlValidator().Validate(result));
            }
        }
    }
}
