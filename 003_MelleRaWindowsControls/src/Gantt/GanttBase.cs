/*
 * Provides event argument types for activity time changes and cancellable activity actions,
 * options for filtering activities, and a paginator that turns a Gantt control into a
 * FixedDocument for printing. The paginator does all its work in its constructor: it sets
 * IsPrinting, lets PreparePrint reshape the control for the chosen PrintOptions value and pick the
 * element to print, then slices that element into page-sized tiles. Sizes and chart state saved
 * during PreparePrint are only written back in Dispose, so the control keeps its printing layout
 * and IsPrinting stays true until Dispose is called.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using MelleRa.Windows.Controls.Gantt.Model;


namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Used to specify type of activity time changes in ActivityTimesChanged Event
    /// </summary>
    public class ActivityTimeChangedEventArgs : System.EventArgs
    { 
            /// <summary>
            /// Gets the activity that has changed
            /// </summary>
            public IActivity Activity { get; private set; }
            /// <summary>
            /// The type of activity change
            /// </summary>
            public ActivityTimeChangeType Type { get; private set; }
            /// <summary>
            /// The time specified by user
            /// </summary>
            public System.DateTime UserSpecifiedTime { get; private set; }
            /// <summary>
            /// Initialises a new instance of ActivityTimeChangedEventArgs
            /// </summary>
            /// <param name="activity">The activity being changed</param>
            /// <param name="type">The type of activity change</param>
            /// <param name="setTime">The time specified by user</param>
            public ActivityTimeChangedEventArgs(IActivity activity, ActivityTimeChangeType type, System.DateTime setTime)
            {
                this.Activity = activity;
                this.Type = type;
                this.UserSpecifiedTime = setTime;
            }
    }
    /// <summary>
    /// Pairs an activity with the Cancel flag inherited from CancelEventArgs, which a handler can
    /// set.
    /// </summary>
    public class CancellableActivityEventArgs : System.ComponentModel.CancelEventArgs
    {
        public IActivity Activity { get; private set; }

        public CancellableActivityEventArgs(IActivity act)
        { 
            Activity = act; 
         }
    }

    /// <summary>
    /// Describes options to be used when filtering activities
    /// </summary>
    public class FilterOptions
    { 
        /// <summary>
        /// Indicates whether summary tasks should always be kept in the filtered activities, 
        /// default is false
        /// </summary>
        public bool AlwaysShowSummaryTask { get; set; }

        /// <summary>
        /// Initialises an instance with AlwaysShowSummaryTask false
        /// </summary>
        public FilterOptions(){
                AlwaysShowSummaryTask = false;
            }
    }

    /// <summary>
    /// Builds a paged FixedDocument from a GanttBase and restores the control's layout when
    /// disposed.
    /// </summary>
    public class GanttPaginatorProvider : System.IDisposable
    {
            #region Fields

            private PrintOptions printOptions;

            private Size _pageSize;
            private Size _visibleSize;
            private Size _leftTopMargin;

            private GanttBase ganttBase;

            /// <summary>
            /// Stays null for WYSIWYG; Dispose restores chart and table state only when it was
            /// captured.
            /// </summary>
            private GanttPrintVisuals.OriginalState originalState = null;

            /// <summary>
            /// Page counts handed to DeterminePrintingScale; the shorter constructor passes 0 for
            /// both.
            /// </summary>
            private uint _fitGanttWidthInXPages;
            private uint _fitGanttHeightInYPages;

            #endregion Fields

            #region Properties

            private GanttBase Gantt
            {
                get { return this.ganttBase; }
            }

            #endregion Properties

            #region Constructors

            /// <summary>
            /// Same as the full constructor with both fit-page counts set to 0.
            /// </summary>
            public GanttPaginatorProvider(GanttBase ganttBase, PrintOptions printOptions, Size totalPageSize, Size printableAreaSize, Size leftTopMargins)
                : this(ganttBase, printOptions, totalPageSize, printableAreaSize, leftTopMargins, 0, 0)
            { }
            /// <summary>
            /// Height, width and chart width captured in PreparePrint; Dispose writes them back
            /// only when resetGridSize or resetChartWidth was set, which happens in Full and Full2,
            /// and only Full sets resetChartWidth.
            /// </summary>
            double gheight = 0;
            double gwidth = 0;
            double gcwidth  = 0.0;
            bool resetGridSize = false;
            private bool resetChartWidth;
            public GanttPaginatorProvider(GanttBase ganttBase, PrintOptions printOptions, Size totalPageSize, Size printableAreaSize, Size leftTopMargins,
                uint fitGanttWidthInXPages, uint fitGanttHeightInYPages)
            {
                this.ganttBase = ganttBase;
                this.printOptions = printOptions;


                this._leftTopMargin = leftTopMargins;

                this._pageSize = totalPageSize;
                this._visibleSize = printableAreaSize;

                this._fitGanttHeightInYPages = fitGanttHeightInYPages;
                this._fitGanttWidthInXPages = fitGanttWidthInXPages;



                // Only Dispose sets IsPrinting back to false.
                Gantt.IsPrinting = true;
                FrameworkElement toPrint = PreparePrint();


                // The margin Size is read as a pair of offsets: Width is the left margin and
                // Height the top margin of every page.
                FixedDocument = GetFixedDocument(toPrint, _pageSize, _visibleSize, _leftTopMargin.Width, _leftTopMargin.Height);

            }

           

            /// <summary>
            /// Saves the current sizes, raises OnBeforePrint, then changes the control according to
            /// printOptions and returns the element to be tiled.
            /// </summary>
            private FrameworkElement PreparePrint()
            {
                this.gheight = ganttBase.Height;
                this.gwidth = ganttBase.Width;
                this.gcwidth = ganttBase.GanttChart.Width;

                this.resetGridSize = false;
                PrintEventArgs printArgs = new PrintEventArgs();
                ganttBase.OnBeforePrint(printArgs);
                if ((this.Gantt.UseChartVirtualization)
                    && (printOptions != PrintOptions.WYSIWYG))
                {
                    Gantt.RefreshDisplayIndexOfTableChildrenDirect();
                }

                FrameworkElement toPrint = null;
                switch (printOptions)
                {
                    case PrintOptions.WYSIWYG:
                        {
                            // WYSIWYG prints the control exactly as shown and saves no state to
                            // restore.
                            toPrint = ganttBase;
                            break;
                        }
                    case PrintOptions.Chart:
                        {
                            originalState = Gantt.PrepareChartForPrinting(null, true);
                            toPrint = ganttBase.GanttChart.TopContainerGrid;
                            break;
                        }
                    case PrintOptions.VisibleChart:
                        {
                            // VisibleChart creates its own OriginalState and fills in ResizeToFit
                            // and AnchorTime, which Dispose uses to undo the switch to
                            // ResizeToFit.
                            originalState = new GanttPrintVisuals.OriginalState();
                            originalState.ResizeToFit = ganttBase.GanttChart.ResizeToFit;
                            // VisualStartTime is read before ResizeToFit changes and is then
                            // written as AnchorTime, so the printed chart is anchored at the start
                            // time that was visible before printing.
                            var tmpTime = ganttBase.GanttChart.VisualStartTime;
                            originalState.AnchorTime = ganttBase.GanttChart.AnchorTime;

                            if (!ganttBase.GanttChart.ResizeToFit)
                            {
                                //this way, the Gantt chart will always print with none cut off.
                                ganttBase.GanttChart.ResizeToFit = true;
                                ganttBase.GanttChart.AnchorTime = tmpTime;
                            }

                            Gantt.PrepareChartForPrinting(originalState, false);
                            toPrint = ganttBase.GanttChart.TopContainerGrid;
                            break;
                        }
                    case PrintOptions.Grid:
                        {
                            originalState = GanttPrintVisuals.BeforePrintFullTable(null, this.Gantt);
                            toPrint = ganttBase.GetGanttTable().AsControl;
                            break;
                        }
                    case PrintOptions.Full:
                        {
                            // Full widens the chart to the ActualWidth of its top container grid,
                            // then runs UpdateLayout so the Actual sizes read below are current;
                            // for example, a 400 wide table and a 1200 wide chart give a control
                            // width of 400 + 10 + 1200 = 1610.
                            ganttBase.GanttChart.TopContainerGrid.VerticalAlignment = VerticalAlignment.Top;
                            originalState = Gantt.PrepareChartForPrinting(null, true);
                            GanttPrintVisuals.BeforePrintFullTable(originalState, this.Gantt);

                            ganttBase.GanttChart.Width = ganttBase.GanttChart.TopContainerGrid.ActualWidth;
                            ganttBase.GanttChart.UpdateLayout();
                            this.resetChartWidth = true;

                            toPrint = ganttBase.TopGridContainer;
                            ganttBase.Height = ganttBase.TopGridContainer.ActualHeight;
                            ganttBase.Width = ganttBase.GetGanttTable().AsControl.ActualWidth + 10 + ganttBase.GanttChart.ActualWidth;
                            ganttBase.UpdateLayout();
                            resetGridSize = true;

                            break;
                        }
                    // Full2 prepares the chart with false instead of true, leaves the chart width
                    // unchanged and sizes the control to TopGridContainer as it is.
                    case PrintOptions.Full2:
                        {
                            ganttBase.GanttChart.TopContainerGrid.VerticalAlignment = VerticalAlignment.Top;
                            originalState = Gantt.PrepareChartForPrinting(null, false);
                            GanttPrintVisuals.BeforePrintFullTable(originalState, this.Gantt);

                            toPrint = ganttBase.TopGridContainer;
                            ganttBase.Height = ganttBase.TopGridContainer.ActualHeight;
                            ganttBase.Width =  ganttBase.TopGridContainer.ActualWidth;
                            ganttBase.UpdateLayout();
                            resetGridSize = true;
                            break;
                        }

                }

                return toPrint;
            }

            #endregion

            /// <summary>
            /// Subclasses can override this to supply their own FixedDocument instance.
            /// </summary>
            protected virtual FixedDocument CreateFixedDocument()
            {
                return new FixedDocument();
            }



            #region Properties

            public FixedDocument FixedDocument { get; private set; }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                Gantt.IsPrinting = false;
              
                // Reset to Stretch for every option, including those that never set it to Top.
                ganttBase.GanttChart.TopContainerGrid.VerticalAlignment = VerticalAlignment.Stretch;

                if (this.resetGridSize)
                {
                    ganttBase.Height = gheight;
                    ganttBase.Width = gwidth;
                }
                if (this.resetChartWidth)
                    ganttBase.GanttChart.Width = this.gcwidth;

                if (originalState != null)
                {
                    // ResizeToFit is nullable; it is restored together with AnchorTime only when a
                    // value was recorded and it differs from the current setting.
                    if ((originalState.ResizeToFit != null) && (originalState.ResizeToFit != ganttBase.GanttChart.ResizeToFit))
                    {
                        ganttBase.GanttChart.ResizeToFit = (bool)originalState.ResizeToFit;
                        ganttBase.GanttChart.AnchorTime = originalState.AnchorTime;
                    }
                    GanttPrintVisuals.AfterPrint(originalState, this.Gantt);
                }
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Tiles toPrint into pages: each page shows a viewbox of visibleSize divided by factor
            /// in source units, so a factor below 1 packs more of the source onto each printable
            /// area.
            /// </summary>
            private FixedDocument GetFixedDocument(FrameworkElement toPrint, Size pageSize, Size visibleSize, double leftMargin, double topMargin)
            {
                FixedDocument doc = CreateFixedDocument();

               

                Size totalSize = new Size(toPrint.ActualWidth, toPrint.ActualHeight);

                double factor;

                factor = GanttPrintVisuals.DeterminePrintingScale(visibleSize.Width, visibleSize.Height, totalSize,this._fitGanttWidthInXPages,
                    this._fitGanttHeightInYPages, ganttBase.RowHeight,5);

                System.Windows.Media.Stretch stretch = System.Windows.Media.Stretch.None;
                // When scaling is needed, the element is rendered at its actual pixel size at 96
                // dpi, and the resulting bitmap is tiled with Uniform stretch in place of the live
                // visual.
                if (factor != 1.0)
                {
                    //scaling needed
                    //do this to avoid image blurs again for printing, this is needed rather than renders as images directly from FixedDocument
                    //likely a bug in .NET 3.0
                    
                   
                    System.Windows.Media.Imaging.RenderTargetBitmap bmp = 
                        new System.Windows.Media.Imaging.RenderTargetBitmap(
                        (int)toPrint.ActualWidth 
                        , (int)toPrint.ActualHeight 
                        , 96d
                        , 96d
                        , System.Windows.Media.PixelFormats.Pbgra32);

                    bmp.Render(toPrint);
                    toPrint = new System.Windows.Controls.Image() { Source = bmp };
                    stretch = System.Windows.Media.Stretch.Uniform;
                }

                // Pages run column by column, with every row of one column before the next column.
                // Example: a 2000 x 900 source, a 700 x 1000 printable area and a factor of 0.5
                // give 1400 x 2000 tiles, so x takes 0 and 1400 and y takes only 0, producing two
                // pages.
                for (double x = 0; x < totalSize.Width; x += visibleSize.Width / factor)
                {
                    
                    for (double y = 0; y < totalSize.Height; y += visibleSize.Height / factor)
                    {
                        System.Windows.Media.VisualBrush vBrush = new System.Windows.Media.VisualBrush(toPrint);

                        vBrush.Stretch = stretch;

                        vBrush.AlignmentX = System.Windows.Media.AlignmentX.Left;
                        vBrush.AlignmentY = System.Windows.Media.AlignmentY.Top;
                        // Absolute units let the Viewbox be given in the source element's own
                        // coordinates.
                        vBrush.ViewboxUnits = System.Windows.Media.BrushMappingMode.Absolute;
                        vBrush.TileMode = System.Windows.Media.TileMode.None;
                      

                        vBrush.Viewbox = new Rect(x, y, visibleSize.Width / factor, visibleSize.Height / factor);





                        PageContent pageContent = new PageContent();
                        FixedPage page = new FixedPage();
                        pageContent.Child = page;
                        doc.Pages.Add(pageContent);
                        page.Width = pageSize.Width;
                        page.Height = pageSize.Height;

                        // The canvas sits at the margins, is sized to the printable area and shows
                        // the tile through its background brush.
                        Canvas cv = new Canvas();
                        FixedPage.SetLeft(cv, leftMargin);
                        FixedPage.SetTop(cv, topMargin);
                        cv.Width = visibleSize.Width;
                        cv.Height = visibleSize.Height;
                        cv.Background = vBrush;

                        page.Children.Add(cv);
                    }
                }

                return doc;
            }

            #endregion
        }

    /// <summary>
    /// Selects what PreparePrint prints: the control as shown, the full chart, the visible chart,
    /// the table alone, or the chart and table together (Full widens the chart, Full2 does not).
    /// </summary>
    public enum PrintOptions { WYSIWYG, Full, Chart, VisibleChart, Grid, Full2 }


}
