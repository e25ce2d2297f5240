using System.Collections.Generic;

namespace WordOpenXmlPlugin
{
  /// <summary>
  /// Результат выполнения функции поиска строк по регулярному выражению.
  /// </summary>
  public class FindRowsResult : Dictionary<int, FindCellResult>
  {
  }
}
