/*
 * Turns a GanttPrintVisuals source into a sequence of page-sized UIElements, each a Canvas holding
 * a bitmap snapshot of one page visual. The list and its single VisualsEnumerator share state:
 * every GetEnumerator call hands back the same enumerator object. MoveNext advances a page index
 * until the source reports its last page printed. Current renders the visual for that index on
 * demand.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public class GanttVisualsList : IEnumerable<UIElement>
    {
        /// <summary>
        /// Created once in the constructor and reused for every enumeration; because Reset cannot
        /// rewind it, a second foreach carries on where the first stopped.
        /// </summary>
        private VisualsEnumerator enumerator;

        public GanttVisualsList(GanttPrintVisuals visuals, double printableWidth, double printableHeight)
        {
            this.enumerator = new VisualsEnumerator(visuals, printableWidth, printableHeight);
        }

        #region IEnumerable<UIElement> Members

        public IEnumerator<UIElement> GetEnumerator()
        {		
            return enumerator;
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return enumerator;
        }

        #endregion

        public class VisualsEnumerator : IEnumerator<UIElement>
        {
            private GanttPrintVisuals _visuals;
            private double _printableWidth;
            private double _printableHeight;
            /// <summary>
            /// A value of -1 means no page has been selected yet; the first MoveNext makes it 0.
            /// </summary>
            private int curIndex = -1;

            public VisualsEnumerator(GanttPrintVisuals visuals, double printableWidth, double printableHeight)
            {
                this._visuals = visuals;
                this._printableHeight = printableHeight;
                this._printableWidth = printableWidth;
            }

            #region IEnumerator<UIElement> Members

            public UIElement Current
            {
                get
                {
                    if (curIndex == -1)
                        return null;
                    // The page size is rounded up to whole pixels; at 96 dpi one pixel equals one
                    // device-independent unit, so a width of 793.7 gives a 794-pixel bitmap.
                    int iPageWidth = (int)System.Math.Ceiling(this._visuals.PageSize.Width);
                    int iPageHeight = (int)System.Math.Ceiling(this._visuals.PageSize.Height);
                    // Each read of Current renders again, so reading it twice for the same page
                    // builds two bitmaps.
                    Visual v = this._visuals.GetVisual(curIndex, _printableWidth, _printableHeight);

                    RenderTargetBitmap bm = new RenderTargetBitmap(iPageWidth, iPageHeight, 96, 96,
                                                PixelFormats.Default);
                    bm.Render(v);
                    WriteableBitmap cpy = new WriteableBitmap(bm);
                    Canvas grid = new Canvas();
                    grid.Children.Add(new Image { Source = cpy, MaxWidth = iPageWidth, MaxHeight = iPageHeight, Stretch = Stretch.None });
                    // A Canvas does not size itself to its children, so it is measured and given
                    // an explicit page width and height here.
                    grid.Measure(new Size(iPageWidth, iPageHeight));
                    grid.Width = iPageWidth;
                    grid.Height = iPageHeight;

                    return grid;
                    
                }
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                this._visuals = null;
            }

            #endregion

            #region IEnumerator Members

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                // MoveNext does not change IsLastPagePrinted itself; the sequence ends only when
                // the source reports true, and the index is not checked against any page count.
                if (!this._visuals.IsLastPagePrinted)
                {
                    curIndex++;
                    return true;
                }
                return false;
            }

            public void Reset()
            {
                // Before the first MoveNext this does nothing; after that it throws instead of
                // rewinding.
                if (curIndex != -1)
                    throw new System.Exception("Cannot Reset the VisualsEnumerator after enumeration has begun.");
            }

            #endregion
        }
    }


}
