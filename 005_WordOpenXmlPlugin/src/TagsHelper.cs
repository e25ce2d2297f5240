/*
 * Holds the regular expressions that recognise tags. They are built once in the static
 * constructor, partly by nesting one pattern's text inside another. TableTag builds its patterns
 * on demand and keeps them in a dictionary shared by all callers. CreateTag writes tag text, and
 * GetFirstIndex reads a number back from it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace WordOpenXmlPlugin
{
    public static class TagsHelper
    {
        static TagsHelper()
        {
            _tableTags = new Dictionary<int, Regex>();

            TagFull = new Regex("#\\{.+?\\}");
            TagNameFull = new Regex("\\w+(\\[\\d+\\]){2}|\\w+\\[\\d+\\]|\\w+", RegexOptions.Compiled);
            // A complete bracket holds digits or nothing; an open one is empty or holds R or D.
            CompleteDimension = new Regex("\\[([0-9]+)?\\]", RegexOptions.Compiled);
            Dimension = new Regex("\\[(R|D)?\\]", RegexOptions.Compiled);
            DefinedDimension = new Regex("(\\[(R|D)?\\])|(" + CompleteDimension + ")", RegexOptions.Compiled);
            TagName = new Regex("[A-Z,0-9,-,_]+", RegexOptions.Compiled);
            TagFormatting = new Regex("(:(([0\\#]+(\\.[0\\#]+)?)|(\\w\\d?)))", RegexOptions.Compiled);

            // These match, for example, #{PRICE[R]} or #{PRICE[D]:0.00}.
            ExpandRightTag = new Regex("#\\{" + TagName + "\\[R\\]" + TagFormatting + "?\\}", RegexOptions.Compiled);
            ExpandDownTag = new Regex("#\\{" + TagName + "\\[D\\]" + TagFormatting + "?\\}", RegexOptions.Compiled);
        }

        public static Regex TagFull { get; set; }

        public static Regex TagNameFull { get; set; }

        public static Regex CompleteDimension { get; set; }

        public static Regex Dimension { get; set; }

        public static Regex DefinedDimension { get; set; }

        public static Regex TagName { get; set; }

        public static Regex TagFormatting { get; set; }

        public static Regex ExpandRightTag { get; set; }

        public static Regex ExpandDownTag { get; set; }

        /// <summary>
        /// Cached by dimension and isCompleteTag together, so each combination keeps its own
        /// pattern.
        /// </summary>
        public static Regex TableTag(int dimension, bool isCompleteTag)
        {
            if (dimension < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            // The two kinds map to separate keys, so (2, true) uses 2 and (2, false) uses -3.
            int key = isCompleteTag ? dimension : -dimension - 1;

            if (!_tableTags.ContainsKey(key))
            {
                string dim = "(" + (isCompleteTag ? CompleteDimension : Dimension) + "){" + dimension + "}";

                // All brackets except the last are complete, and only the last is open:
                // TableTag(2, false) matches #{PRICE[0][D]} but not #{PRICE[0][1]}.
                if (dimension > 1 && !isCompleteTag)
                {
                    dim = "(" + CompleteDimension + "){" + (dimension - 1) + "}(" + Dimension + "){1}";
                }

                string pattern = "#\\{" + TagName + dim + TagFormatting + "?\\}";
                _tableTags[key] = new Regex(pattern, RegexOptions.Compiled);
            }

            return _tableTags[key];
        }

        /// <summary>
        /// CreateTag("SUM", new[] { 1, 2 }, "0.00") gives #{SUM[1][2]:0.00}.
        /// </summary>
        public static string CreateTag(string tagName, int[] dimIndexes, string format = null)
        {
            string dim = string.Empty;

            foreach (int i in dimIndexes)
            {
                dim += ("[" + i + "]");
            }

            if (string.IsNullOrEmpty(format))
            {
                return "#{" + string.Format("{0}{1}", tagName, dim) + "}";
            }
            else
            {
                return "#{" + string.Format("{0}{1}:{2}", tagName, dim, format) + "}";
            }
        }

        /// <summary>
        /// Gives the number in the tag's first bracket, or 0 when there is none; digits in the
        /// name are not an index.
        /// </summary>
        public static int GetFirstIndex(string tag)
        {
            // Brackets without digits are passed over, so #{X[][4]} gives 4.
            Regex idxReg = new Regex("\\[([0-9]+)\\]");
            Match m = idxReg.Match(tag);
            
            if (!m.Success)
            {
                return 0;
            }

            return int.Parse(m.Groups[1].Value);
        }

        private static readonly Dictionary<int, Regex> _tableTags;
    }
}
