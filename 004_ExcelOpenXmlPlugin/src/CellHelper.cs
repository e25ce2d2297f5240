using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ExcelOpenXmlPlugin.Extensions;

namespace ExcelOpenXmlPlugin
{
    /// <summary>
    /// Wraps one workbook and reads cell text, border styles and cell addresses from it. The shared
    /// string table and styles part must already exist, or the constructor throws.
    /// </summary>
    public class CellHelper
    {
        readonly Workbook _workbook;
        SharedStringTable _stringTable;
        readonly WorkbookStylesPart _stylePart;

        public CellHelper(Workbook workbook)
        {
            _workbook = workbook;
            // The shared string table is read once here. A caller that replaces that table later
            // must keep in mind that this helper still holds the old one.
            _stringTable = _workbook.WorkbookPart.SharedStringTablePart.SharedStringTable;
            _stylePart = workbook.WorkbookPart.WorkbookStylesPart;
        }

        /// <summary>
        ///     Получить информацию об стиле границ для определенной ячейки
        /// </summary>
        /// <param name="cell">Ячейка</param>
        /// <returns>Информация о стиле границ для ячейки</returns>
        public Dictionary<Border, string> GetCellBorderStyle(Cell cell)
        {
            var cellStyle = new Dictionary<Border, string>();

            int styleIndex = 0;
            // A cell with no style has a null StyleIndex, so it falls back to format 0.
            if (cell.StyleIndex != null && !int.TryParse(cell.StyleIndex.Value.ToString(), out styleIndex))
                throw new Exception();

            // Ссылка на сtyle ячейки
            var cellFormat = (CellFormat)_stylePart.Stylesheet.WorkbookStylesPart.Stylesheet.CellFormats.ElementAt(styleIndex);
            // Ссылка на id border 
            int borderId;
            // BorderId is also a zero-based position, this time into the borders list.
            if (!int.TryParse(cellFormat.BorderId.ToString(), out borderId))
                throw new Exception();

            // Содержит информацию об border в файле
            var border = _stylePart.Stylesheet.Borders.ElementAt(borderId);
            // Получить информацию о border для определенной ячейки
            var leftBorder = border.GetFirstChild<LeftBorder>();
            // Every border record must have left, right, top and bottom children. A missing one
            // gives null here and the Style check below throws.
            var rightBorder = border.GetFirstChild<RightBorder>();
            var topBorder = border.GetFirstChild<TopBorder>();
            var bottomBorder = border.GetFirstChild<BottomBorder>();

            // A side with no style attribute is stored as an empty string, so the result always
            // holds all four keys.
            cellStyle.Add(Border.Left, leftBorder.Style == null ? string.Empty : leftBorder.Style.ToString());
            cellStyle.Add(Border.Right, rightBorder.Style == null ? string.Empty : rightBorder.Style.ToString());
            cellStyle.Add(Border.Bottom, bottomBorder.Style == null ? string.Empty : bottomBorder.Style.ToString());
            cellStyle.Add(Border.Top, topBorder.Style == null ? string.Empty : topBorder.Style.ToString());

            return cellStyle;
        }

        /// <summary>
        ///     Получить текст из указанной ячейки
        /// </summary>
        /// <param name="cell">
        ///     Ячейка Excel, из которой нужно получить текст
        /// </param>
        /// <returns>
        ///     Текст указанной ячейки
        /// </returns>
        public string GetCellText(Cell cell)
        {
            // With no data type the value is inline (a number or plain text). A cell with no value
            // gives empty text.
            if (cell.DataType == null)
            {
                if (cell.CellValue == null)
                    return string.Empty;

                return cell.CellValue.Text;
            }
            if (cell.DataType.Value == CellValues.SharedString)
            {
                // For shared strings the cell value is a zero-based index into the table. For
                // example "3" means the fourth SharedStringItem.
                var itemId = int.Parse(cell.CellValue.Text);
               
                // ElementAt walks the whole table on every call, so reading many cells costs time
                // proportional to the table size each time.
                var item = _stringTable.Elements<SharedStringItem>().ElementAt(itemId);
                return item.InnerText ?? string.Empty;
            }

            // Other data types (boolean, error, inline string, formula string) return the raw
            // value text. A null CellValue here throws.
            return cell.CellValue.Text;
        }

