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
using Color = DocumentFormat.OpenXml.Drawing.Color;
using Picture = DocumentFormat.OpenXml.Drawing.Spreadsheet.Picture;
using Table = DocumentFormat.OpenXml.Spreadsheet.Table;

namespace ExcelOpenXmlPlugin
{
    /// <summary>
    /// Owns the open SpreadsheetDocument. Dispose closes it and saves the changes made to the
    /// package.
    /// </summary>
    public class DocumentWrapper : IDisposable
    {
        private readonly SpreadsheetDocument _baseDocument;
        private readonly CellHelper _cellHelper;
        private SharedStringTable _sharedStringTable;
        private List<TableWrapper> _tables;

        public DocumentWrapper(SpreadsheetDocument document)
        {
            _baseDocument = document;
            _cellHelper = new CellHelper(_baseDocument.WorkbookPart.Workbook);
            // The workbook must have a shared string part. Otherwise this constructor throws.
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
                // The table list is built once, on first access. Tables added to the document
                // after that are not listed.
                if (_tables == null)
                {
                    _tables = new List<TableWrapper>();
                    foreach (var workSheetPart in BaseDocument.WorkbookPart.WorksheetParts)
                    {
                        foreach (var tableDefinitionPart in workSheetPart.TableDefinitionParts)
                        {
                            // Each table is kept together with the worksheet it belongs to, so
                            // that expansion can change the sheet's rows.
                            _tables.Add(new TableWrapper(BaseDocument.WorkbookPart.Workbook, workSheetPart.Worksheet,
                                                     tableDefinitionPart.Table));
                        }
                      
                    }
                }

                return _tables;
            }
        }

        public static void CreateFromTemplate(string template, string newDocumentFileName)
        {
            // Копируем шаблон, как новый файл
            File.Copy(template, newDocumentFileName, true);

            // Изменяем тип документа на документ excel
            using (SpreadsheetDocument dataDoc = SpreadsheetDocument.Open(newDocumentFileName, true))
            {
                // The copied file is still a template (.xltx). Changing its type to Workbook lets
                // it be opened as a regular .xlsx.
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
                // First throws when no row has that index. The catch turns that into null, and it
                // also catches a row with no RowIndex.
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
        
        public void Dispose()
        {
            // Closing the document is what writes the edits to disk. After this call the wrapper
            // must not be used.
            _baseDocument.Dispose();
        }
    }
}
