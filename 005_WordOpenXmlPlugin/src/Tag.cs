/*
 * Splits tag text of the form #{NAME[..]:format} into a name, bracket contents and a format, and
 * ToString rebuilds the same form after TableWrapper changes a bracket.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace WordOpenXmlPlugin
{
    public class Tag
    {
        public Tag()
        {
            Dimensions = new List<string>();
        }

        /// <summary>
        /// Throws ArgumentException unless the text starts with #{ and ends with };
        /// #{PRICE[D]:0.00} gives Name PRICE, Dimensions D and Format 0.00.
        /// </summary>
        public Tag(string s)
            : this()
        {
            if (s[0] != '#'
                || s[1] != '{'
                || s[s.Length - 1] != '}')
            {
                throw new ArgumentException();
            }

            s = s.Substring(2, s.Length - 3);
            Name = TagsHelper.TagName.Match(s).Value;
            // Only the leading name is cut off; a copy inside the format text stays.
            s = s.Substring(Name.Length);

            // Brackets holding R, D, digits or nothing are stored without their brackets and then
            // removed, which leaves only an optional colon and the format.
            var matches = TagsHelper.DefinedDimension.Matches(s);
            DimensionCount = matches.Count;

            foreach (Match m in matches)
            {
                Dimensions.Add(m.Value.Substring(1, m.Value.Length - 2));
                s = s.Replace(m.Value, string.Empty);
            }

            if (s.Length > 0 && s[0] == ':')
            {
                Format = s.Substring(1, s.Length - 1);
            }
        }
        public string Name { get; set; }

        public int DimensionCount { get; set; }

        public List<string> Dimensions { get; set; }

        public string Format { get; set; }

        /// <summary>
        /// An empty dimension is written back as [], so an open bracket stays open.
        /// </summary>
        public override string ToString()
        {
            string dim = string.Empty;

            foreach (string d in Dimensions)
            {
                dim += ("[" + d + "]");
            }

            if (string.IsNullOrEmpty(Format))
            {
                return "#{" + string.Format("{0}{1}", Name, dim) + "}";
            }
            else
            {
                return "#{" + string.Format("{0}{1}:{2}", Name, dim, Format) + "}";
            }
        }
    }
}
