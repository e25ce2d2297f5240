/*
 * Fills a Word template with the values in DataForOutput and writes the result as a new .docx
 * file. InitializeApplication copies the .dotx template to a free file name and opens that copy in
 * _documentWrapper. ParseTemplate then flattens DataForOutput into the string dictionary
 * _prepareTagAndValue and expands each table using per-name record counts. ReplaceAllTag walks
 * every table cell and then every paragraph, swapping each found tag for its formatted value. Save
 * closes the document and Show may open it, so the code needs these steps in that order, because
 * each one reads state the one before it set.
 */
using System;
using System.IO;
using Elvedex.Common;
using Elvedex.Specificator.PluginBase;
using System.Diagnostics;
using Elvedex.Specificator.PluginBase.Events;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;

namespace WordOpenXmlPlugin
{
    [Plugin("MS Word OpenXml", "dotx")]
    public class WordOpenXml : PluginBase
    {
        /// <summary>
        /// Opened in InitializeApplication and disposed by Save; PrepareAllTags and ReplaceAllTag
        /// also dispose it before rethrowing an error.
        /// </summary>
        private DocumentWrapper _documentWrapper;
        /// <summary>
        /// Maps flattened tag names ("Name", "Name[i]" or "Name[i][j]") to the ToString text of
        /// their values; PrepareAllTags rebuilds it on each call.
        /// </summary>
        private Dictionary<string, string> _prepareTagAndValue;
        public override string Extension
        {
            get
            {
                // Appended to the combined target path and name when InitializeApplication builds
                // ResultFileName.
                return ".docx";
            }
        }
        /// <summary>
        /// Returns the top-level length of the array stored under the name before the first '[';
        /// for example "Items[3]" looks up "Items". It returns 0 when that name is missing or its
        /// value isn't an array.
        /// </summary>
        public int GetCoutRows(string tag)
        {
            var tagName = GetTagName(tag);
            var dataOutput = DataForOutput;
            if (dataOutput.ContainsKey(tagName))
            {
                var dataForOut = dataOutput[tagName];
                if (dataForOut is Array)
                {
                    var arrayOut = (Array)dataForOut;
                    return arrayOut.Length;
                }
            }
            return 0;
        }
        protected override void InitializeApplication(bool show)
        {
            try
            {
                if (String.IsNullOrEmpty(TargetPath))
                {
                    throw new Exception("Отсутствует путь для создания файла.");
                }
                if (String.IsNullOrEmpty(TargetFileName))
                {
                    throw new Exception("Отсутствует имя выходного файла.");
                }
                var targetFileNameFull = Path.Combine(TargetPath, TargetFileName);

                if (String.IsNullOrEmpty(targetFileNameFull))
                {
                    throw new Exception("Ошибка при комбинации выходного пути и имени файла.");
                }

                // TemplateFile is given without an extension, so ".dotx" is added before the
                // existence check.
                var template = TemplateFile + ".dotx";
                if (!File.Exists(template))
                {
                    throw new Exception(String.Format("Отсутствует шаблон с указанным именем {0}.", Path.GetFileName(template)));
                }


                // ResultFileName is also the path that Show later opens.
                ResultFileName = PathWorker.NextAvailableFileName(targetFileNameFull + Extension);
                // The template is copied into the result file first, then the copy is opened for
                // editing (true), so the template itself is never edited.
                DocumentWrapper.CreateFromTemplate(template, ResultFileName);

                _documentWrapper = new DocumentWrapper(DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(ResultFileName, true));
            }
            catch (Exception ex)
            {
                // Every failure in the steps above, including the checks, is rethrown wrapped in
                // one error with the cause kept as the inner exception.
                throw new Exception("Ошибка при открытии документа.", ex);
            }
        }

