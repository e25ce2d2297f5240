using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Wordprocessing;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;


namespace WordOpenXmlPlugin
{
  using System.Drawing;

  using DocumentFormat.OpenXml;

  public class CellUtility
  {
    /// <summary>
    /// Walks the whole subtree depth-first and calls the action on matching descendants only, never
    /// on the element itself; a child's descendants are visited before the child.
    /// </summary>
    public static void ForEachChild<T>(
      DocumentFormat.OpenXml.OpenXmlElement element,
      Action<T> action)
      where T : OpenXmlElement
    {
      foreach (var child in element.ChildElements)
      {
        ForEachChild(child, action);
        if (child is T)
        {
          action((T)child);
        }
      }
    }
    /// <summary>
    /// Делает текст ячейки полужирным.
    /// </summary>
    /// <param name="cell">Ячейка.</param>
    public static void MakeBold(TableCell cell)
    {
      ApplyTextStyle(cell, new Bold());
    }

    /// <summary>
    /// Making the cell's paragraphs italic.
    /// </summary>
    /// <param name="cell">the aimed cell</param>
    public static void MakeItalic(TableCell cell)
    {
      ApplyTextStyle(cell, new Italic());
    }

    /// <summary>
    /// Делает выбранную ячейку подчеркнутой.
    /// </summary>
    /// <param name="cell">Ячейка.</param>
    public static void MakeUnderlined(TableCell cell)
    {
        var underline = new Underline
        {
            Val = new EnumValue<UnderlineValues>(UnderlineValues.Single)
        };
        ApplyTextStyle(cell, underline);
    }

    public static void ChangeFontSize(TableCell cell, int fontSize)
    {
      // Word stores font size in half-points, so 12 pt becomes the string "24".
      var hpmFonrSize = new StringValue((fontSize * 2).ToString());

      // The complex-script size is only updated where it already exists; it is never added.
      ForEachChild<FontSizeComplexScript>(
        cell,
        fsr =>
          {
            (fsr).Val = hpmFonrSize;
          });

      bool found = false;
      // An existing FontSize anywhere in the cell means no new ones are created, so runs without
      // one keep their old size.
      ForEachChild<FontSize>(
        cell,
        fs =>
          {
            found = true;
            (fs).Val = hpmFonrSize;
          });

      if (!found)
      {
        // With no FontSize in the cell, one is added to every RunProperties; runs lacking
        // RunProperties get nothing.
        ForEachChild<RunProperties>(
        cell,
        runProp =>
        {
          var fontSizeProp = runProp.GetFirstChild<FontSize>();
          if (fontSizeProp == null)
          {
            fontSizeProp = new FontSize() { Val = hpmFonrSize };
            runProp.AppendChild(fontSizeProp);
          }
          else
          {
            (fontSizeProp).Val = hpmFonrSize;
          }
        });
      }
    }

    /// <summary>
    /// Делает текст в ячейке полужирным, курсивом или подчеркнутым..
    /// </summary>
    /// <param name="cell">Ячейка таблицы.</param>
    /// <param name="textStyle">Определяет, какой стиль будет применяться к тексту ячейки. </param>
    public static void ApplyTextStyle(TableCell cell, OpenXmlLeafElement textStyle)
    {
      // Only runs and paragraph marks that already have properties are styled; a bare run is left
      // unchanged.
      ForEachParagraph(
        cell,
        paragraph =>
          {
            ForEachChild<ParagraphMarkRunProperties>(
              paragraph,
              markRun =>
                {
                  // A fresh clone is needed for each target because an element can have only one
                  // parent.
                  markRun.InsertAt((OpenXmlElement)textStyle.Clone(), 0);
                });

            ForEachChild<RunProperties>(
              paragraph,
              runProps =>
                {
                  runProps.InsertAt((OpenXmlElement)textStyle.Clone(), 0);
                });
          });
    }

        /// <summary>
        /// Устанавливает цвет текста ячейки.
        /// </summary>
        /// <param name="cell">Ячейка.</param>
        /// <param name="color">Цвет.</param>
        public static void SetTextColor(TableCell cell, Color color)
        {
            // Word takes the colour as six hex digits RRGGBB with no '#', e.g. (255, 128, 0)
            // becomes "FF8000"; alpha is dropped.
            var col = new DocumentFormat.OpenXml.Wordprocessing.Color
            {
                Val = string.Format(
                    "{0:X2}{1:X2}{2:X2}",
                    color.R,
                    color.G,
                    color.B)
            };

            ApplyTextStyle(cell, col);
        }

