/*
 * Produces an .xlsx report from an .xltx template and the tag values in DataForOutput.
 * InitializeApplication copies the template to a result file and opens it. ParseTemplate flattens
 * DataForOutput into _prepareTagAndValue and expands every table by the lengths of its data.
 * ReplaceAllTag fills the tables and then replaces tags in shared strings and chart text with
 * values or pictures, after which Save closes the file and Show may open it. Each step uses state
 * left by the step before it, so the document must be opened before parsing, and the tags must be
 * prepared before replacement.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Drawing;
using Elvedex.Common;
using Elvedex.Specificator.PluginBase;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ExcelOpenXmlPlugin.Extensions;
using Path = System.IO.Path;
using Text = DocumentFormat.OpenXml.Drawing.Text;

namespace ExcelOpenXmlPlugin
{
    [Plugin("MS Excel OpenXml", "xltx")]
    public class ExcelOpenXml : PluginBase
    {
       
        #region Fields

        /// <summary>
        /// Created in InitializeApplication and disposed by Save, or by ReplaceAllTag when
        /// replacement fails.
        /// </summary>
        private DocumentWrapper _documentWrapper;
        /// <summary>
        /// Maps flattened tag names to their values. Array items appear as name[i] or name[i][j]
        /// and hold strings, while other values keep their own object, so a Bitmap stays a Bitmap.
        /// </summary>
        private Dictionary<string, object> _prepareTagAndValue;

        #endregion

        #region Properties

        /// <summary>
        /// Appended to the combined target path and name to form the result file name; the template
        /// is looked up with .xltx instead.
        /// </summary>
        public override string Extension { get { return ".xlsx";} }

        #endregion

        #region Methods

        #region Public methods
        public int CountAddRow(string nameTag)
        {
            var value = DataForOutput[nameTag];
            Array valueAsArray = value as Array;

            // Returns the element count of a flat array and the inner length of a jagged array,
            // taken from its first row only; an empty array gives 0. The tag must be present in
            // DataForOutput, or the indexer throws.
            return valueAsArray == null || valueAsArray.Length == 0 ? 0 : 
                (valueAsArray.GetValue(0) as Array == null ? valueAsArray.Length : (valueAsArray.GetValue(0) as Array).Length);
          
        }

        #endregion

        #region Private methods

        #region Override methods

        protected override void InitializeApplication(bool show)
        {
            try
            {
                // A failure in these checks, or in copying and opening the file, is wrapped in one
                // exception whose inner exception holds the cause.
                if (string.IsNullOrEmpty(TargetPath))
                    throw new Exception("Отсутствует путь для создания файла.");
                if (string.IsNullOrEmpty(TargetFileName))
                    throw new Exception("Отсутствует имя выходного файла.");
                var targetFile = Path.Combine(TargetPath, TargetFileName);
                if (string.IsNullOrEmpty(targetFile))
                    throw new Exception("Ошибка при комбинации выходного пути и имени файла.");

                var templateFullPath = TemplateFile + ".xltx";
                if (!File.Exists(templateFullPath))
                    throw new Exception(string.Format("Отсутствует шаблон с указанным именем {0}.", Path.GetFileName(templateFullPath)));

                // Получим имя для нового документа
                ResultFileName = PathWorker.NextAvailableFileName(targetFile + Extension);

                // Создадим новый документ из шаблона
                DocumentWrapper.CreateFromTemplate(templateFullPath, ResultFileName);
                // Открываем документ как документ Excel
                _documentWrapper = new DocumentWrapper(SpreadsheetDocument.Open(ResultFileName, true));

            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при открытии документа.", ex);
            }
        }

        protected override void ParseTemplate()
        {
            ReportProgress(-1,"Формирование шаблона");
            PrepareAllTags();

            // PrepareAllTags runs first so that _prepareTagAndValue exists for ReplaceAllTag;
            // table expansion reads its lengths from DataForOutput directly.
            ParseTables();
        }

        private void ParseTables()
        {
            // For a tag holding a jagged array of 3 rows whose first row has 4 items, dim 0 gives
            // 3 and dim 1 gives 4. A flat array of 5 gives 5 and 0, and a tag absent from
            // DataForOutput gives 0 for both.
            Func<string, int, int> GetDataLength = (name, dim) =>
            {
                if (!DataForOutput.ContainsKey(name))
                    return 0;
                var value = DataForOutput[name];
                Array valueAsArray = value as Array;
                // dim 0 gives the row count. Any other dim gives the length of the first row of a
                // jagged array, or 0 when the value is empty or not jagged.
                return valueAsArray == null || valueAsArray.Length == 0 ? 0 : (dim == 0 ? valueAsArray.Length : (valueAsArray.GetValue(0) as Array == null ? 0 : (valueAsArray.GetValue(0) as Array).Length));
            };

            var tbls = _documentWrapper.Tables.ToArray();
            for (int i = 0; i < tbls.Length; i++)
            {
                var tbl = tbls[i];
                ReportProgress(0, string.Format("Обработка таблиц ({0}/{1})", i+1, tbls.Length));
                tbl.ExpandExternal(GetDataLength,ReportInfo);
            }
        }

        /// <summary>
        /// Only the first element decides whether an array is treated as jagged. Under key Items,
        /// {{"a","b"},{"c"}} gives the entries Items[0][0]=a, Items[0][1]=b and Items[1][0]=c. Null
        /// keys, null values and empty arrays add nothing.
        /// </summary>
        protected void PrepareAllTags()
        {
            try
            {
                _prepareTagAndValue = new Dictionary<string, object>();
                foreach (var tagAndValue in DataForOutput)
                {
                    if (tagAndValue.Key != null && tagAndValue.Value != null)
                    {
                        if (tagAndValue.Value is Array)
                        {
                            var lenghtArr = ((Array) tagAndValue.Value).Length;
                            if (lenghtArr != 0)
                            {
                                if (((Array)tagAndValue.Value).GetValue(0) is Array)
                                {
                                    for (int i = 0; i < lenghtArr; i++)
                                    {
                                        for (int j = 0; j < ((Array)((Array)tagAndValue.Value).GetValue(i)).Length; j++)
                                        {
                                            // On cancel these loops stop and leave the dictionary
                                            // partial. The outer foreach still runs, so later
                                            // scalar tags are still added, while later arrays add
                                            // nothing because their loops break at once.
                                            if (IsCancel)
                                                break;
                                            var name = tagAndValue.Key + string.Format ("[{0}][{1}]", i, j);
                                            // Items are stored through ToString. A null item, a
                                            // non-array row in a jagged array, or a name that is
                                            // already taken (a scalar key A[0] next to an array A)
                                            // throws, and the catch below replaces that error with
                                            // one message and no inner exception.
                                            _prepareTagAndValue.Add(name, ((Array)((Array)tagAndValue.Value).GetValue(i)).GetValue(j).ToString());
                                        }
                                        if (IsCancel)
                                            break;
                                    }
                                }
                                else
                                {
                                    for (int i = 0; i < lenghtArr; i++)
                                    {   
                                        if (IsCancel)
                                            break;
                                        var name = tagAndValue.Key + string.Format("[{0}]", i);
                                        _prepareTagAndValue.Add(name, ((Array)tagAndValue.Value).GetValue(i).ToString());
                                    }
                                }
                            }
                        }
                        else
                        {
                            _prepareTagAndValue.Add(tagAndValue.Key, tagAndValue.Value); 
                        }
                    }
                }
            }
            catch
            {
                throw new Exception("Ошибка при подготовке словаря тегов и значений.");
            }
        }

        protected override void ReplaceAllTag()
        {
            try
            {
                // Tables are filled from the prepared values first; the remaining tags in shared
                // strings and charts are handled after that.
                foreach (var t in _documentWrapper.Tables)
                {
                    t.Fill(_prepareTagAndValue);
                }
                ReplaceTag();
            }
            catch (Exception ex)
            {
                // The document is closed at whatever state it reached before the wrapped exception
                // is thrown.
                _documentWrapper.Dispose();
                throw new Exception("Ошибка при переименовании тегов в таблице и в тексте", ex);
            }
        }

        protected override void ReplaceTag(string tag, string value)
        {

        }

        protected override void Save(string fileName)
        {
            try
            {
                // Closing the package writes all edits to ResultFileName, the file opened in
                // InitializeApplication. Any failure is replaced by one message that does not
                // carry the cause.
                _documentWrapper.Dispose();
            }
            catch
            {
                throw new Exception("Ошибка при закрытии документа.");
            }
        }

        protected override void Show(bool show)
        {
            if (!ShowWhenDone)
                return;

            try
            {
                var proc = new Process {StartInfo = {FileName = ResultFileName}};

                proc.Start();
            }
            catch
            {
                throw new Exception("Не удалось открыть файл.");
            }
        }
        #endregion

        /// <summary>
        /// Only numeric values are formatted: format "0.00" turns "3.14159" into "3.14". Text that
        /// does not parse as a double, or an empty format, leaves value unchanged. Parsing and
        /// formatting both use the current culture.
        /// </summary>
        private object SetFormat(string format, object value)
        {
            double result;
            if (format.Length > 0 && double.TryParse(value.ToString(),out result))
                value = result.ToString(format);
            return value;
        }

        private void ReplaceTag()
        {
            var worksheetPart = _documentWrapper.BaseDocument;
            SharedStringTablePart sp = null;
            // Tags are searched in the shared string table, so the workbook must have one; without
            // it a plain Exception is thrown.
            if (worksheetPart.WorkbookPart.GetPartsOfType<SharedStringTablePart>().Any())
            {
                sp = worksheetPart.WorkbookPart.GetPartsOfType<SharedStringTablePart>().First();
            }
            else
            {
                throw new Exception();
            }

            if (sp.SharedStringTable == null)
            {
                sp.SharedStringTable = new SharedStringTable();
            }

            // Position i is the shared-string index that cells store as their value, so the cells
            // that show this item are those whose value text equals itemId. Replacements change
            // only an item's content, not the number of items, so the index stays aligned.
            for (int i = 0; i < sp.SharedStringTable.Elements<SharedStringItem>().ToArray().Length; ++i)
            {
                var item = sp.SharedStringTable.Elements<SharedStringItem>().ToArray()[i];
                var itemId = i.ToString(CultureInfo.InvariantCulture);
                String innerText = item.InnerText;
                // Many cells may share one string, so every cell that shows this item receives the
                // same replacement.
                var tagList = GetTagValues(innerText);
                foreach(var tag in tagList)
                {
                    // A Bitmap value is placed as a picture over every cell that shows this shared
                    // string, on every worksheet.
                    if (tag.Value is Bitmap)
                    {
                        foreach (var workbookPart in _documentWrapper.BaseDocument.WorkbookPart.WorksheetParts)
                        {
                            var cells = workbookPart.Worksheet.Descendants<Cell>()
                                .Where(cell => cell.DataType != null &&
                                               cell.DataType.Value == CellValues.SharedString &&
                                               cell.CellValue.Text == itemId);

                            foreach (var cell in cells)
                            {
                                //наыдем строку и колонку в которую надо будет вставить ссылку на картинку
                                var col = CellHelper.GetColumnIndex(cell.GetColumn());
                                // Column letters become 1-based numbers (AB gives 2 + 1×26 = 28),
                                // and the row comes from the reference (AB12 gives 12). Both match
                                // the 1-based arguments of InsertImage, and the picture has no
                                // offset from the cell corner.
                                _documentWrapper.InsertImage(workbookPart, tag.Value as Bitmap, col, CellHelper.GetRowIndex(cell), 10000, 10000, 0, 0);
                            }
                        }
                        // The picture stands in for its tag, so the tag text leaves the cell.
                        item.InnerXml = item.InnerXml.Replace(tag.Key, string.Empty);
                    }
                    else
                    {
                        // Replacing in InnerXml rather than InnerText keeps rich-text runs. The
                        // value is escaped so that it reaches the cell as text.
                        if (item.InnerXml != null)
                        {
                            item.InnerXml = item.InnerXml.Replace(tag.Key, System.Security.SecurityElement.Escape(tag.Value.ToString()));
                        }
                    }
                }
            }
            // Charts are reached through each worksheet's drawing part; parts created above for
            // pictures hold no charts and add nothing.
            var drawings = _documentWrapper.BaseDocument.WorkbookPart.GetPartsOfType<WorksheetPart>()
                .Select(x => x.DrawingsPart)
                .Where(part => part != null);

            foreach (var text in drawings.SelectMany(x => x.ChartParts.SelectMany(part => part.ChartSpace.Descendants<Text>())))
            {   
                var startText = text.Text;
                var tagList = GetTagValues(startText);
                // Chart text is set as plain text, so values are not escaped here. Each value was
                // formatted by GetTagValues and is turned to text by ToString.
                text.Text = tagList.Aggregate(startText, (s, tag) => s.Replace(tag.Key, tag.Value.ToString()));
            }
        }

        /// <summary>
        /// The TagsHelper patterns split each full tag match into a name and an optional formatting
        /// part; that part loses its first character before it is used as a numeric format. Tags
        /// whose name is not in _prepareTagAndValue are left out, so their text stays in the
        /// document. _prepareTagAndValue must already be built when this runs.
        /// </summary>
        private Dictionary<string,object> GetTagValues ( String inputString)
        {
            var repText = TagsHelper.TagFull.Matches(inputString).Cast<Match>();
            var resultDictionary = new Dictionary<string, object>();
            foreach (var match in repText)
            {
                var tagFull = match.Value;

                var tagName = TagsHelper.TagNameFull.Match(tagFull).Value;
                var format = TagsHelper.TagFormatting.Match(tagFull).Value;

                if (_prepareTagAndValue.ContainsKey(tagName))
                {
                    var value = _prepareTagAndValue[tagName];

                    if (!string.IsNullOrEmpty(format))
                    {
                        format = format.Substring(1);
                        value = SetFormat(format, value);
                    }

                    // The same tag may stand twice in one string; it is replaced everywhere.
                    resultDictionary[tagFull] = value;
                }
            }
            return resultDictionary;
        }

        #endregion
        #endregion
    }
}