        protected override void ParseTemplate()
        {
            try
            {
                ReportProgress(-1, "Формирование шаблона");
                PrepareAllTags();
                // Record counter handed to the table expanders. For dim1 == 0 it returns the
                // top-level length; otherwise it returns the length of row dim2, but only if the
                // first element is itself an array. For {{a,b,c},{d}}: (name,0,x) gives 2,
                // (name,1,0) gives 3, (name,1,1) gives 1. Missing names and scalar values give 0.
                Func<string, int, int, int> getRecordCount = (name, dim1, dim2) =>
                {
                    var dictionary = DataForOutput;
                    if (!dictionary.ContainsKey(name))
                    {
                        return 0;
                    }
                    var o = dictionary[name];
                    if (o is Array)
                    {
                        if (dim1 == 0)
                        {
                            return ((Array)o).Length;
                        }
                        if (((Array)o).GetValue(0) is Array)
                        {
                            var o2 = ((Array)o).GetValue(dim2);
                            return ((Array)o2).Length;
                        }
                        return 0;
                    }
                    return 0;
                };

                // Each table gets all three expansions in this fixed order before the next table
                // is handled.
                foreach (var table in _documentWrapper.Tables)
                {
                    table.ExpandExternal(getRecordCount);
                    table.ExpandRight(getRecordCount);
                    table.ExpandNested(getRecordCount);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при подготовки данных.", ex);
            }
        }
        protected void PrepareAllTags()
        {
            try
            {
                _prepareTagAndValue = new Dictionary<string, string>();

                foreach (var tagAndValue in DataForOutput)
                {
                    // Entries with a null key or value are skipped, so their tags find no entry in
                    // ReplaceTag and stay in the text.
                    if (tagAndValue.Key == null || tagAndValue.Value == null)
                    {
                        continue;
                    }
                    if (tagAndValue.Value is Array)//начинается массив
                    {
                        var array = (Array)tagAndValue.Value;
                        var length = array.Length;

                        // An empty array adds no keys; ReplaceTag blanks such a tag through
                        // CheckArrayNull instead.
                        if (length == 0)
                        {
                            continue;
                        }

                        // Only the first element decides whether the array is treated as jagged.
                        // For key "T" holding {{1,2},{3}}, the keys are T[0][0]=1, T[0][1]=2 and
                        // T[1][0]=3.
                        if (array.GetValue(0) is Array)//двумерный массив
                        {
                            // When IsCancel is set, the loops stop and the dictionary stays partly
                            // filled, with no exception thrown.
                            for (int i = 0; (i < length) && (!IsCancel); ++i)
                            {
                                for (int j = 0; (j < ((Array)array.GetValue(i)).Length) && (!IsCancel); ++j)
                                {
                                    var tag = tagAndValue.Key + String.Format("[{0}][{1}]", i, j);
                                    var value = ((Array)array.GetValue(i)).GetValue(j).ToString();

                                    // A duplicate key aborts the whole preparation, for example a
                                    // scalar key literally named "A[0]" alongside an array "A".
                                    if (_prepareTagAndValue.ContainsKey(tag))
                                    {
                                        throw new Exception(String.Format("Ошибк при подготовки двумерного массива.\nДобавляемый тег {0} уже есть в словаре", tag));
                                    }
                                    _prepareTagAndValue.Add(tag, value);
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; (i < length) && (!IsCancel); ++i)
                            {
                                var tag = tagAndValue.Key + String.Format("[{0}]", i);
                                if (_prepareTagAndValue.ContainsKey(tag))
                                {
                                    throw new Exception(String.Format("Ошибк при подготовки одномерного массива.\nДобавляемый тег {0} уже есть в словаре", tag));
                                }
                                _prepareTagAndValue.Add(tag, array.GetValue(i).ToString());
                            }
                        }
                    }
                    else
                    {
                        if (_prepareTagAndValue.ContainsKey(tagAndValue.Key))
                        {
                            throw new Exception(String.Format("Ошибк добавляемый тег {0} уже есть в словаре", tagAndValue.Key));
                        }
                        _prepareTagAndValue.Add(tagAndValue.Key, tagAndValue.Value.ToString());

                    }
                }
            }
            catch (Exception exc)
            {
                // The document is closed before rethrowing, so a failed preparation doesn't leave
                // the result file open.
                _documentWrapper.Dispose();
                throw new Exception("Ошибка при подготовке словаря тегов и значений.", exc);
            }
        }
        protected override void ReplaceAllTag()
        {
            try
            {
                // Table progress uses integer division: t is divided again at each table, row and
                // cell without being reset, so the reported steps shrink quickly. The explicit
                // ReportProgress(100) after the loops marks the tables as finished.
                var t = 100;
                var progress = 0;
                var numTables = _documentWrapper.Tables.Count;
                for (int i = 0; i < numTables; i++)
                {
                    t = t / _documentWrapper.Tables.Count;
                    var table = _documentWrapper.Tables[i];
                    var numRows = table.Rows.Count();
                    // The rows are listed once per table, so indexing by j uses a fixed snapshot
                    // taken before any replacement.
                    var rows = table.Rows.ToList();
                    for (int j = 0; j < numRows; j++)
                    {
                        t = t / numRows;
                        var numColumn = rows[j].Cells.Count();
                        for (int k = 0; k < numColumn; k++)
                        {
                            // j and k are passed as the row and column that ReplaceTagInCell
                            // reports in its event.
                            ReplaceTag(rows[j][k], null, j, k);
                            t = t / numColumn;
                            progress += t;
                            ReportProgress(progress, String.Format("Замена тегов в таблице {0}/{1}, строка {2}/{3} ", i + 1, numTables, j + 1, numRows));
                        }

                    }
                }
                ReportProgress(100);
                progress = 0;
                // Paragraphs are handled after all tables, with progress restarting at 0.
                var numPar = _documentWrapper.Paragraphs.Count;
                for (int i = 0; i < numPar; i++)
                {
                    var par = _documentWrapper.Paragraphs[i];
                    ReplaceTag(null, par);
                    // Integer step: with 3 paragraphs each adds 33, ending at 99 before the final
                    // 100. With 0 paragraphs the loop body never runs, so there is no division by
                    // zero.
                    t = 100 / numPar;
                    progress += t;
                    ReportProgress(progress, String.Format("Замена тегов в не таблиц, параграф {0}/{1}", i + 1, numPar));
                }
                ReportProgress(100);
            }
            catch (Exception exc)
            {
                _documentWrapper.Dispose();
                throw new Exception("Ошибка при переименовании тегов в таблице и в тексте", exc);
            }
        }
        /// <summary>
        /// This string overload does nothing; replacement goes through the cell/paragraph overload
        /// below.
        /// </summary>
        protected override void ReplaceTag(string tag, string value)
        {
        }
        /// <summary>
        /// Reads the text of the cell, or of the paragraph if no cell is given (a cell wins if both
        /// are passed). It returns when neither is given, and replaces every recognised tag in that
        /// text.
        /// </summary>
        protected void ReplaceTag(TableCell cell = null, Paragraph paragraph = null, int row = 0, int column = 0)
        {
            try
            {
                var isTableCell = false;
                string cellText = null;
                if (cell != null)
                {
                    cellText = CellUtility.GetText(cell);
                    isTableCell = true;
                }
                else
                {
                    if (paragraph != null)
                    {
                        cellText = paragraph.InnerText;
                    }
                    else
                    {
                        return;
                    }
                }

                // Each match is a complete tag. Its name, with any indices, is the dictionary key,
                // and regex group 2 holds the tag's optional number format.
                var matches = TagsHelper.TagFull.Matches(cellText);

                if (0 < matches.Count)
                {
                    foreach (Match match in matches)
                    {
                        var fullTag = match.Value;
                        var nameTag = TagsHelper.TagNameFull.Match(fullTag).Value;

                        // Each tag carries its own format.
                        var format = TagsHelper.TagFormatting.Match(fullTag).Groups[2].Value;
                        string value;
                        if (_prepareTagAndValue.ContainsKey(nameTag))
                        {
                            value = _prepareTagAndValue[nameTag];
                        }
                        else
                        {
                            // An unknown tag is blanked only when its name is itself a
                            // DataForOutput key holding an empty array; any other unknown tag is
                            // left in the text.
                            if (CheckArrayNull(nameTag))
                            {
                                value = string.Empty;
                            }
                            else
                            {
                                continue;
                            }
                        }

                        value = SetFormat(format, value);

                        if (value != null)
                        {
                            if (isTableCell)
                            {
                                // Cells take a separate path so that array-backed tags can raise
                                // the cell-completed event.
                                ReplaceTagInCell(cell, fullTag, value, row, column);
                            }
                            else
                            {
                                CellUtility.ReplaceTextInParagraph(paragraph, fullTag, value);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Ошибка при замене текста в документе.", exc);
            }
        }

        /// <summary>
        /// The result was opened in place on ResultFileName, so fileName is not used; closing the
        /// wrapper is the only step here.
        /// </summary>
        protected override void Save(string fileName)
        {
            try
            {
                _documentWrapper.Dispose();
            }
            catch (Exception exc)
            {
                throw new Exception("Ошибка при закрытии документа.", exc);
            }
        }
        protected override void Show(bool show)
        {
            if (!ShowWhenDone)
            {
                return;
            }
            try
            {
                // Starts a process whose file name is the result file.
                var processInfo = new ProcessStartInfo { FileName = ResultFileName };
                var process = new Process { StartInfo = processInfo };
                process.Start();
            }
            catch (Exception exc)
            {
                throw new Exception("Не удалось открыть файл.", exc);
            }
        }
        /// <summary>
        /// Returns the first bracketed number that follows word characters, or 0 if there is none:
        /// "Items[2][5]" gives 2, "Items" gives 0.
        /// </summary>
        private static int GetIndexArray(string tag)
        {
            var indexString = new Regex(@"\w+\[(\d+)\]").Match(tag).Groups[1].Value;
            indexString = String.IsNullOrEmpty(indexString) ? "0" : indexString;
            var index = int.Parse(indexString);
            return index;
        }
        /// <summary>
        /// Returns the word directly before a '[': "Items[2]" gives "Items". A tag without a
        /// bracket gives an empty string.
        /// </summary>
        private static string GetTagName(string fullTeg)
        {
            var match = new Regex(@"(\w+)\[").Match(fullTeg).Groups[1].Value;

            return match;
        }
        /// <summary>
        /// True only when the exact key exists and holds an array of length zero; scalars and
        /// missing keys give false.
        /// </summary>
        private bool CheckArrayNull(string tag)
        {
            var dictionary = DataForOutput;
            if (!dictionary.ContainsKey(tag))
            {
                return false;
            }
            var o = dictionary[tag];
            if (!(o is Array))
            {
                return false;
            }
            var array = (Array)o;
            return array.Length == 0;
        }

        /// <summary>
        /// After replacing the text, an event is raised only if the tag's base name holds an array.
        /// It carries the cell, its row and column, the first index parsed from the tag, and the
        /// base name.
        /// </summary>
        private void ReplaceTagInCell(TableCell cell, string tag, string value, int row, int column)
        {
            CellUtility.ReplaceText(cell, tag, value);
            var simpleTag = GetTagName(tag);
            var dictionary = DataForOutput;
            if (!dictionary.ContainsKey(simpleTag))
            {
                return;
            }
            var o = dictionary[simpleTag];
            if (o is Array)
            {
                var index = GetIndexArray(tag);
                OnTableCellComplited(new TableCellComplitedEventArgs(cell, row, column, index, simpleTag));
            }

        }

        /// <summary>
        /// The format is applied only when it is non-empty and the value parses as a double under
        /// the current culture. For example, "3.14159" with "F2" becomes "3.14". Text that doesn't
        /// parse as a number, or an empty format, leaves the value unchanged.
        /// </summary>
        private string SetFormat(string format, string value)
        {
            double doublevalue;
            if (format.Length > 0 && double.TryParse(value, out doublevalue))
            {
                value = doublevalue.ToString(format);
            }
            return value;
        }
    }
}
