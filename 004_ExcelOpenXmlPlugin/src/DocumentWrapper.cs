/*
 * Wraps an opened spreadsheet package for filling a template. It lists the package's tables as
 * TableWrapper objects, inserts PNG pictures into worksheets through drawing parts, and closes the
 * package on disposal. CreateFromTemplate is a static step that runs first: it copies a template
 * file and turns the copy into an ordinary workbook, and the wrapper is then built over that file
 * opened for editing. All changes go into the package's parts in memory, and they reach the file
 * when Dispose closes the package.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ExcelOpenXmlPlugin.Extensions;
using ExcelOpenXmlPlugin.Helpers;
using Picture = DocumentFormat.OpenXml.Drawing.Spreadsheet.Picture;
using Table = DocumentFormat.OpenXml.Spreadsheet.Table;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;

namespace ExcelOpenXmlPlugin
{
    public class DocumentWrapper : IDisposable
    {
        /// <summary>
        /// Owned by the wrapper: Dispose closes it, so the document must not be used after that.
        /// </summary>
        private readonly SpreadsheetDocument _baseDocument;
        private readonly CellHelper _cellHelper;
        private SharedStringTable _sharedStringTable;
        private List<TableWrapper> _tables;

        /// <summary>
        /// The workbook must have a shared string table part; without one, reading its table throws
        /// a NullReferenceException here.
        /// </summary>
        public DocumentWrapper(SpreadsheetDocument document)
        {
            _baseDocument = document;
            _cellHelper = new CellHelper(_baseDocument.WorkbookPart.Workbook);
            _sharedStringTable = document.WorkbookPart.SharedStringTablePart.SharedStringTable;
        }
       
        public SpreadsheetDocument BaseDocument
        {
            get { return _baseDocument; }
        }

        public IEnumerable<TableWrapper> Tables
        {
            get
            {
                // Built once, on first read, from the table definitions of every worksheet in
                // worksheet-part order. Later reads return the same list, so tables added to the
                // package afterwards never appear.
                if (_tables == null)
                {
                    _tables = new List<TableWrapper>();
                    foreach (var workSheetPart in BaseDocument.WorkbookPart.WorksheetParts)
                    {
                        foreach (var tableDefinitionPart in workSheetPart.TableDefinitionParts)
                        {
                            _tables.Add(new TableWrapper(BaseDocument.WorkbookPart.Workbook, workSheetPart.Worksheet,
                                                     tableDefinitionPart.Table));
                        }
                      
                    }
                }

                return _tables;
            }
        }

        /// <summary>
        /// Overwrites any file already at newDocumentFileName.
        /// </summary>
        public static void CreateFromTemplate(string template, string newDocumentFileName)
        {
            // Копируем шаблон, как новый файл
            File.Copy(template, newDocumentFileName, true);

            // Изменяем тип документа на документ excel
            using (SpreadsheetDocument dataDoc = SpreadsheetDocument.Open(newDocumentFileName, true))
            {
                // The copied template still carries the template content type; switching it to
                // Workbook lets the file open as an ordinary .xlsx. Leaving the using block closes
                // the package and writes this change.
                dataDoc.ChangeDocumentType(SpreadsheetDocumentType.Workbook);
            }
        }

        /// <summary>
        /// Получить строку листа Excel
        /// </summary>
        /// <param name="sheetIndex">Индекс листа</param>
        /// <param name="rowIndex">Индекс строки</param>
        /// <returns>Строка листа Excel</returns>
        private Row GetRow(int sheetIndex, int rowIndex)
        {
            var wbPart = _baseDocument.WorkbookPart;
            var worksheetPart = GetWorksheetPart(wbPart, sheetIndex);
            var worksheet = worksheetPart.Worksheet;
            var sheetData = worksheet.GetFirstChild<SheetData>();

            Row row;
            try
            {
                row = sheetData.Elements<Row>().First(irow => irow.RowIndex.Value == rowIndex);
            }
            catch
            {
                return null;
            }

            return row;
        }

        /// <summary>
        /// Получить лист Excel
        /// </summary>
        private static WorksheetPart GetWorksheetPart(WorkbookPart workbookPart, int sheetIndex)
        {
            return workbookPart.WorksheetParts.ElementAt(sheetIndex);
        }
        
        /// <summary>
        /// Вставить картинку в ячейку листа
        /// </summary>
        /// <param name="worksheetPart">Лист</param>
        /// <param name="image">Картинка</param>
        /// <param name="col">Номер колонки, с 1</param>
        /// <param name="row">Номер строки, с 1</param>
        /// <param name="maxWidth">Наибольшая ширина в пикселях</param>
        /// <param name="maxHeight">Наибольшая высота в пикселях</param>
        /// <param name="offsetX">Отступ от левого края ячейки в пикселях</param>
        /// <param name="offsetY">Отступ от верхнего края ячейки в пикселях</param>
        public void InsertImage(WorksheetPart worksheetPart, Bitmap image, int col, int row, int maxWidth, int maxHeight, int offsetX, int offsetY)
        {
            // The drawing part is created with the first picture on a worksheet and reused after
            // that, so later pictures are appended to the same WorksheetDrawing.
            var drawingsPart = worksheetPart.DrawingsPart;
            if (drawingsPart == null)
            {
                drawingsPart = worksheetPart.AddNewPart<DrawingsPart>();
                drawingsPart.WorksheetDrawing = new WorksheetDrawing();
                // The drawing reference must stand before these elements of the worksheet.
                var drawing = new Drawing { Id = worksheetPart.GetIdOfPart(drawingsPart) };
                var before = worksheetPart.Worksheet.Elements<OpenXmlElement>().FirstOrDefault(e =>
                    e is LegacyDrawing || e is LegacyDrawingHeaderFooter || e is DrawingHeaderFooter || e is Picture ||
                    e is OleObjects || e is Controls || e is WebPublishItems || e is TableParts || e is WorksheetExtensionList);
                if (before != null)
                    worksheetPart.Worksheet.InsertBefore(drawing, before);
                else
                    worksheetPart.Worksheet.AppendChild(drawing);
            }

            // Each call adds a new image part, even for a bitmap that was inserted before, and the
            // picture is always stored as PNG.
            var imagePart = drawingsPart.AddImagePart(ImagePartType.Png);
            using (var stream = new MemoryStream())
            {
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                // Save leaves the stream at its end, and FeedData reads from the current position,
                // so the stream must be rewound first.
                stream.Position = 0;
                imagePart.FeedData(stream);
            }

            // The picture keeps its proportions and is shrunk to fit within the maximum size.
            var position = new ImagePositioningEMU(image, maxWidth, maxHeight, offsetX, offsetY);
            // For a reported width of 200 and height of 100, with both maximums at 100, scale is
            // min(1, 0.5, 1) = 0.5, which gives 100 by 50. A picture already within both limits
            // keeps scale 1 and is never enlarged.
            var scale = Math.Min(1.0, Math.Min((double)position.MaxWidth / position.Width, (double)position.MaxHeight / position.Height));
            var width = (long)(position.Width * scale);
            var height = (long)(position.Height * scale);
            // Ids follow the count of elements already in the drawing, so the first picture gets 1
            // and the second gets 2.
            var pictureId = (uint)drawingsPart.WorksheetDrawing.ChildElements.Count + 1;

            // A one-cell anchor pins the picture's top-left corner to a cell and gives its size as
            // a fixed extent. Markers count from 0 while col and row count from 1: col 3, row 5
            // gives ColumnId 2 and RowId 4.
            var anchor = new OneCellAnchor(
                new Xdr.FromMarker(
                    new ColumnId((col - 1).ToString()),
                    new ColumnOffset(position.OffsetX.ToString()),
                    new RowId((row - 1).ToString()),
                    new RowOffset(position.OffsetY.ToString())),
                new Extent { Cx = width, Cy = height },
                new Picture(
                    new Xdr.NonVisualPictureProperties(
                        new Xdr.NonVisualDrawingProperties { Id = pictureId, Name = "Picture " + pictureId },
                        new Xdr.NonVisualPictureDrawingProperties(new PictureLocks { NoChangeAspect = true })),
                    new Xdr.BlipFill(
                        new Blip { Embed = drawingsPart.GetIdOfPart(imagePart) },
                        new Stretch(new FillRectangle())),
                    new Xdr.ShapeProperties(
                        new Transform2D(new Offset { X = 0, Y = 0 }, new Extents { Cx = width, Cy = height }),
                        new PresetGeometry { Preset = ShapeTypeValues.Rectangle })),
                new ClientData());
            drawingsPart.WorksheetDrawing.AppendChild(anchor);
        }
        
        public void Dispose()
        {
            // The package was opened for editing, so closing it writes the edits made through this
            // wrapper back to its file.
            _baseDocument.Dispose();
        }
    }
}