        /// <summary>
        /// Получить ячейку Excel
        /// </summary>
        /// <param name="sheetIndex">Индекс листа</param>
        /// <param name="columnName">Имя колонки ячейки</param>
        /// <param name="rowIndex">Индекс строки</param>
        public Cell GetCell(int sheetIndex, string columnName, uint rowIndex)
        {
            
            // sheetIndex is the position in WorksheetParts, which may differ from the tab order of
            // the sheets in the workbook.
            var worksheet = _workbook.WorkbookPart.WorksheetParts.ElementAt(sheetIndex).Worksheet;

            var rows = worksheet.GetFirstChild<SheetData>().Elements<Row>().Where(r => r.RowIndex == rowIndex);
            if (rows.Count() == 0)
                return null;

            // The reference is matched without regard to case against column + row. For example
            // "b" and 5 matches "B5". Cells with no CellReference would throw.
            var cells = rows.First().Elements<Cell>().Where(c =>
            string.Compare(c.CellReference.Value, columnName + rowIndex, true) == 0);
            if (cells.Count() == 0)
                return null;

            return cells.First();
        }

        /// <summary>
        /// Получить имя колнки
        /// </summary>
        /// <param name="cellName">Имя ячейки</param>
        /// <returns>Название колонки</returns>
        public static string GetColumnName(string cellName)
        {
            // Takes the first run of letters, so "AB12" gives "AB". A reference with no letters
            // gives "".
            var regex = new Regex("[A-Za-z]+");
            var match = regex.Match(cellName);
            return match.Value;
        }

        /// <summary>
        /// Получить индекс строки для указанной ячейки
        /// </summary>
        /// <param name="cellName">Имя ячейки</param>
        /// <returns>Индекс строки</returns>
        public static Int32 GetRowIndex(string cellName)
        {
            var regex = new Regex(@"\d+");
            var match = regex.Match(cellName);

            // Takes the first run of digits. For example "C17" gives 17. A reference with no
            // digits makes Int32.Parse throw.
            return Int32.Parse(match.Value);
        }

        /// <summary>
        /// Получить имя колонки
        /// </summary>
        /// <param name="cell">Ячейка</param>
        /// <returns>Имя колонки</returns>
        public static string GetColumnName(Cell cell)
        {
            return GetColumnName(cell.CellReference);
        }

        /// <summary>
        /// Получить индекс колонки для указанной ячейки
        /// </summary>
        /// <param name="cellReference">Имя ячейки</param>
        /// <returns>Индекс колонки</returns>
        public static int GetCellColIndex(StringValue cellReference)
        {
            string colName = GetColumnName(cellReference);

            // This is a base-26 count with no zero digit: A=1, Z=26, AA=27, AB=28.
            int CHAR_NUMBER = 26;
            int pow = 1;
            int result = 0;

            for (int i = colName.Length - 1; i >= 0; i--)
            {
                // Expects upper-case letters. Lower case gives wrong numbers here, whereas
                // GetColumnIndex converts to upper case first.
                result += ((colName[i] - 'A') + 1) * pow;
                pow *= CHAR_NUMBER;
            }

            return result;
        }

        /// <summary>
        /// Получить индекс строки для указанной ячейки
        /// </summary>
        /// <param name="cellReference">Имя ячейки</param>
        /// <returns>Индекс строки</returns>
        public static int GetRowIndex(StringValue cellReference)
        {
            Regex regex = new Regex(@"[0-9]+", RegexOptions.Compiled);
            return Int32.Parse(regex.Match(cellReference.Value).Value);
        }

        /// <summary>
        /// Получить индекс строки для указанной ячейки
        /// </summary>
        /// <param name="cell">Ячейка</param>
        /// <returns>Индекс строки</returns>
        public static int GetRowIndex(Cell cell)
        {
            return GetRowIndex(cell.CellReference);
        }

        public static Int32 GetColumnIndex(string columnName)
        {
            var characters = columnName.ToUpperInvariant().ToCharArray().Reverse().ToArray();
            // Also base 26 with A=1, computed from the last letter upwards. For example "AC" gives
            // 3 + 1*26 = 29. 'A' is 65, so subtracting 64 yields 1.
            return characters.Select(t => t - 64).Select((c, index) => index == 0 ? c : c * ((int)Math.Pow(26, index))).Sum();
        }

        /// <summary>
        /// Сравнивает 2 колонки
        /// </summary>
        /// <param name="column1">Колонка 1</param>
        /// <param name="column2">Колонка 2</param>
        /// <returns>Результат сравнения</returns>
        public static int CompareColumn(string column1, string column2)
        {
            // Column names are compared by length first, so "Z" sorts before "AA". Only names of
            // equal length are compared by letter, without regard to case.
            if (column1.Length > column2.Length)
                return 1;
            if (column1.Length < column2.Length)
                return -1;

            return String.Compare(column1, column2, StringComparison.OrdinalIgnoreCase);
        }
    }
}
