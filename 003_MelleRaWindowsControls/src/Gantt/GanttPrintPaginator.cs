/*
 * Feeds a Gantt chart to WPF printing: a GanttPrintVisuals instance built in the constructor
 * renders each requested page at the current page size, and also reports how many pages have been
 * rendered and whether the last one is done.
 */
using System.Windows.Documents;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt
{
    public class GanttPrintPaginator : DocumentPaginator
    {
        private GanttPrintVisuals ganttVisuals;
        private Size pSize;
        public GanttPrintPaginator(GanttBase gantt, PrintOptions printOptions, Size pageSize)
            : this( gantt, printOptions, pageSize, 0, 0)
        { }
        
        /// <summary>
        /// printX and printY pass straight to GanttPrintVisuals; the shorter constructor uses 0 for
        /// both.
        /// </summary>
        public GanttPrintPaginator(GanttBase gantt, PrintOptions printOptions, Size pageSize, uint printX, uint printY)
        {
            PageSize = pageSize;
            ganttVisuals = new GanttPrintVisuals(gantt, printOptions, pageSize, printX, printY);
        }

        public override System.Windows.Documents.DocumentPage GetPage(int pageNumber)
        {
            // PageSize is read at each call, so a size set after construction reaches pages
            // rendered afterwards.
            return new DocumentPage(ganttVisuals.GetVisual(pageNumber, PageSize.Width, PageSize.Height));
         }

        public override bool IsPageCountValid
        {
            get
            {
                // Until the last page has been rendered, PageCount only counts the pages produced
                // so far.
                return ganttVisuals.IsLastPagePrinted;
            }
        }

        public override int PageCount
        {
            get
            {
                return ganttVisuals.CurrentPrintedPage;
            }
        }

        public override Size PageSize
        {
            get
            {
                return pSize;
            }
            set
            {
                pSize = value;
            }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return null; }
        }

        public override void ComputePageCount()
        {
            base.ComputePageCount();
        }

        protected override void OnGetPageCompleted(GetPageCompletedEventArgs e)
        {
            base.OnGetPageCompleted(e);
        }
    }
}
