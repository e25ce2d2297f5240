/*
 * Joins Word documents into one result file. The first document is copied to the result path. Each
 * later document is embedded whole as an altChunk part, and the chunks are inserted into the body
 * in the order of the paths.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Elvedex.Specificator.PluginBase;
using System.IO;
using System.Linq;

namespace WordOpenXmlPlugin
{
    [DocumentCombine(Extensions = "docx")]
    public class WordDocumentCombine : IDocumentCombine
    {
        public void Combine(string[] documentPaths, string resultFilePath)
        {
            // At least one path is needed, and File.Copy without overwrite fails when the result
            // file already exists.
            File.Copy(documentPaths.First(), resultFilePath);

            using (WordprocessingDocument w = WordprocessingDocument.Open(resultFilePath, true))
            {
                var body = w.MainDocumentPart.Document.Body;

                for (int i = 1; i < documentPaths.Length; i++)
                {
                    // The id comes from the document's position, so each part gets its own id;
                    // altChunk.Id links the body element to that part.
                    string id = "AltChunkId" + i;
                    AlternativeFormatImportPart formatPart = w.MainDocumentPart
                        .AddAlternativeFormatImportPart(
                        AlternativeFormatImportPartType.WordprocessingML, id);

                    // FileShare.ReadWrite allows reading a source file that another process holds
                    // open for writing.
                    using (FileStream stream = File.Open(documentPaths[i], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        formatPart.FeedData(stream);

                        AltChunk altChunk = new AltChunk();
                        altChunk.Id = id;
                        // Word merges altChunk content into the body when it opens the file; the
                        // file itself keeps the imported documents as separate parts. The body's
                        // final section properties stay last.
                        body.InsertBefore(altChunk, body.GetFirstChild<SectionProperties>());
                    }
                }
            }
        }
    }
}
