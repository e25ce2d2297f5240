/*
 * Turns a Gantt control into a series of printable page visuals. The constructor stores the
 * options and marks the Gantt as printing. The first GetVisual call runs PreparePrint, which
 * captures the table, the chart, both side by side, or the whole control as bitmaps in a
 * containing canvas, works out a zoom scale from the fit-to-pages counts, and counts the pages.
 * Each later GetVisual call shifts that content by a stored X/Y offset, moving across first and
 * then down, with vertical breaks snapped to row boundaries and a white strip hiding the cut row.
 * Layout changes made for capture are kept in an OriginalState and undone after the last page or
 * on Dispose.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Collections.Generic;
    using System.Windows.Media.Effects;
    using System.Windows.Input.StylusPlugIns;
    using System.Windows.Automation.Peers;
    using System.Windows.Threading;

    using System.Windows.Markup;
    using System.Windows.Ink;
    using System.Windows.Baml2006;


    public class GanttPrintVisuals : IDisposable
    {
        #region LineBreaksEnforcer class

        /// <summary>
        /// Keeps vertical page breaks on row boundaries. It stores the unscaled header and row
        /// heights and multiplies them by Scale on read, so setting Scale after a zoom-out moves
        /// the breaks to match the scaled content.
        /// </summary>
        private class LineBreaksEnforcer
        {
            private double headerHeight;
            private double rowHeight;

            double HeaderHeight
            {
                get
                {
                    return this.headerHeight * this.Scale;
                }
            }

            double RowHeight
            {
                get
                {
                    return this.rowHeight * this.Scale;
                }
            }

            /// <summary>
            /// One white canvas is reused on every page, so it must be removed with
            /// ClearWhiteOutCanvas before it is inserted again. A WPF element can only be a child
            /// of one panel once.
            /// </summary>
            Canvas _whiteOutCanvas;

            public double Scale { get; set; }

            public LineBreaksEnforcer(double headerHeight, double rowHeight)
            {
                this.headerHeight = headerHeight;
                this.rowHeight = rowHeight;
                this.Scale = 1.0;

                _whiteOutCanvas = new Canvas();
                _whiteOutCanvas.Background = new SolidColorBrush(Colors.White);
                // Z-index 10 draws the strip above the captured content, which sits at the default
                // z-index, so it hides the rows beneath it.
                Panel.SetZIndex(_whiteOutCanvas, 10);
            }

            public void ClearWhiteOutCanvas(Canvas printingCanvas)
            {
                printingCanvas.Children.Remove(_whiteOutCanvas);
            }

            /// <summary>
            /// Covers a strip one scaled row tall, starting at yLocation, across the full print
            /// width. This blanks the row that the page's bottom edge would otherwise cut through.
            /// </summary>
            public void InsertWhiteOutCanvas(double yLocation, double printWidth, Canvas printingCanvas)
            {
                _whiteOutCanvas.Width = printWidth;
                Canvas.SetTop(_whiteOutCanvas, yLocation);
                _whiteOutCanvas.Height = rowHeight * Scale;

                printingCanvas.Children.Add(_whiteOutCanvas);
            }

            /// <summary>
            /// Worked example at Scale 1 with a header of 30 and rows of 20: a break at 1000 gives
            /// floor(970 / 20) = 48 rows, so it returns 30 + 960 = 990. A break above the header
            /// end gives a negative row count, so 20 returns 10.
            /// </summary>
            public double AdjustPageBreak(double yPageBreak)
            {
                // how many whole rows fit above the page break
                int rowsOffset = (int)Math.Floor(((yPageBreak - HeaderHeight) / RowHeight));

                return HeaderHeight + rowsOffset * RowHeight;
            }
        }
        #endregion

        /// <summary>
        /// The size of the content in containingCanvas, after any zoom scale has been applied.
        /// GetVisual and SetPageCount page through this area.
        /// </summary>
        private Size desiredSize;
        private LineBreaksEnforcer _lineBreaksEnforcer;
        /// <summary>
        /// Zero means no fit constraint in that direction. DeterminePrintingScale only changes the
        /// scale when at least one of these counts is non-zero.
        /// </summary>
        private uint _fitGanttWidthInXPages;
        private uint _fitGanttHeightInYPages;
        #region PrintOptions PrintOptions
        public PrintOptions PrintOptions { get; set; }
        #endregion

        private bool IsInit { get; set; }
        private GanttBase Gantt { get; set; }

        #region PageSizeProperty
        /// <summary>
        /// Gets or sets a value indicating the size of the page to be printed.
        /// </summary>
        public Size PageSize { get; set; }
        #endregion

        /// <summary>
        /// Passes zero for both fit counts, so the scale stays 1.0 and content prints at screen
        /// size.
        /// </summary>
        public GanttPrintVisuals(GanttBase gantt, PrintOptions printOptions, Size pageSize) : this(gantt, printOptions, pageSize, 0, 0) { }

        public GanttPrintVisuals(GanttBase gantt, PrintOptions printOptions, Size pageSize,
            uint fitGanttWidthInXPages, uint fitGanttHeightInYPages)
        {
            PageCount = 0;
            CurrentPrintedPage = 0;
            this.MaxZoomOutLevel = 5.0;
            this.PrintOptions = printOptions;
            this.Gantt = gantt;
            // Stays true until AfterPrintMethod runs, after the last page or on Dispose.
            this.Gantt.IsPrinting = true;
            this.PageSize = pageSize;
            IsInit = false;
            _fitGanttWidthInXPages = fitGanttWidthInXPages;
            _fitGanttHeightInYPages = fitGanttHeightInYPages;
        }

        /// <summary>
        /// Builds containingCanvas and desiredSize for the chosen PrintOptions. GetVisual only
        /// calls it while IsInit is false, so the before-print event and the capture happen once
        /// per instance.
        /// </summary>
        private void PreparePrint()
        {
            if(!IsInit)
            {
                var eventArgs = new PrintEventArgs(this);
                Gantt.OnBeforePrint(eventArgs);
            }

            IsInit = true;

            // Created here rather than in the constructor, so it reads the header and row heights
            // as the Gantt has them at print time. CalculatedZoomOutLevel can only be read after
            // this point.
            _lineBreaksEnforcer = new LineBreaksEnforcer(this.Gantt.ComputedGridHeaderHeight, this.Gantt.RowHeight);

            PrintOptions printOption = this.PrintOptions;
            // Refreshes the table's display indexes for the non-WYSIWYG options while chart
            // virtualization is on; WYSIWYG only captures the control as it stands.
            if (Gantt.UseChartVirtualization && printOption != PrintOptions.WYSIWYG)
            {
                Gantt.RefreshDisplayIndexOfTableChildrenDirect();
            }

            double printableWidth = PageSize.Width;
            double printableHeight = PageSize.Height;

            switch (printOption)
            {
                // These four options each produce a single component, and the print helpers store
                // it directly in containingCanvas and desiredSize. The shared code below then
                // rescales that one component.
                case PrintOptions.WYSIWYG:
                case PrintOptions.Chart:
                case PrintOptions.VisibleChart:
                case PrintOptions.Grid:
                    {
                        if (printOption == PrintOptions.WYSIWYG)
                        {
                            PrintWysiwyg();
                        }
                        else if (printOption == PrintOptions.Chart)
                        {
                            Canvas chartComponent = null;
                            // The desired-size ref output is not needed here. With print set to
                            // true, the helper writes containingCanvas and desiredSize itself.
                            Size NULL = Size.Empty;
                            // Chart passes full = true to capture the whole chart; VisibleChart
                            // below passes false to capture only the part shown in the scroll
                            // viewer.
                            PrintChart(true, null,
                                ref chartComponent, ref NULL, true, Gantt.GanttChart.ActualWidth);
                        }
                        else if (printOption == PrintOptions.VisibleChart)
                        {
                            Canvas chartComponent = null;
                            Size NULL = Size.Empty;
                            PrintChart(true, null,
                                ref chartComponent, ref NULL, false, Gantt.GanttChart.ActualWidth);
                        }
                        else if (printOption == PrintOptions.Grid)
                        {
                            Canvas gridComponent = null;
                            Size NULL = Size.Empty;
                            PrintFullTable(true, ref gridComponent, ref NULL, null);
                        }

                        // test for zoom out
                        double scale = DeterminePrintingScale(printableWidth, printableHeight,
                            desiredSize, _fitGanttWidthInXPages, _fitGanttHeightInYPages, Gantt.RowHeight,
                            MaxZoomOutLevel);
                        _lineBreaksEnforcer.Scale = scale;
                        // When the scale is not 1.0, the current content is rendered again into a
                        // bitmap at the scaled size and becomes the new single child. GetVisual
                        // always moves Children[0], so the content must stay one element.
                        if (scale != 1.0)
                        {
                            desiredSize = new Size(desiredSize.Width * scale, desiredSize.Height * scale);

                            Canvas canvas = new Canvas { Width = desiredSize.Width, Height = desiredSize.Height };
                            BitmapSource bs = CanvasCapture(containingCanvas, new Size((int)Math.Ceiling(desiredSize.Width), (int)Math.Ceiling(desiredSize.Height)), new ScaleTransform { ScaleX = scale, ScaleY = scale });
                            Gantt.AppendAsImageToCanvas(canvas, bs, 0, 0);

                            IsLastPagePrinted = false;
                            containingCanvas = new Canvas();
                            containingCanvas.Children.Add(canvas);
                            containingCanvas.Measure(desiredSize);
                            containingCanvas.Arrange(new Rect(desiredSize));
                        }
                    }
                    break;
                // Full places the table on the left and the whole chart on the right. Full2 does
                // the same but limits the chart to its on-screen width.
                case PrintOptions.Full:
                case PrintOptions.Full2:
                    {
                        double chartWidth = Gantt.GanttChart.ActualWidth;
                        // One OriginalState is passed to the chart step and then to the table
                        // step, so it ends up holding both sets of chart and table changes for
                        // AfterPrint to undo.
                        OriginalState originalState = new OriginalState();

                        Size gridChartSize = Size.Empty;
                        Canvas canvasChart = null;
                        PrintChart(false, originalState,
                            ref canvasChart, ref gridChartSize, (printOption == PrintOptions.Full), chartWidth);

                        Size chartDesiredSize;
                        chartDesiredSize = Gantt.GanttChart.TopContainerGrid.DesiredSize;
                        if (printOption == PrintOptions.Full2) chartDesiredSize = new Size(chartWidth, chartDesiredSize.Height);

                        Canvas tableComponent = null;
                        Size tableDesiredSize = Size.Empty;
                        originalState = PrintFullTable(false, ref tableComponent, ref tableDesiredSize,
                            originalState);

                        Canvas[] canvases = new Canvas[] { tableComponent, canvasChart };
                        // The table's DesiredSize is read from the control, because PrintFullTable
                        // fills tableDesiredSize only when print is true.
                        Size[] sizes = new Size[] { Gantt.GetGanttTable().AsControl.DesiredSize, chartDesiredSize };
                        endPrintTag = originalState;

                        double marginBetweenPanels = 5;
                        // This local holds the unscaled combined size and hides the field of the
                        // same name. The field is set to the scaled size further down.
                        Size desiredSize = Size.Empty;

                        Canvas canvasFull = null;

                        // Worked example: a table of 400x600 and a chart of 900x500 give 400 + 900
                        // + 5 = 1305 wide and the taller height, 600.
                        desiredSize = new Size(sizes[0].Width + sizes[1].Width + marginBetweenPanels,
                                                    sizes[0].Height > sizes[1].Height ? sizes[0].Height : sizes[1].Height);

                        // test for zoom out
                        double scale = DeterminePrintingScale(printableWidth, printableHeight,
                            desiredSize, _fitGanttWidthInXPages, _fitGanttHeightInYPages, Gantt.RowHeight,
                            MaxZoomOutLevel);
                        _lineBreaksEnforcer.Scale = scale;

                        canvasFull = new Canvas { Width = desiredSize.Width * scale, Height = desiredSize.Height * scale };

                        BitmapSource bs = CanvasCapture(canvases[0], new Size((int)Math.Ceiling(sizes[0].Width * scale), (int)Math.Ceiling(sizes[0].Height * scale)), new ScaleTransform { ScaleX = scale, ScaleY = scale });
                        double leftMargin = 0;
                        double topMargin = 0;
                        Gantt.AppendAsImageToCanvas(canvasFull, bs, leftMargin, topMargin);

                        // The chart bitmap starts after the scaled table width plus the scaled
                        // 5-unit gap. At scale 0.5 with the 400-wide table, that is (400 + 5) *
                        // 0.5 = 202.5.
                        leftMargin += (sizes[0].Width + marginBetweenPanels) * scale;
                        bs = CanvasCapture(canvases[1], new Size((int)Math.Ceiling(sizes[1].Width * scale), (int)Math.Ceiling(sizes[1].Height * scale)), new ScaleTransform { ScaleX = scale, ScaleY = scale });
                        Gantt.AppendAsImageToCanvas(canvasFull, bs, leftMargin, topMargin);

                        IsLastPagePrinted = false;

                        this.desiredSize = new Size(desiredSize.Width * scale, desiredSize.Height * scale);

                        canvasFull.Measure(this.desiredSize);
                        canvasFull.Arrange(new Rect(this.desiredSize));

                        containingCanvas = new Canvas();
                        containingCanvas.Children.Add(canvasFull);

                        containingCanvas.Measure(this.desiredSize);
                        containingCanvas.Arrange(new Rect(this.desiredSize));

                    }
                    break;
            }
        }

        /// <summary>
        /// Without fit counts it returns 1.0. With counts it fits the content into that many pages,
        /// then shrinks slightly so that one extra row per page still fits, since each page break
        /// can lose up to a row. The result is capped at maxZoomLevel.
        /// </summary>
        internal static double DeterminePrintingScale(
            double printableWidth, double printableHeight,
            Size totalDesiredSize,
            uint fitInXPages, uint fitInYPages, double rowHeight,
            double maxZoomLevel)
        {
            double resultantScale = 1.0;

            if (fitInXPages > 0 || fitInYPages != 0)
            {
                // This branch is taken when both counts are set.
                if (fitInYPages != 0 && fitInXPages != 0)
                {
                    // With both counts, each axis gets its own ratio and the smaller one wins.
                    // Pages 800x1000 with 2 across and 2 down, for 2000x3000 content, give xScale
                    // 0.8 and yScale about 0.67, so the scale is 0.67.
                    double xScale = printableWidth * fitInXPages / totalDesiredSize.Width;
                    double yScale = printableHeight * fitInYPages / totalDesiredSize.Height;
                    // take the smaller of the two to ensure that both fit
                    resultantScale = xScale < yScale ? xScale : yScale;
                }
                else
                {
                    // only one parameter is set.
                    if (fitInXPages != 0)
                    {
                        resultantScale = printableWidth * fitInXPages / totalDesiredSize.Width;
                    }
                    else if (fitInYPages != 0)
                    {
                        double availableHeight = printableHeight * fitInYPages;
                        resultantScale = availableHeight / totalDesiredSize.Height;
                    }
                }
                // test to see whether the page scales in y enough to fit an additional row
                double roughPageCount = totalDesiredSize.Height / printableHeight;
                roughPageCount *= resultantScale;
                roughPageCount = Math.Ceiling(roughPageCount);

                double totalHeightRequired = totalDesiredSize.Height + roughPageCount * rowHeight;
                resultantScale = resultantScale * totalDesiredSize.Height / totalHeightRequired;
            }
            // The setter keeps MaxZoomOutLevel at 1.0 or more, so the unconstrained 1.0 is never
            // lowered by this cap.
            if (resultantScale > maxZoomLevel) resultantScale = maxZoomLevel;

            return resultantScale;
        }

        /// <summary>
        /// Captures the whole Gantt control exactly as drawn at 96 DPI. The page area comes from
        /// the control's actual size, not its desired size.
        /// </summary>
        private void PrintWysiwyg()
        {
            UIElement target = Gantt;
            BitmapSource bmp = CaptureScreen(target, 96, 96);
            Image img = new Image();
            img.Source = bmp;
            Canvas containingCanvas = new Canvas();
            containingCanvas.Children.Add(img);
            containingCanvas.Measure(PageSize);
            containingCanvas.Arrange(new Rect(PageSize));
            this.containingCanvas = containingCanvas;
            this.desiredSize = new Size(Gantt.ActualWidth, Gantt.ActualHeight);
        }

        // possible call modes: print; print & get endPrintTags; don't print & get original state

        private OriginalState PrintChart(bool print, OriginalState state, ref Canvas canvasOut, ref Size calculatedDesiredSize,
            bool full, double chartWidth)
        {
            // PrepareChartForPrinting is given full so it can set the chart up for a whole or
            // visible-only capture. It returns the state that AfterPrint later restores.
            Grid chartComponent = Gantt.GanttChart.TopContainerGrid;
            OriginalState originalState = Gantt.PrepareChartForPrinting(state, full);
            Size gridChartSize = chartComponent.DesiredSize;
            // change to bitmap
            BitmapSource bmp = (chartComponent.DesiredSize.Height < PageSize.Height) ? CaptureScreen(chartComponent, 96, 96, 0, double.NaN) : CaptureScreen(chartComponent, 96, 96);

            Canvas canvas = new Canvas();
            canvas.Children.Clear();

            if (full)
            {
                Image image = new Image();
                image.Source = bmp;
                canvas.Children.Add(image);
            }
            else
            {
                // The scroll position is used to line the captured full chart up with the part
                // currently on screen.
                double horzOffset = Gantt.GanttChart.ScrollViewerElement.HorizontalOffset;

                // extract the visible part
                Canvas canvasExtractVisiblePart = new Canvas();
                // The full-chart bitmap is placed at -horzOffset and given width horzOffset +
                // chartWidth with no stretching. The capture that follows keeps only chartWidth of
                // it.
                AppendAsImageToCanvas(canvasExtractVisiblePart, bmp, -horzOffset);
                ((Image)canvasExtractVisiblePart.Children[0]).Stretch = Stretch.None;
                ((Image)canvasExtractVisiblePart.Children[0]).Width = horzOffset + chartWidth;
                // The reported size becomes the visible chart width at full height, so paging and
                // scaling work on the cropped area.
                gridChartSize = new Size(chartWidth, gridChartSize.Height);
                canvasExtractVisiblePart.Measure(gridChartSize);
                canvasExtractVisiblePart.Arrange(new Rect(gridChartSize));
                BitmapSource bmp2 = CaptureScreen(canvasExtractVisiblePart, 96, 96, horzOffset, chartWidth);

                Image image = new Image();
                image.Source = bmp2;
                image.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                canvas.Children.Add(image);
            }

            canvas.Measure(PageSize);
            canvas.Arrange(new Rect(PageSize));

            // When print is false, only the ref outputs and the returned state are set, for the
            // Full options that combine the chart with the table.
            if (print)
            {
                endPrintTag = originalState;
                this.containingCanvas = canvas;
                this.desiredSize = gridChartSize;
                this.IsLastPagePrinted = false;
            }
            calculatedDesiredSize = gridChartSize;
            canvasOut = canvas;
            return originalState;
        }

        /// <summary>
        /// Adds the bitmap as an image at the given left position and updates the layout right
        /// away, so the image is measured before the capture that follows.
        /// </summary>
        private void AppendAsImageToCanvas(Canvas canvas, BitmapSource bs, double canvasLeft)
        {
            Image image = new Image();
            image.Source = bs;

            canvas.Children.Add(image);
            Canvas.SetLeft(image, canvasLeft);
            canvas.UpdateLayout();
        }

        private OriginalState PrintFullTable(bool print, ref Canvas canvasOut, ref Size calculatedDesiredSize,
            OriginalState oState)
        {
            IGanttTableBase table = Gantt.GetGanttTable();
            // The table's layout is widened to its full size first, so the capture below includes
            // every row and column, not just the scrolled view.
            OriginalState originalState = BeforePrintFullTable(oState, Gantt);

            BitmapSource bmp = CaptureScreen(table.AsControl, 96, 96);

            Image image = new Image();
            image.Source = bmp;

            Canvas canvas = new Canvas();
            canvas.Children.Add(image);
            canvas.Measure(PageSize);
            canvas.Arrange(new Rect(PageSize));

            if (print)
            {
                calculatedDesiredSize = table.AsControl.DesiredSize;
                endPrintTag = originalState;
                this.containingCanvas = canvas;
                this.desiredSize = calculatedDesiredSize;
                this.IsLastPagePrinted = false;
            }
            canvasOut = canvas;
            return originalState;
        }

        /// <summary>
        /// Holds what printing changed on the Gantt, so AfterPrint can put it back. The IsPrinting
        /// flags tell AfterPrint which parts to restore.
        /// </summary>
        internal class OriginalState
        {
            public bool IsPrintingChart { get; set; }
            public bool IsPrintingVisibleChart { get; set; }
            public bool IsPrintingTable { get; set; }
            public GridLength GridRowHeight { get; set; }
            public GridLength GridColWidth { get; set; }
            public double RowHeaderWidth { get; set; }
            public double RowHeight { get; set; }
            public List<object> ColumnWidths { get; set; }
            public double ChartScrollPos { get; set; }
            public object HorzScrollBarVisibility { get; set; }
            public bool? ResizeToFit { get; set; }
            public DateTime AnchorTime { get; set; }

            public OriginalState()
            {
                ChartScrollPos = 0;
            }
        }

        /// <summary>
        /// The paging cursor, kept between GetVisual calls. The offsets mark the top-left corner of
        /// the next page in the content, and the totals are reloaded from desiredSize whenever they
        /// are zero.
        /// </summary>
        double offsetY = 0;
        double totalHeight = 0;
        double offsetX = 0;
        double totalWidth = 0;
        int curCanvasIndex = 0;

        /// <summary>
        /// Runs the same across-then-down walk as GetVisual, but on local variables, counting one
        /// page per step without changing the real cursor. Both maximum page dimensions mean a
        /// single page.
        /// </summary>
        private void SetPageCount(double printableWidth, double printableHeight)
        {
            int pageCount = 0;

            if (printableWidth == double.MaxValue && printableHeight == double.MaxValue)
            {
                PageCount = 1;
            }
            else
            {
                double totalHeight = 0;
                double totalWidth = 0;
                double offsetX = 0;
                double offsetY = 0;

                // These locals were just set to zero, so the totals always come from desiredSize
                // here.
                if (totalHeight == 0) totalHeight = desiredSize.Height;
                if (totalWidth == 0) totalWidth = desiredSize.Width;

                bool finished = false;
                while (!finished)
                {
                    finished = true;

                    offsetX += printableWidth;
                    if (offsetX < totalWidth)
                    {
                        finished = false;
                    }
                    else
                    {
                        offsetY += printableHeight;
                        // Snapping down to a row boundary makes each following page start at the
                        // row that was blanked on the page before, so the page count matches what
                        // GetVisual produces.
                        offsetY = _lineBreaksEnforcer.AdjustPageBreak(offsetY);

                        if (offsetY < totalHeight)
                        {
                            finished = false;
                            offsetX = 0;
                        }
                        else
                        {
                            offsetY = offsetX = 0;
                            totalWidth = totalHeight = 0;
                        }
                    }
                    ++pageCount;
                }
                PageCount = pageCount;
            }
        }

        /// <summary>
        /// Returns the same containingCanvas on every call, with its content moved to show the next
        /// page. Callers must ask for pages in order, since the cursor only moves forward and
        /// resets after the last page. The pageNumber argument is not read.
        /// </summary>
        public Visual GetVisual(int pageNumber, double printableWidth, double printableHeight)
        {
            if (!IsInit)
            {
                // An empty PageSize is replaced by the printable area from the first call, before
                // the capture uses it for layout.
                if (this.PageSize == Size.Empty) PageSize = new Size(printableWidth, printableHeight);
                PreparePrint();
                SetPageCount(printableWidth, printableHeight);
            }
            // Removes the white strip left by the previous page before this page decides whether
            // it needs one.
            _lineBreaksEnforcer.ClearWhiteOutCanvas(containingCanvas);

            CurrentPrintedPage += 1;

            IsLastPagePrinted = true;
            if (totalHeight == 0) totalHeight = desiredSize.Height;
            if (totalWidth == 0) totalWidth = desiredSize.Width;

            // break up the item
            UIElement child = containingCanvas.Children[0];
            Canvas.SetTop(child, -offsetY);
            Canvas.SetLeft(child, -offsetX);

            // Worked example: header 30, rows 20, pages 1000 high, content 2500 high. On the first
            // page the break at 1000 snaps to 990, so a white strip starts at 990 and hides the
            // row cut in half.
            if (offsetY + printableHeight < totalHeight)
            {
                double adjustedPageBreak = _lineBreaksEnforcer.AdjustPageBreak(offsetY + printableHeight);

                if (adjustedPageBreak < (offsetY + printableHeight))
                {
                    _lineBreaksEnforcer.InsertWhiteOutCanvas(
                        adjustedPageBreak - offsetY,
                        printableWidth, containingCanvas);
                }
            }

            // Both dimensions at double.MaxValue mean everything prints on one page. The cursor is
            // not moved and IsLastPagePrinted stays true.
            if (!(printableWidth == double.MaxValue && printableHeight == double.MaxValue))
            {
                offsetX += printableWidth;
                if (offsetX < totalWidth)
                {
                    IsLastPagePrinted = false;
                }
                else
                {
                    offsetY += printableHeight;

                    offsetY = _lineBreaksEnforcer.AdjustPageBreak(offsetY);

                    if (offsetY < totalHeight)
                    {
                        IsLastPagePrinted = false;
                        offsetX = 0;
                    }
                    else
                    {
                        // After the last page the cursor and totals go back to zero, so a further
                        // call would start again from the top-left.
                        offsetY = offsetX = 0;
                        totalWidth = totalHeight = 0;
                    }
                }
            }
            // The Gantt's layout is restored as soon as the final page visual is ready.
            if(IsLastPagePrinted)
                AfterPrintMethod();
            containingCanvas.Measure(PageSize);
            containingCanvas.Arrange(new Rect(PageSize));

            return containingCanvas;
        }

        internal static BitmapSource CaptureScreen(Visual target, double dpiX, double dpiY)
        {
            return CaptureScreen(target, dpiX, dpiY, double.NaN, double.NaN);
        }

        /// <summary>
        /// A NaN offset and width render the target directly at its bounds size. Otherwise it is
        /// drawn through a VisualBrush shifted left by horzOffset, into a bitmap customWidth wide,
        /// with the pixel size scaled by dpi / 96. All callers here use 96.
        /// </summary>
        internal static BitmapSource CaptureScreen(Visual target, double dpiX, double dpiY,
            double horzOffset, double customWidth)
        {
            if (target == null)
            {
                return null;
            }

            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            double printableWidth = bounds.TopRight.X;
            RenderTargetBitmap result = null;

            if (!double.IsNaN(horzOffset) || !double.IsNaN(customWidth))
            {
                if (double.IsNaN(horzOffset)) horzOffset = 0;
                if (double.IsNaN(customWidth)) customWidth = bounds.Size.Width;
                // Casting to int truncates, so a width of 640.7 at 96 DPI gives a 640-pixel
                // bitmap.
                int adj_bitmapWidth = (int)((customWidth) * dpiX / 96);
                int adj_bitmapHeight = (int)((bounds.Height) * dpiY / 96);

                result = new RenderTargetBitmap(adj_bitmapWidth, adj_bitmapHeight, dpiX, dpiY, PixelFormats.Pbgra32);
                DrawingVisual dv = new DrawingVisual();

                using (DrawingContext dc = dv.RenderOpen())
                {
                    VisualBrush brsh = new VisualBrush(target);
                    brsh.Stretch = Stretch.None;
                    // The full bounds are drawn shifted left by horzOffset, and the bitmap crops
                    // them to customWidth.
                    dc.DrawRectangle(brsh, null, new Rect(new Point(-horzOffset, 0), bounds.Size));
                }

                result.Render(dv);
            }
            else
            {
                // This path sizes the bitmap from the bounds alone, without the DPI factor.
                int adj_bitmapWidth = (int)(bounds.Width);
                int adj_bitmapHeight = (int)(bounds.Height);

                result = new RenderTargetBitmap(adj_bitmapWidth, adj_bitmapHeight, dpiX, dpiY, PixelFormats.Pbgra32);
                result.Render(target);
            }

            return result;
        }

        #region IsLastPagePrinted
        /// <summary>
        /// Gets a value indicating whether the last page has been printed.
        /// </summary>
        public bool IsLastPagePrinted { get; private set; }
        #endregion

        #region MaxZoomOutLevel
        private double _maxZoomOutLevel;

        /// <summary>
        /// Gets or sets the maximum level that the print engine can zoom out if the print
        /// has been specified with '_fitInPages' parameters.
        /// </summary>
        public double MaxZoomOutLevel
        {
            get
            {
                return _maxZoomOutLevel;
            }
            set
            {
                // The check only runs when the value changes; values below 1.0 throw, so zooming
                // can shrink content but the cap never falls below 1.0.
                if (_maxZoomOutLevel != value)
                {
                    if (value < 1.0) throw new Exception("MaxZoomOutLevel setting cannot be < 1.0");

                    _maxZoomOutLevel = value;
                }
            }
        }
        #endregion

        #region CalculatedZoomOutLevel
        /// <summary>
        /// Gets the scale factor used in the print engine. The native format for the Gantt printed
        /// is WYSIWYG for a zoom factor of 1.0.
        /// </summary>
        public double CalculatedZoomOutLevel
        {
            // Reads the enforcer's Scale, so it is only available after the first GetVisual call
            // has created the enforcer.
            get
            {
                return _lineBreaksEnforcer.Scale;
            }
        }
        #endregion

        #region PageCount
        private int _pageCount;
        public event EventHandler PageCountKnown;

        /// <summary>
        /// Gets a value indicating the number of pages that
        /// will be printed given the parameters specified, 
        /// including the 'fit parameters'
        /// </summary>
        public int PageCount
        {
            get
            {
                return _pageCount;
            }
            // Raises PageCountKnown only when the value changes. Setting 0 in the constructor
            // raises nothing, and neither does a count that happens to be 0.
            private set
            {
                if (_pageCount != value)
                {
                    _pageCount = value;
                    OnPageCountKnown();
                }
            }
        }

        private void OnPageCountKnown()
        {
            if (PageCountKnown != null) PageCountKnown(this, EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// Static so it can run with a given Gantt. A passed-in state is reused rather than
        /// replaced, which keeps any chart fields already set in it.
        /// </summary>
        internal static OriginalState BeforePrintFullTable(OriginalState oState, GanttBase Gantt)
        {
            IGanttTableBase table = Gantt.GetGanttTable();
            OriginalState originalState = (oState == null) ? new OriginalState() : oState;

            originalState.GridRowHeight = Gantt.TopGridContainer.RowDefinitions[0].Height;
            originalState.GridColWidth = Gantt.TopGridContainer.ColumnDefinitions[0].Width;

            originalState.RowHeaderWidth = table.RowHeaderWidth;
            originalState.RowHeight = table.GridRowHeight;
            // One entry is saved for each column, in index order; AfterPrint restores them by the
            // same indexes, so the column count must not change while printing.
            originalState.ColumnWidths = new List<object>();

            for (int i = 0; i < table.ColCount; i++)
            {
                originalState.ColumnWidths.Add(table.GetColWidth(i));
            }
            originalState.HorzScrollBarVisibility = table.GetHorzScrollBarVisibilityState();
            table.HideHorzScrollBar();

            originalState.IsPrintingTable = true;

            table.SetRealWidthsAndHeightsOnGrid();

            // Sizing the first row and column of the top grid to the table's full desired height
            // and width lets the table lay out completely. UpdateLayout applies this before the
            // capture.
            Gantt.TopGridContainer.RowDefinitions[0].Height = new GridLength(table.CalculateGridDesiredHeight());
            Gantt.TopGridContainer.ColumnDefinitions[0].Width = new GridLength(table.CalculateGridDesiredWidth());

            Gantt.TopGridContainer.UpdateLayout();

            return originalState;
        }

        internal static BitmapSource CanvasCapture(Canvas mainCanvas, Size size)
        {
            return CanvasCapture(mainCanvas, size, null);
        }

        /// <summary>
        /// Applies renderTransform only for the capture and then puts the original transform back,
        /// so the source canvas keeps its on-screen look. The size is truncated to whole pixels,
        /// which is why callers round up first.
        /// </summary>
        internal static BitmapSource CanvasCapture(Canvas mainCanvas, Size size, ScaleTransform renderTransform)
        {
            Transform originalRenderTransform = mainCanvas.RenderTransform;
            mainCanvas.RenderTransform = renderTransform;

            mainCanvas.Measure(size);
            mainCanvas.Arrange(new Rect(size));

            RenderTargetBitmap bmp = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
            bmp.Render(mainCanvas);

            mainCanvas.RenderTransform = originalRenderTransform;

            return bmp;
        }

        #region IDisposable Members

        /// <summary>
        /// Always clears IsPrinting. It restores the layout only once, because endPrintTag is
        /// cleared afterward, so calling it again after the last page does nothing more.
        /// </summary>
        private void AfterPrintMethod()
        {
            Gantt.IsPrinting = false;
            if (endPrintTag == null) return;

            OriginalState originalState = endPrintTag as OriginalState;

            GanttPrintVisuals.AfterPrint(originalState, this.Gantt);
            endPrintTag = null;
        }

        public void Dispose()
        {
            // Empties both print canvases on the Gantt and forces a collection after releasing the
            // captured bitmaps, then restores the layout if the last page was never reached.
            Gantt.PrintCanvas.Children.Clear();
            Gantt.PrintCanvas2.Children.Clear(); // may not have been cleared
            System.GC.Collect();

            AfterPrintMethod();
        }
        #endregion

        private Canvas containingCanvas;

        /// <summary>
        /// Holds the state to restore after printing. PreparePrint and the print helpers set it,
        /// and AfterPrintMethod uses it and then clears it.
        /// </summary>
        private OriginalState endPrintTag;

        /// <summary>
        /// Chart settings are restored when either chart flag is set. The scroll position is put
        /// back only for a full chart print, when the chart does not resize to fit and has a scroll
        /// viewer.
        /// </summary>
        internal static void AfterPrint(OriginalState originalState, GanttBase Gantt)
        {
            if (originalState.IsPrintingChart || originalState.IsPrintingVisibleChart)
            {
                Gantt.GanttChart.TopContainerGrid.Background = null;
                Gantt.GanttChart.AfterPrint();

                if (originalState.IsPrintingChart && !Gantt.GanttChart.ResizeToFit && Gantt.GanttChart.ScrollViewerElement != null)
                {
                    Gantt.GanttChart.ScrollViewerElement.ScrollToHorizontalOffset(originalState.ChartScrollPos);
                }
            }
            if (originalState.IsPrintingTable)
            {
                // Undoes BeforePrintFullTable step by step: the grid's row and column sizes, the
                // row header width, each column width, the row height and the scroll bar state,
                // then forces a layout.
                Gantt.TopGridContainer.RowDefinitions[0].Height = originalState.GridRowHeight;
                Gantt.TopGridContainer.ColumnDefinitions[0].Width = originalState.GridColWidth;

                IGanttTableBase table = Gantt.GetGanttTable();
                table.RowHeaderWidth = originalState.RowHeaderWidth;
                for (int i = 0; i < table.ColCount; i++)
                {
                    table.SetColWidth(i, originalState.ColumnWidths[i]);
                }
                table.GridRowHeight = originalState.RowHeight;
                table.SetHorzScrollBarVisibilityState(originalState.HorzScrollBarVisibility);
                table.AsControl.UpdateLayout();
            }
        }

        #region CurrentPrintedPage
        /// <summary>
        /// Counts GetVisual calls. It is never reset, including when the paging cursor wraps around
        /// after the last page.
        /// </summary>
        public int CurrentPrintedPage { get; private set; }
        #endregion
    }
}
