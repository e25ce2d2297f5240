using System.Collections.Generic;

namespace WordOpenXmlPlugin
{
  /// <summary>
  /// Результат выполнения функции поиска ячеек по регулярному выражению.
  /// </summary>
  public class FindCellResult : Dictionary<int, string>
  {
  }
}
