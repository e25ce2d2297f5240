namespace WordOpenXmlPlugin
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;

    using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;

    /// <summary>
    /// Используется для работы с word-документом.
    /// </summary>
    public class DocumentWrapper : IDisposable
    {
        /// <summary>
        ///  Документ Word.
        /// </summary>
        private readonly WordprocessingDocument _baseDocument;

       /// <summary>
       /// Таблицы в документе.
       /// </summary>
        private List<TableWrapper> _tables = new List<TableWrapper>();

      /// <summary>
      /// Параграфы в документе.
      /// </summary>
        private List<Paragraph> _paragraphs = new List<Paragraph>();

      /// <summary>
      /// Инициализирует новый экземпляр класса <see cref="DocumentWrapper"/>.
      /// </summary>
      /// <param name="document">Документ, который будет загружен.</param>
      public DocumentWrapper(WordprocessingDocument document)
      {
        _baseDocument = document;
        // The tables and paragraphs are captured once; only direct children of the body are
        // included, and later changes to the body are not reflected in these lists.
        _tables = document.MainDocumentPart.Document.Body.Elements<Table>().Select(table => new TableWrapper(table)).ToList();
        _paragraphs = document.MainDocumentPart.Document.Body.Elements<Paragraph>().ToList();
      }

      /// <summary>
      /// Gets документ Word.
      /// </summary>
      public WordprocessingDocument BaseDocument
        {
            get
            {
                return _baseDocument;
            }
        }

    /// <summary>
    /// Gets параграфы в документе.
    /// </summary>
      public List<DocumentFormat.OpenXml.Wordprocessing.Paragraph> Paragraphs
      {
        get
        {
          return _paragraphs;
        }
      }

    /// <summary>
    /// Gets таблицы в документе.
    /// </summary>
      public List<TableWrapper> Tables
      {
        get
        {
          return _tables;
        }
      }

      /// <summary>
      /// Создает новый документ Word из шаблона.
      /// </summary>
      /// <param name="template">The template.</param>
      /// <param name="newDocumentFileName">The new document file name.</param>
      /// <exception cref="Exception">Ошибка при создании документа.</exception>
      public static void CreateFromTemplate(string template, string newDocumentFileName)
      {
        try
        {
          // An existing file at the destination is overwritten.
          File.Copy(template, newDocumentFileName, overwrite: true);
          var doc = WordprocessingDocument.Open(newDocumentFileName, isEditable: true);
          // Changing the type lets a .dotx template be saved as a normal .docx document.
          doc.ChangeDocumentType(WordprocessingDocumentType.Document);
          // The package has to be closed so the type change is written to the file before it is
          // used.
          doc.Close();
        }
        catch (Exception ex)
        {
          // Any copy or open failure is wrapped, and the original exception is kept as
          // InnerException.
          throw new Exception("Ошибка при создании документа.", ex);
        }
      }

      /// <summary>
    /// Освобождает ресурсы, используемые классом.
    /// </summary>
    public void Dispose()
    {
      // Disposing the wrapper also disposes the WordprocessingDocument it was given, so the caller
      // should not keep using it.
      _baseDocument.Dispose();
    }
  }
}