        /// <summary>
        /// Задает выравнивание текста в ячейке.
        /// </summary>
        /// <param name="cell">Ячейка таблицы.</param>
        /// <param name="justificationValue">Выравнивание</param>
        public static void SetAllign(TableCell cell, JustificationValues justificationValue)
        {
            var jastification = new Justification
            {
                Val = justificationValue
            };
            // A paragraph without ParagraphProperties gets them first.
            ForEachParagraph(
                cell,
                paragraph =>
                {
                    var parProp = paragraph.GetFirstChild<ParagraphProperties>();
                    (parProp ?? paragraph.PrependChild(new ParagraphProperties())).InsertAt((Justification)jastification.Clone(), 0);
                });
        }

        /// <summary>
        /// Возвращает текст из ячейки таблицы.
        /// </summary>
        /// <param name="cell">Ячейка таблицы.</param>
        /// <returns>Текст ячейки.</returns>
        public static string GetText(TableCell cell)
        {
            return cell.InnerText;
        }

    /// <summary>
    /// Заменяет в тексте ячейки таблицы старую подстроку на новую
    /// </summary>
    /// <param name="cell">Ячейка таблицы.</param>
    /// <param name="oldText">подстрока, которую нужно поменять.</param>
    /// <param name="newText">требуемая подстрока.</param>
    public static void ReplaceText(TableCell cell, string oldText, string newText)
    {
        ForEachParagraph(cell, x =>
            {
                ReplaceTextInParagraph(x, oldText, newText);
            });
    }

        /// <summary>
        /// Применяет действие к каждому параграфу в ячейке.
        /// </summary>
        /// <param name="cell">Ячейка.</param>
        /// <param name="action">Действие.</param>
        public static void ForEachParagraph(TableCell cell, Action<Paragraph> action)
        {
            // Only direct child paragraphs are visited, so paragraphs inside nested tables in the
            // cell are skipped.
            var paragraphs = cell.Elements<Paragraph>();
            foreach (Paragraph paragraph in paragraphs)
            {
                action(paragraph);
            }
        }

    /// <summary>
    /// Заменяет в параграфе таблицы старую подстроку на новую
    /// </summary>
    /// <param name="paragraph"> параграф для замены</param>
    /// <param name="oldText">подстрока, которую нужно поменять.</param>
    /// <param name="newText">требуемая подстрока.</param>
    public static void ReplaceTextInParagraph(Paragraph paragraph, string oldText, string newText)
    {
        // save the old text
        string text = paragraph.InnerText;

        // save the old run property
        RunProperties oldRunProperties = null;
        // Every direct Run is removed, and only the first run's properties are kept, so mixed
        // formatting in the paragraph becomes uniform.
        Run runTobeDeleted;
        while ((runTobeDeleted = paragraph.GetFirstChild<Run>()) != null)
        {
            // record the RunProperies first, only paragraph's first RunPropery
            if (oldRunProperties == null)
              oldRunProperties = runTobeDeleted.GetFirstChild<RunProperties>();

            // delete the old run
            runTobeDeleted.Remove();
        }
        // Text inside hyperlinks, content controls, fields and other wrappers is part of the
        // paragraph text rebuilt below, so those wrappers go too.
        foreach (var wrapper in paragraph.ChildElements.Where(e => !(e is ParagraphProperties) && e.InnerText.Length > 0).ToList())
            wrapper.Remove();

        // With an empty or null oldText the whole paragraph text is replaced by newText.
        string finalText = string.IsNullOrEmpty(oldText) ? newText : text.Replace(oldText, newText);
        // Each '\n' in the result becomes its own run, ended by a Break inside it, so line breaks
        // show up in Word.
        string[] lines = finalText.Split('\n');

        for (int i = 0; i < lines.Length; i++)
        {
          // generate the new Run; spaces at the ends of its text are kept
            var newRun = new Run(new Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve });
            if (oldRunProperties != null)
            newRun.RunProperties = (RunProperties)oldRunProperties.CloneNode(true);

            paragraph.Append(newRun);

            if (i < lines.Length - 1)
            {
                newRun.Append(new Break());
            }
        }
    }
    }
}
