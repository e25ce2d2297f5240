using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelOpenXmlPlugin.Extensions
{
    public static class CellExtensions
    {
        /// <summary>
        /// Получить строку в Excel, к которой принадлежит указанная ячейка
        /// </summary>
        /// <param name="cell">Ячейка Excel</param>
        public static Row GetRow(this Cell cell)
        {
            // Returns null when the cell is not directly inside a Row.
            return cell.Parent as Row;
        }

        public static string GetColumn(this Cell cell)
        {
            return CellHelper.GetColumnName(cell);
        }
    }
}
