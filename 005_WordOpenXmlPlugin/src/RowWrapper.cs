using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Wordprocessing;

namespace WordOpenXmlPlugin
{
  using System.Text.RegularExpressions;

  /// <summary>
  /// Строка таблицы.
  /// </summary>
  public class RowWrapper
  {
    /// <summary>
    /// Строка в таблице word.
    /// </summary>
    private TableRow _row;

    /// <summary>
    /// Ячейки в таблице.
    /// </summary>
    private IEnumerable<TableCell> _cells;

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="RowWrapper"/>.
    /// </summary>
    /// <param name="tableRow">Исходная строка в word-таблице.</param>
    public RowWrapper(TableRow tableRow)
    {
      _row = tableRow;
      // Properties is a lazy query over the row and reflects its current children whenever it is
      // enumerated.
      Properties = _row.Elements<TableRowProperties>();
      // This is a lazy sequence, so Count and ElementAt re-scan the row on each call.
      _cells = _row.Elements<TableCell>();
    }

    /// <summary>
    /// Gets or sets свойства для строки.
    /// </summary>
    public IEnumerable<TableRowProperties> Properties { get; set; }

    /// <summary>
    /// Gets ячейки строки.
    /// </summary>
    public IEnumerable<TableCell> Cells
    {
      get
      {
        return _cells;
      }
    }

    /// <summary>
    /// Gets исходная строка в word-таблице.
    /// </summary>
    public TableRow BaseRow
    {
      get
      {
        return _row;
      }
    }

    /// <summary>
    /// Gets количество ячеек в строке.
    /// </summary>
    public int Length
    {
      get
      {
        return _cells.Count();
      }
    }
    /// <summary>
    /// Возвращает ячейку с данной позицией.
    /// </summary>
    /// <param name="position">Позиция ячейки.</param>
    /// <returns>Ячейка с данной позицией.</returns>
    /// <exception cref="ArgumentOutOfRangeException">Выбрасывается в том случае, если позиция выходит за пределы возможных значений.</exception>
    public TableCell this[int position]
    {
      get
      {
        // Negative positions are not checked here, so ElementAt throws its own
        // ArgumentOutOfRangeException for them.
        if (position >= _cells.Count())
        {
          throw new ArgumentOutOfRangeException();
        }

        return _cells.ElementAt(position);
      }
    }

    /// <summary>
    /// Добавляет ячейку в строку.
    /// </summary>
    /// <param name="text">Текст, введенный в ячейку.</param>
    public void AddCell(string text)
    {
     // Create a new cell.
      var cell = new TableCell();

      // Specify the table cell content.
      cell.Append(new Paragraph(new Run(new Text(text))));

      // Append the cell to the row.
      _row.Append(cell);

      // Update the cell table.
      _cells = _row.Elements<TableCell>();
    }

    /// <summary>
    /// Ищет ячейки, которые удовлетворяют условию, заданному регуляркой.
    /// </summary>
    /// <param name="regex">Регулярное выражение.</param>
    /// <returns>Результат возвращается в объекте FindCellResult.</returns>
    public FindCellResult FindCells(Regex regex)
    {
      FindCellResult result = new FindCellResult();

      // Indexing a lazy sequence makes this loop quadratic in the number of cells.
      for (int i = 0; i < _cells.Count(); i++)
      {
        string cellText = _cells.ElementAt(i).InnerText;
        Match m = regex.Match(cellText);

        if (m.Success)
        {
          // Only the first match in each cell is recorded, keyed by the zero-based cell index.
          result.Add(i, m.Value);
        }
      }

      return result;
    }
  }
}
