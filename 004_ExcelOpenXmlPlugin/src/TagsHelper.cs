/*
 * Holds the regular expressions that recognise template tags shaped like "#{NAME[..]:format}" and
 * builds tag text. Expand tags put R (right) or D (down) in the brackets; TableTag builds and
 * caches patterns for a given number of bracket groups, and CreateTag writes tags with numeric
 * indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ExcelOpenXmlPlugin
{
	public static class TagsHelper
	{
		/// <summary>
		/// Cache keyed by dimension and isCompleteTag: complete tags use the dimension as key,
		/// incomplete tags use -dimension - 1.
		/// </summary>
		private static readonly Dictionary<int, Regex> _tableTags = new Dictionary<int, Regex>();

		/// <summary>
		/// Lazy match, so each tag ends at its nearest closing brace.
		/// </summary>
		public static Regex TagFull = new Regex(@"#\{.+?\}");
		public static Regex TagNameFull = new Regex(@"\w+(\[\d+\]){2}|\w+\[\d+\]|\w+", RegexOptions.Compiled);
		public static Regex TagNameShort = new Regex(@"(\w+)\[(.+?)?\](.*)", RegexOptions.Compiled);
		public static Regex CompleteDimension = new Regex(@"\[([0-9]+)?\]", RegexOptions.Compiled);
		public static Regex Dimension = new Regex(@"\[(R|D)?\]", RegexOptions.Compiled);
		public static Regex TagName = new Regex(@"[A-Z,0-9,-,_]+", RegexOptions.Compiled);
		public static Regex TagFormatting = new Regex(@"(:\w\d?)", RegexOptions.Compiled);
		/// <summary>
		/// Patterns are joined through their text, e.g. matching "#{NAME[D]}" or "#{NAME[D]:N2}".
		/// </summary>
		public static Regex ExpandRightTag = new Regex(@"#\{" + TagName + @"\[R\]" + TagFormatting + @"?\}", RegexOptions.Compiled);
		public static Regex ExpandDownTag = new Regex(@"#\{" + TagName + @"\[D\]" + TagFormatting + @"?\}", RegexOptions.Compiled);

		/// <summary>
		/// Создание регулярного выражения для заданной размерности
		/// </summary>
		/// <param name="dimension">Размерность. для менее 0 вызывает исключение</param>
		/// <param name="isCompleteTag">Признак того, что в текстовой ячейке самостоятельный тэг</param>
		/// <returns>Регулярное выражение для тэга заданной размерности</returns>
		public static Regex TableTag(int dimension, bool isCompleteTag)
		{
			if (dimension < 0)
				throw new ArgumentOutOfRangeException();
			// E.g. dimension 2 maps to 2 when complete and to -3 when not, so dimension 0 gets
			// distinct keys of 0 and -1.
			var key = isCompleteTag ? dimension : -dimension - 1;
			if (!_tableTags.ContainsKey(key))
			{
				// E.g. complete dimension 2 matches "[4][7]"; empty brackets also match, since the
				// digits and letter are optional.
				var strTag = "(" + (isCompleteTag ? CompleteDimension.ToString() : Dimension.ToString()) + "){" + dimension + "}";
				if (dimension > 1 && !isCompleteTag)
					strTag = "(" + CompleteDimension + "){" + (dimension - 1) + "}(" + Dimension + "){1}";
				var tag = @"#\{" + TagName + strTag + TagFormatting + "?\\}";
				_tableTags[key] = new Regex(tag, RegexOptions.Compiled);
			}
			return _tableTags[key];
		}

		public static string CreateTag(string tagName, int[] dimIndexes, string format = null)
		{
			// E.g. "NAME", {1, 2} and "N2" give "#{NAME[1][2]:N2}".
			string indexes = dimIndexes.Aggregate(string.Empty, (current, dimIndex) => current + "[" + dimIndex + "]");
			if (!String.IsNullOrEmpty(format))
				return "#{" + String.Format("{0}{1}:{2}", tagName, indexes, format) + "}";

			return "#{" + String.Format("{0}{1}", tagName, indexes) + "}";
		}
	}
}
