/*
 * Lets users reorder the rows of a GanttTableBase by dragging a grip shown over the row header of
 * the topmost selected row. Selection and key events pick that top row. The first usable selection
 * builds a popup from inline XAML that holds the grip canvas, a no-drop glyph and a drop-cue
 * border. Pressing the grip captures the mouse, and each move hit-tests the row under the pointer
 * and splits it into quarters to get a destination index and a child-drop flag. The source is then
 * asked whether the drop is allowed, and a timer auto-scrolls near the edges. Releasing runs the
 * move through the source's drop methods, Escape cancels through CheckDrop, and repositioning is
 * deferred: UpdatePopupPosition only sets a flag that the next LayoutUpdated consumes.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    #region Using directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Automation.Provider;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using System.Xml;
    using Utils;

    #endregion

    /// <summary>
    /// Holds one popup for one source control; Dispose detaches the handlers it lists, stops
    /// auto-scroll and removes the VerticalOffset listener.
    /// </summary>
    internal class RowDragDropTracker : IDisposable
    {
        /// <summary>
        /// Press point relative to the source; a later pointer above it marks an upward drag, which
        /// GetIsMousePositionInChildRows ignores. Reset to (0,0) when a drag ends or is cancelled.
        /// </summary>
        private Point mouseDownPosition;
        private GanttTableBase source = null;
        private Popup popup = null;
        private Border dropCue = null;
        /// <summary>
        /// True from a press on the grip until release or Escape; while set, selection changes and
        /// scroll-bar moves are ignored and VerticalOffsetPropertyChanged does not close the popup.
        /// </summary>
        private bool isMouseDownUnderHandle = false;
        /// <summary>
        /// Set on grip press; suppresses the hover outline and, together with isDragStarted, gates
        /// the move on release.
        /// </summary>
        private bool isHandleDragged = false;
        private Path handle = null;
        private Path avoidDropCue = null;
        private Canvas handleCanvas = null;
        /// <summary>
        /// Becomes true once the popup exists, so UpdatePopup builds it and hooks scroll, size and
        /// window events only once.
        /// </summary>
        private bool firstSelectionChanged = false;
        /// <summary>
        /// Drives auto-scroll; its Tick handler is swapped between ScrollDown and ScrollUp, and the
        /// places that stop it also remove both handlers so a restart adds a single one.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Anchor top item recorded when a selection or drag starts; source_SelectionChanged
        /// compares added items against it to ignore selections that merely grow from the same
        /// start.
        /// </summary>
        private object intialSelectedItem = null;
        /// <summary>
        /// Index of the topmost selected row, used as the first row of the dragged block; a
        /// negative value blocks the move on release.
        /// </summary>
        private int topSelectedIndex = -1;
        /// <summary>
        /// Set when RaiseDropCheck rejects the current position; a release while it is set skips
        /// the move.
        /// </summary>
        private bool isDropCancelled = false;
        /// <summary>
        /// True while a release or cancel is processed; UpdatePopup then neither measures the row
        /// header nor repositions the popup.
        /// </summary>
        private bool isInDrop = false;
        private Grid grid = null;
        /// <summary>
        /// Row header width measured when the popup is built; sets the grip column width and the X
        /// used to hit-test rows.
        /// </summary>
        private double rowHeaderWidth = 0;
        private double initialDragPosition = 0;
        /// <summary>
        /// Set on the first mouse move after a press so OnBeforeDragStart is raised once per drag.
        /// </summary>
        private bool isDragStarted = false;
        /// <summary>
        /// System scroll bar sizes when the grid's ScrollViewer shows them, else 0; measured only
        /// when the popup is created.
        /// </summary>
        private double verticalScrollBarWidth = 0;
        private double horizontalScrollBarHeight = 0;
        /// <summary>
        /// Set while Escape is held; CheckDrop cancels any drag in progress for as long as it stays
        /// set.
        /// </summary>
        private bool isEscKeyPressed = false;
        /// <summary>
        /// Original grip background, restored after SetPopUpVerticalOffset made it transparent
        /// outside the row band.
        /// </summary>
        private Brush handleCanvasBrush = null;
        /// <summary>
        /// Remembers whether a right press on the grip closed an open popup, so the next left press
        /// on the grid reopens it.
        /// </summary>
        private bool isPopUpOpen = false;
        /// <summary>
        /// Set after a completed drop so the next in-band SetPopUpVerticalOffset restores the grip
        /// and reopens the popup once.
        /// </summary>
        private bool isMouseReleased = false;
        private bool hasScrolledDown = false;
        private object selectedItem = null;
        /// <summary>
        /// Index of the top selected item, copied into topSelectedIndex after a drop.
        /// </summary>
        private int selectedIndex = int.MaxValue;
        /// <summary>
        /// Pending reposition request, set by UpdatePopupPosition and consumed by the next
        /// LayoutUpdated.
        /// </summary>
        private bool shouldListenToUpdatedEvent = false;
        /// <summary>
        /// Asks the next consumed LayoutUpdated to hide the grip if the top selected row has no
        /// realized container.
        /// </summary>
        private bool updateVisiblity = false;

        /// <summary>
        /// Hooks selection, key and layout events only for an editable source; the popup is not
        /// built here but on the first usable selection change.
        /// </summary>
        public RowDragDropTracker(GanttTableBase source)
        {
            this.source = source;
            if (!this.source.IsReadOnly)
            {
                this.source.SelectionChanged += new SelectionChangedEventHandler(source_SelectionChanged);
                this.source.KeyDown += new KeyEventHandler(source_KeyDown);
                this.source.KeyUp += new KeyEventHandler(source_KeyUp);
                this.source.LayoutUpdated += new EventHandler(source_LayoutUpdated);
            }
        }

        void Target_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                CheckDrop();
                isEscKeyPressed = false;
            }
        }

        void Target_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                isEscKeyPressed = true;
            }
        }

        /// <summary>
        /// Consumes a reposition request. The flag is cleared before the row lookup, so one request
        /// gives one attempt. If the top selected row has a realized container, the popup moves to
        /// that row's top in source coordinates, and closing then reopening it makes it place
        /// itself again.
        /// </summary>
        void source_LayoutUpdated(object sender, EventArgs e)
        {
            if (!source.CanUserReorderRows)
                return;

            if (!shouldListenToUpdatedEvent)
                return;
            if (selectedItem != null)
            {
                shouldListenToUpdatedEvent = false;

                // Finds the realized row whose DataContext is the top selected item; null when no
                // container exists for it.
                DataGridRow row = source.RowsPresenter.GetMatchingChildWithDataContext<DataGridRow>(GetTopSelectedItem(source.SelectedItems));
                if (row != null)
                {
                    popup.IsOpen = false;
                    Point point = row.TransformToVisual(source).Transform(new Point(0, 0));
                    SetPopUpVerticalOffset(point.Y);
                    popup.IsOpen = true;
                    // A fresh position is a valid one, so a no-drop glyph left from a finished
                    // drag is cleared and the grip is shown again.
                    avoidDropCue.Visibility = Visibility.Hidden;
                    handleCanvas.Visibility = Visibility.Visible;
                }
                else if (updateVisiblity)
                {
                    // updateVisiblity is set only after a release that landed inside the dragged
                    // block; if that row is not found, the grip is hidden rather than left over
                    // another row.
                    updateVisiblity = false;
                    handleCanvas.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Grid bounds from its automation peer, in screen coordinates as automation peers report
        /// them, or Rect.Empty when no peer is returned. All uses but the one in ScrollDown take
        /// only Bottom minus Top, so the screen origin cancels out.
        /// </summary>
        private System.Windows.Rect DataGridRect
        {
            get
            {
                AutomationPeer peer = source.GetDataGridPeer();
                if (peer != null)
                    return peer.GetBoundingRectangle();
                else
                    return System.Windows.Rect.Empty;
            }
        }

        /// <summary>
        /// Row count reported by the table automation provider; the drop code treats it as one past
        /// the last valid index.
        /// </summary>
        private int DataGridRowCount
        {
            get
            {
                ITableProvider provider = source.GetTableProvider();
                return provider.RowCount;
            }
        }

        /// <summary>
        /// Top of the last fully visible row slot relative to the grid: grid height minus one row
        /// and the horizontal scroll bar. With a 400 high grid, 24 high rows and a 17 high scroll
        /// bar this is 359; a pointer below it starts auto-scroll down.
        /// </summary>
        private double PenultimateRowPositionExcludingScrollBar
        {
            get
            {
                Rect rect = DataGridRect;
                return (rect.Bottom - (rect.Top + source.RowHeight + horizontalScrollBarHeight));
            }
        }

        /// <summary>
        /// Bottom of the row area relative to the grid, 383 with the same numbers; UpdateDropCue
        /// treats a pointer at or below it as over the last visible row.
        /// </summary>
        private double UltimateRowPositionExcludingScrollBar
        {
            get
            {
                Rect rect = DataGridRect;
                return (rect.Bottom - (rect.Top + horizontalScrollBarHeight));
            }
        }

        /// <summary>
        /// Width of the drop-cue column while dragging, clamped at 0 for a very narrow source.
        /// </summary>
        private double RowWidthExcludingHeaderAndScrollBar
        {
            get
            {
                double width = source.ActualWidth - rowHeaderWidth - source.VerticalScrollBar.ActualWidth;
                if (width < 0)
                    return 0;
                else
                    return width;
            }
        }

        /// <summary>
        /// True in the top half of the first row slot: with a 30 high header and 24 high rows, for
        /// Y below 42. Used to start auto-scroll up.
        /// </summary>
        private bool IsMousePositionAboveFirstVisibleRowHalfHeight(Point currentMousePosition)
        {
            double marginForRowSelection = source.ColumnHeaderHeight + source.RowHeight / 2;
            return currentMousePosition.Y < marginForRowSelection;
        }

        /// <summary>
        /// Sets inChildRows to true when a downward multi-row drag would land on a selected row, or
        /// in the row exactly as many rows below the top row as there are selected rows. It never
        /// resets it, so callers pass false in. rowsDragged is destIndex minus the top index: with
        /// rows 3 and 4 selected and destination 5 it is 2, equal to the selection count.
        /// </summary>
        private void GetIsMousePositionInChildRows(int rowsDragged, Point currentMousePosition, bool isInFirstQuarter, bool isMidOfRow, bool isinLastQuarter, bool isInLastPosition, ref bool inChildRows)
        {
            if (mouseDownPosition.Y > currentMousePosition.Y) return;
            if (source.SelectedItems.Count <= 1) return;
            // A pointer left of the grid, possible while the grip holds mouse capture, is moved
            // into the data cells so the hit test still finds a row.
            if (currentMousePosition.X < 0)
            {
                currentMousePosition.X = rowHeaderWidth + 10;
            }
            // Below the row area the pointer is pulled up one row so the last visible row is hit.
            if (currentMousePosition.Y > UltimateRowPositionExcludingScrollBar) currentMousePosition.Y = UltimateRowPositionExcludingScrollBar - source.RowHeight;
            IEnumerable<UIElement> rows = currentMousePosition.FindDataGridRows(source);
            DataGridRow row = rows.OfType<DataGridRow>().FirstOrDefault();
            if (row != null)
            {
                if (source.SelectedItems.Contains(row.DataContext))
                {
                    inChildRows = true;
                }
                else
                {
                    if (rowsDragged == source.SelectedItems.Count)
                    {
                        // With child drops only the first quarter of that row counts; its middle
                        // means dropping as a child, which stays allowed.
                        if (source.EnableDropAsChild && isInFirstQuarter)
                        {
                            inChildRows = true;
                        }
                        else if (!source.EnableDropAsChild && !(isinLastQuarter && isInLastPosition))
                        {
                            inChildRows = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lets the source veto a destination; callers pass false for dropAsChild when child drops
        /// are disabled.
        /// </summary>
        private bool RaiseCanDrop(int newCueRowIndex, bool dropAsChild, object dragOVerItem)
        {
            return source.CanDrop(newCueRowIndex, dropAsChild, dragOVerItem);
        }

        /// <summary>
        /// Starts 150 ms ticks that scroll down and refresh the cue. Each call adds a Tick handler,
        /// so it relies on handleCanvas_MouseMove having stopped the timer and removed both
        /// handlers just before.
        /// </summary>
        private void AutoScrollDown()
        {
            timer.Interval = new TimeSpan(0, 0, 0, 0, 150);
            timer.Tick += new EventHandler(ScrollDown);
            timer.Start();
        }

        /// <summary>
        /// Upward counterpart of AutoScrollDown, with the same need for a prior stop and handler
        /// removal.
        /// </summary>
        private void AutoScrollUp()
        {
            timer.Interval = new TimeSpan(0, 0, 0, 0, 150);
            timer.Tick += new EventHandler(ScrollUp);
            timer.Start();
        }

        /// <summary>
        /// Builds the grip popup from inline XAML and wires it up; rect is the row header rectangle
        /// relative to the grid and sets how the glyphs are centered. The popup is stored in the
        /// field as well as returned. It is one row high and placed relative to the source by
        /// placePopup; its left column is as wide as the row header and the right column holds the
        /// drop cue.
        /// </summary>
        private Popup CreatePopup(Rect rect)
        {
            string popUpXaml = @"<Popup x:Name=""PART_DragPopUp""
                                                xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
                                                xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""                                              
                                                AllowsTransparency=""True"">
                                            <Border Background=""Transparent""
                                                    x:Name=""PART_FirstChild"">
                                                <Grid x:Name=""PART_Grid"" Background=""Transparent"">
                                                    <Grid.ColumnDefinitions>
                                                        <ColumnDefinition />
                                                        <ColumnDefinition />
                                                    </Grid.ColumnDefinitions>
                                                    <Canvas x:Name=""PART_HandleCanvas""
                                                            Grid.Column=""0""
                                                            Background=""#99E9EEF4""
                                                            IsHitTestVisible=""True"">
                                                          
                                                        <Path x:Name=""PART_Path""
                                                              Stroke=""Transparent""
                                                              Stretch=""Fill""
                                                              HorizontalAlignment=""Center""
                                                              VerticalAlignment=""Center""
                                                              Data=""M 0,8 L 6,8 M 8,6 L 8,0 M 10,8 L 16,8 M 8,10 L 8,16 M 3,5 0,8 L 3,12 M 5,3 8,0 L 11,3 M 13,5 16,8 13,11 M 5,13 8,16 11,13""></Path>
                                                        <Path x:Name=""PART_Path1""
                                                              Data=""M21.5,11 C21.5,16.79899 16.79899,21.5 11,21.5 C5.2010102,21.5 0.5,16.79899 0.5,11 C0.5,5.2010102 5.2010102,0.5 11,0.5 C16.79899,0.5 21.5,5.2010102 21.5,11 z M18.333,4.1669998 L3.8330011,18.458""
                                                              HorizontalAlignment=""Center""
                                                              Stretch=""Fill""
                                                              Stroke=""Black""
                                                              VerticalAlignment=""Center"" />
                                                        <Path x:Name=""CurrentRowGlyph""
                                                                                      Data=""F1 M 511.047,352.682L 511.047,342.252L 517.145,347.467L 511.047,352.682 Z ""
                                                                                      HorizontalAlignment=""Center""
                                                                                      Height=""10""
                                                                                      Margin=""8,0,8,0""
                                                                                      Opacity=""0""
                                                                                      Grid.RowSpan=""2""
                                                                                      Stretch=""Fill""
                                                                                      VerticalAlignment=""Center""
                                                                                      Width=""6"">
                                                                                    <Path.Fill>
                                                                                        <LinearGradientBrush EndPoint=""0,1.75""
                                                                                                             StartPoint=""0,-.15"">
                                                                                            <GradientStop Color=""#FF84E3FF""
                                                                                                          Offset=""0"" />
                                                                                            <GradientStop Color=""#FF6ABFD8""
                                                                                                          Offset=""0.5"" />
                                                                                            <GradientStop Color=""#FF5297AB""
                                                                                                          Offset=""1"" />
                                                                                        </LinearGradientBrush>
                                                                                    </Path.Fill>
                                                                                </Path>

                                                    </Canvas>

                                                    <Border x:Name=""PART_DropCue""
                                                            Grid.Column=""1""
                                                            BorderBrush=""Black""
                                                            VerticalAlignment=""Top""
                                                            BorderThickness=""2""
                                                            Background=""Transparent""></Border>
                                                </Grid>
                                            </Border>
                                        </Popup>";

            // The XAML is parsed through an XmlReader, and the named parts are then found through
            // the loaded popup's name scope.
            System.IO.StringReader stringReader = new System.IO.StringReader(popUpXaml);
            XmlReader xmlReader = XmlReader.Create(stringReader);

            int rowIndex = Grid.GetRow(source.RowsPresenter);
            int column = Grid.GetColumnSpan(source.RowsPresenter);

            popup = XamlReader.Load(xmlReader) as Popup;
            Border border = popup.FindName("PART_FirstChild") as Border;
            // Release is handled on the outer border, which the captured grip canvas's bubbling
            // MouseLeftButtonUp reaches.
            border.MouseLeftButtonUp += new MouseButtonEventHandler(border_MouseLeftButtonUp);
            popup.Height = source.RowHeight;
            popup.Placement = PlacementMode.Custom;
            popup.CustomPopupPlacementCallback = new CustomPopupPlacementCallback(placePopup);
            popup.PlacementTarget = source;

            dropCue = popup.FindName("PART_DropCue") as Border;

            // A descriptor value-changed listener reports every change of the popup's
            // VerticalOffset; Dispose removes it the same way.
            DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(Popup.VerticalOffsetProperty, typeof(Popup));

            descriptor.AddValueChanged(popup, new EventHandler(VerticalOffsetPropertyChanged));
            double width = rowHeaderWidth;
            handleCanvas = popup.FindName("PART_HandleCanvas") as Canvas;
            handleCanvas.MouseEnter += new MouseEventHandler(canvas_MouseEnter);
            handleCanvas.MouseLeave += new MouseEventHandler(canvas_MouseLeave);

            // Hooked on the source itself, so a popup closed by a right press reopens on the next
            // left press anywhere in the grid.
            source.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(source_PreviewMouseLeftButtonDown);

            handleCanvas.MouseLeftButtonDown += new MouseButtonEventHandler(canvas_MouseLeftButtonDown);
            handleCanvas.MouseMove += new MouseEventHandler(handleCanvas_MouseMove);
            handleCanvas.PreviewMouseRightButtonDown += new MouseButtonEventHandler(handleCanvas_PreviewMouseRightButtonDown);

            handleCanvasBrush = handleCanvas.Background;
            dropCue.Visibility = Visibility.Hidden;
            handle = handleCanvas.FindName("PART_Path") as Path;
            handle.Height = 16;
            handle.Width = 16;
            handle.Stretch = Stretch.Fill;
            handle.VerticalAlignment = VerticalAlignment.Center;
            handle.HorizontalAlignment = HorizontalAlignment.Center;
            if ((source.RowHeight - handle.Height) > 0)
            {
                handle.Margin = new Thickness((source.RowHeight - handle.Height) / 2);
            }
            avoidDropCue = handleCanvas.FindName("PART_Path1") as Path;
            avoidDropCue.Height = 16;
            avoidDropCue.Width = 16;
            avoidDropCue.Visibility = Visibility.Hidden;
            avoidDropCue.HorizontalAlignment = HorizontalAlignment.Center;
            avoidDropCue.VerticalAlignment = VerticalAlignment.Center;
            avoidDropCue.Stretch = Stretch.Fill;
            // Grip and no-drop glyph share one margin that centers a 16x16 glyph in the header
            // cell: with a 40 wide header and 24 high rows it is 12 left and right and 4 top and
            // bottom. A header or row no larger than the glyph leaves that side at 0.
            double verticalmarginTop = 0;
            double horizontalmarginTop = 0;
            double bottomHeader = 0;
            double bottom = 0;
            if ((source.RowHeight - avoidDropCue.Height) > 0)
            {
                verticalmarginTop = bottom = (source.RowHeight - avoidDropCue.Height) / 2d;
            }
            if ((rect.Width - avoidDropCue.Width) > 0)
            {
                horizontalmarginTop = bottomHeader = (rect.Width - avoidDropCue.Width) / 2d;
            }
            Thickness t = new Thickness(horizontalmarginTop, verticalmarginTop, bottomHeader, bottom);

            handle.Margin = avoidDropCue.Margin = t;

            grid = handleCanvas.FindName("PART_Grid") as Grid;
            // The right column spans the rest of the source minus a visible vertical scroll bar;
            // it is set to 0 after each drop and widened again on the next press.
            grid.ColumnDefinitions[0].Width = new GridLength(width);

            grid.ColumnDefinitions[1].Width = new GridLength(source.ActualWidth - width - verticalScrollBarWidth);
            return popup;
        }

        /// <summary>
        /// Custom placement callback that ignores its arguments and offers the target's top-left
        /// corner twice, first with the vertical axis as primary, then the horizontal.
        /// </summary>
        public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement p1 = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Vertical);
            CustomPopupPlacement p2 = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Horizontal);
            CustomPopupPlacement[] ttBounds = new CustomPopupPlacement[] { p1, p2 };
            return ttBounds;
        }

        /// <summary>
        /// Reopens, once, a popup that a right press on the grip had closed.
        /// </summary>
        void source_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (isPopUpOpen)
            {
                popup.IsOpen = true;
                isPopUpOpen = false;
            }
        }

        /// <summary>
        /// A right press on the grip closes the popup and remembers whether it had been open.
        /// </summary>
        void handleCanvas_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            isPopUpOpen = popup.IsOpen;
            popup.IsOpen = false;
        }

        /// <summary>
        /// Outside a drag, closes the popup when its offset lies above the grid or below its
        /// height; during a drag it stays open wherever the cue is placed.
        /// </summary>
        private void VerticalOffsetPropertyChanged(object sender, EventArgs e)
        {
            if ((!isMouseDownUnderHandle) && (popup.VerticalOffset < 0 || popup.VerticalOffset > DataGridRect.Height))
            {
                popup.IsOpen = false;
            }
        }

        /// <summary>
        /// Hover feedback: the grip outline is cleared on leave and turns black on entry unless a
        /// drag is running.
        /// </summary>
        void canvas_MouseLeave(object sender, MouseEventArgs e)
        {
            handle.Stroke = new SolidColorBrush(Colors.Transparent);
        }

        void canvas_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!isHandleDragged)
            {
                handle.Stroke = new SolidColorBrush(Colors.Black);
            }
        }

        /// <summary>
        /// Starts a drag. Capturing the mouse keeps moves and the release routed to the grip even
        /// outside the popup. The cue becomes a 2 high line, the right column widens to the full
        /// row so the cue spans it, and the top selected item and its index are recorded as the
        /// start of the dragged block.
        /// </summary>
        void canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!source.CanUserReorderRows)
                return;
            handleCanvas.CaptureMouse();
            hasScrolledDown = false;
            initialDragPosition = popup.VerticalOffset;
            dropCue.VerticalAlignment = VerticalAlignment.Top;
            dropCue.Height = 2;
            isMouseDownUnderHandle = true;
            dropCue.Visibility = Visibility.Visible;
            avoidDropCue.Visibility = Visibility.Hidden;
            handle.Stroke = new SolidColorBrush(Colors.Transparent);
            isHandleDragged = true;
            mouseDownPosition = e.GetPosition(source);
            grid.ColumnDefinitions[1].Width = new GridLength(RowWidthExcludingHeaderAndScrollBar);
            intialSelectedItem = selectedItem = GetTopSelectedItem(source.SelectedItems);
            topSelectedIndex = selectedIndex = source.IndexOf(selectedItem);
        }
        /// <summary>
        /// Finishes a drag. It recomputes the destination at the release point with the same
        /// UpdateDropCue and GetIsMousePositionInChildRows logic used while moving, lets the source
        /// veto through OnDrop, then moves or inserts the rows. isInDrop covers the whole handler
        /// so UpdatePopup does not reposition meanwhile, and a release without a started drag only
        /// resets state.
        /// </summary>
        private void border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!source.CanUserReorderRows)
                return;

            isInDrop = true;

            // Cleared first, so source_SelectionChanged can process selection changes raised by
            // the move below and keep selectedIndex current.
            isMouseDownUnderHandle = false;

            grid.ColumnDefinitions[1].Width = new GridLength(0);

            dropCue.Visibility = Visibility.Hidden;
            avoidDropCue.Visibility = Visibility.Hidden;
            if (timer.IsEnabled)
            {
                timer.Stop();
                timer.Tick -= new EventHandler(ScrollDown);
                timer.Tick -= new EventHandler(ScrollUp);
            }
            // A held Escape turns the release into a cancel.
            if (CheckDrop())
            {
                return;
            }
            Point mouseUpPosition = e.GetPosition(source);

            if (isHandleDragged && isDragStarted && topSelectedIndex >= 0)
            {
                int destIndex = 0;
                object destItem = null;
                bool isInChildRow = false;
                bool isMidOfRow = false;
                bool isInFirstQuarter = false;
                bool isInLastQuarter = false;
                bool isUpdated = false;
                bool isInLastPosition = false;
                UpdateDropCue(mouseUpPosition, ref destIndex, ref destItem, ref isInFirstQuarter, ref isMidOfRow, ref isInLastQuarter, ref isUpdated, ref isInLastPosition);
                GetIsMousePositionInChildRows(destIndex - topSelectedIndex, mouseUpPosition, isInFirstQuarter, isMidOfRow, isInLastQuarter, isInLastPosition, ref isInChildRow);
                // The selected items are copied before the move, so PostDrag and OnDropped get the
                // dragged items even if the move changes the selection.
                List<object> lst = new List<object>();
                foreach (object obj in source.SelectedItems)
                {
                    lst.Add(obj);
                }
                bool consume = false;
                // For the veto and the same-parent test the end position is the last row index;
                // the move itself uses the row count.
                if (isInLastPosition)
                    destIndex = DataGridRowCount - 1;
                bool isSame = false;
                // Dropping onto the middle of the top item's current parent, or of the top dragged
                // row itself, counts as no change.
                if (isMidOfRow && source.EnableDropAsChild)
                    isSame = CheckIsSameParent(destIndex);
                if (isMidOfRow && topSelectedIndex == destIndex && source.EnableDropAsChild)
                {
                    isSame = true;
                }

                // consume true means no move: an unchanged target, a cancelled position or a veto;
                // even an accepted drop is skipped when it lands inside the dragged block.
                if (!isSame && !isDropCancelled && (source.OnDrop(topSelectedIndex, source.SelectedItems.Count, destIndex, source.EnableDropAsChild ? isMidOfRow : false, destItem) && topSelectedIndex >= 0))
                {
                    consume = isInChildRow;
                }
                else
                    consume = true;
                if (!consume)
                {
                    // With 10 rows, a release at the last possible position moves the block
                    // through DoMoveRows with 9 (10 minus 1), while a drop above row 7 passes 6.
                    if (isInLastPosition)
                        destIndex = DataGridRowCount;

                    // With child drops, the middle of a row passes the hovered row's index to
                    // DoInsertRowsAsChild unchanged.
                    if (source.EnableDropAsChild && isMidOfRow)
                    {
                        source.DoInsertRowsAsChild(topSelectedIndex, source.SelectedItems.Count, destIndex);
                    }
                    else
                    {
                        source.DoMoveRows(topSelectedIndex, source.SelectedItems.Count, destIndex - 1);
                    }

                    source.PostDrag(lst);
                    source.OnDropped(lst);
                    // Resyncs from selectedIndex, which selection changes during the move may have
                    // updated.
                    topSelectedIndex = selectedIndex;
                    // A drop at or past the last row scrolls the grid fully down.
                    if (destIndex >= DataGridRowCount - 1)
                    {
                        source.ScrollToPercent(ScrollDirection.Down, 100);
                    }
                }
                else
                {
                    // An accepted drop inside the block leaves the grip to be hidden on the next
                    // layout if its row has no container.
                    if ((!isSame && !isDropCancelled) && (topSelectedIndex >= 0) && (isInChildRow))
                        updateVisiblity = true;
                }
                // isMouseReleased makes the next in-band offset update restore the grip, the
                // reposition is requested for the next layout, and closing then reopening
                // refreshes the popup now.
                isMouseReleased = true;
                UpdatePopupPosition();
                popup.IsOpen = false;
                popup.IsOpen = true;
            }
            // A finished drag drops the anchor so the next selection change picks a fresh top
            // item.
            if (isDragStarted)
            {
                intialSelectedItem = null;
            }
            // Drag state is reset whether or not rows moved, and focus returns to the source so
            // its Escape and arrow key handlers keep firing.
            isHandleDragged = false;
            isDropCancelled = false;
            mouseDownPosition = new Point(0, 0);
            handleCanvas.ReleaseMouseCapture();
            isInDrop = false;
            isDragStarted = false;
            source.Focus();
        }

        /// <summary>
        /// True when the row at destIndex is the parent of the top dragged item, compared by
        /// reference. It needs ItemsSource to implement IHierarchicalList, its items to implement
        /// IParentData and both indices to be in range; an item without a parent gives false.
        /// </summary>
        private bool CheckIsSameParent(int destIndex)
        {
            bool toReturn = false;
            IHierarchicalList list = source.ItemsSource as IHierarchicalList;
            object destObj = list[destIndex];
            object srcObj = list[topSelectedIndex];
            MelleRa.Windows.Controls.Gantt.View.IParentData srcData = srcObj as MelleRa.Windows.Controls.Gantt.View.IParentData;
            object parent = null;
            if (srcData.HasParent)
            {
                parent = srcData.Parent;
            }
            if (parent != null)
            {
                if (destObj == parent)
                {
                    toReturn = true;
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Moves nothing itself: it sets the flag that source_LayoutUpdated consumes once layout
        /// reflects the latest scroll, size or drop.
        /// </summary>
        private void UpdatePopupPosition()
        {
            shouldListenToUpdatedEvent = true;
        }


        /// <summary>
        /// Releasing Escape cancels a drag through CheckDrop and then clears the held flag, ending
        /// the cancel state. Shift+Up and plain Up or Down re-anchor the grip on the new top
        /// selected item; Shift+Down and other keys leave it alone.
        /// </summary>
        void source_KeyUp(object sender, KeyEventArgs e)
        {
            if (!source.CanUserReorderRows)
                return;

            if (e.Key == Key.Escape)
            {
                CheckDrop();
                isEscKeyPressed = false;
            }
            else if (e.Key == Key.Up && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                object topSelectedItem = selectedItem = GetTopSelectedItem(source.SelectedItems);
                intialSelectedItem = topSelectedItem;
                topSelectedIndex = selectedIndex = source.IndexOf(topSelectedItem);
                if (topSelectedItem != null)
                    UpdatePopup(topSelectedItem);
            }
            else if ((e.Key == Key.Up || e.Key == Key.Down) && Keyboard.Modifiers == ModifierKeys.None)
            {
                object topSelectedItem = selectedItem = GetTopSelectedItem(source.SelectedItems);
                intialSelectedItem = topSelectedItem;
                topSelectedIndex = selectedIndex = source.IndexOf(topSelectedItem);
                if (topSelectedItem != null)
                    UpdatePopup(topSelectedItem);
            }
        }
        /// <summary>
        /// Pressing Escape only marks the key as held; the cancel happens on the next grip event or
        /// on key release.
        /// </summary>
        void source_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                isEscKeyPressed = true;
            }
        }
        /// <summary>
        /// Runs on every move over the grip or while it holds capture. A running auto-scroll is
        /// stopped first and restarted only if the pointer is still in an edge zone, so scrolling
        /// goes on only while the pointer stays there. Moves without a press on the grip do nothing
        /// more.
        /// </summary>
        void handleCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!source.CanUserReorderRows)
                return;

            if (timer.IsEnabled)
            {
                timer.Stop();
                timer.Tick -= new EventHandler(ScrollDown);
                timer.Tick -= new EventHandler(ScrollUp);
            }
            if (CheckDrop())
            {
                return;
            }
            if (isMouseDownUnderHandle)
            {
                if (!isDragStarted)
                {
                    isDragStarted = true;
                    // Raised once per drag, on the first move after the press, with the top index
                    // and the selection count.
                    source.OnBeforeDragStart(topSelectedIndex, source.SelectedItems.Count);
                }
                Point currentMousePosition = e.GetPosition(source);

                // Near the top it scrolls up unless the position is already 0; below the last full
                // row slot it scrolls down unless already at 100; elsewhere it updates the cue
                // directly.
                if (IsMousePositionAboveFirstVisibleRowHalfHeight(currentMousePosition) && source.GetVerticalScrollPosition() > 0)
                {
                    AutoScrollUp();
                }
                else if (currentMousePosition.Y > PenultimateRowPositionExcludingScrollBar && source.GetVerticalScrollPosition() < 100)
                {
                    AutoScrollDown();
                }
                else
                {
                    dropCue.VerticalAlignment = VerticalAlignment.Top;

                    int destIndex = 0;
                    object destItem = null;
                    bool isMidOfRow = false;
                    bool isInFirstQuarter = false;
                    bool isInLastQuarter = false;
                    bool isUpdated = false;

                    bool isInLastPosition = false;
                    UpdateDropCue(currentMousePosition, ref destIndex, ref destItem, ref isInFirstQuarter, ref isMidOfRow, ref isInLastQuarter, ref isUpdated, ref isInLastPosition);

                    RaiseDropCheck(currentMousePosition, destIndex, destItem, isInFirstQuarter, isMidOfRow, isInLastQuarter, isUpdated, isInLastPosition);
                }

            }
        }

        /// <summary>
        /// Chooses between the drop cue and the no-drop glyph for a destination from UpdateDropCue,
        /// and records a rejection in isDropCancelled for the release to see. Dropping on the
        /// middle of the current parent or of the top dragged row, a position UpdateDropCue did not
        /// resolve, or a veto from CanDrop rejects it.
        /// </summary>
        private void RaiseDropCheck(Point mousePosition, int destIndex, object destItem, bool isInFirstQuarter, bool isMidOfRow, bool isInLastQuarter, bool isUpdated, bool isInLastRow)
        {
            if (CheckDrop()) return;
            // The last position past the final row is checked as the final row itself.
            if (isInLastRow && destIndex == DataGridRowCount)
            {
                destIndex = DataGridRowCount - 1;
            }
            bool isInSelectedRows = false;
            if (isMidOfRow && source.EnableDropAsChild) isInSelectedRows = CheckIsSameParent(destIndex);
            if (isMidOfRow && topSelectedIndex == destIndex && source.EnableDropAsChild)
            {
                isInSelectedRows = true;
            }
            if ((!isInSelectedRows && isUpdated == true) &&
                    (RaiseCanDrop(destIndex, source.EnableDropAsChild ? isMidOfRow : false, destItem)))
            {
                // An accepted position clears an earlier rejection.
                isDropCancelled = false;
                dropCue.Visibility = Visibility.Visible;
                avoidDropCue.Visibility = Visibility.Hidden;
                bool isInChildRow = false;
                int rowsDragged = destIndex - topSelectedIndex;
                GetIsMousePositionInChildRows(rowsDragged, mousePosition, isInFirstQuarter, isMidOfRow, isInLastQuarter, isInLastRow, ref isInChildRow);
                if (isInChildRow)
                {
                    dropCue.Visibility = Visibility.Hidden;
                    avoidDropCue.Visibility = Visibility.Visible;
                }

                // Without child drops, the middle or lower quarter of the top dragged row and any
                // part of the row below it show the no-drop glyph but are not recorded as
                // cancelled.
                if ((((isMidOfRow || isInLastQuarter) && topSelectedIndex == destIndex) || ((isInFirstQuarter || isMidOfRow || isInLastQuarter) && topSelectedIndex + 1 == destIndex)) &&
                    !source.EnableDropAsChild)
                {
                    dropCue.Visibility = Visibility.Hidden;
                    avoidDropCue.Visibility = Visibility.Visible;
                }
                else if (((isMidOfRow || isInLastQuarter) && topSelectedIndex == destIndex || (isInFirstQuarter || isInLastQuarter) && topSelectedIndex + 1 == destIndex)
                    && source.EnableDropAsChild)
                {
                    dropCue.Visibility = Visibility.Hidden;
                    avoidDropCue.Visibility = Visibility.Visible;
                }
            }
            else
            {
                isDropCancelled = true;
                dropCue.Visibility = Visibility.Hidden;
                avoidDropCue.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Cancels a drag while Escape is held and returns true so callers stop; returns false
        /// otherwise or before the popup exists. It stops auto-scroll, hides both cues and the grip
        /// canvas, releases capture, resets the drag flags the release handler resets and requests
        /// a reposition. It runs again on each event while the key stays down.
        /// </summary>
        private bool CheckDrop()
        {
            if (isEscKeyPressed && grid != null)
            {
                if (timer.IsEnabled)
                {
                    timer.Stop();
                    timer.Tick -= new EventHandler(ScrollDown);
                    timer.Tick -= new EventHandler(ScrollUp);
                }
                isDropCancelled = true;
                isInDrop = true;
                isMouseDownUnderHandle = false;
                grid.ColumnDefinitions[1].Width = new GridLength(0);
                if (dropCue != null)
                    dropCue.Visibility = Visibility.Hidden;
                if (avoidDropCue != null)
                    avoidDropCue.Visibility = Visibility.Hidden;
                UpdatePopupPosition();
                intialSelectedItem = null;
                isHandleDragged = false;
                isDropCancelled = false;
                mouseDownPosition = new Point(0, 0);
                if (handleCanvas != null)
                {
                    handleCanvas.ReleaseMouseCapture();
                    handleCanvas.Visibility = Visibility.Hidden;
                }
                isInDrop = false;
                isDragStarted = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hit-tests the row under position, places the cue and returns the destination through ref
        /// parameters. Pointers in the first slot or beyond the last are snapped to those rows.
        /// Each row is split in quarters: with 24 high rows, offsets up to 6 are the first quarter,
        /// 18 and more the last, the rest the middle. With child drops the middle highlights the
        /// whole row and the last quarter targets the next index with a line at the row's bottom.
        /// isUpdated stays false when no row is found.
        /// </summary>
        private void UpdateDropCue(Point position, ref int destIndex, ref object destItem, ref bool isInFirstQuarter, ref bool isMidOfRow, ref bool isInLastQuarter, ref bool isUpdated, ref bool isInLastPossiblePosition)
        {
            if (CheckDrop()) return;
            IEnumerable<UIElement> rows = position.FindDataGridRows(source);
            bool isFirstRow = false;
            bool isLastRow = false;
            // In the first slot the hit test runs 2 units below the header, so a partly scrolled
            // first row is still found.
            if (position.Y <= source.ColumnHeaderHeight + source.RowHeight)
            {
                isFirstRow = true;
                Point p = new Point(rowHeaderWidth, source.ColumnHeaderHeight + 2);
                rows = p.FindDataGridRows(source);
            }
            else if (position.Y >= UltimateRowPositionExcludingScrollBar)
            {
                isLastRow = true;
                Point p = new Point(rowHeaderWidth, UltimateRowPositionExcludingScrollBar - 2);
                rows = p.FindDataGridRows(source);
            }


            DataGridRow row = rows.OfType<DataGridRow>().FirstOrDefault();

            if (row != null)
            {
                Point point = row.TransformToVisual(source).Transform(new Point(0, 0));
                dropCue.Height = 2;
                double point1 = point.Y;
                // A row partly hidden under the header gets its cue clamped to the header's bottom
                // edge; one at or past the bottom is lifted by one row.
                if (isFirstRow && point1 <= source.ColumnHeaderHeight)
                    point1 = source.ColumnHeaderHeight;
                else if (isLastRow && point1 >= UltimateRowPositionExcludingScrollBar)
                    point1 = point1 - source.RowHeight;
                SetPopUpVerticalOffset(point1);
                IHierarchicalList list = source.ItemsSource as IHierarchicalList;
                // destIndex is the row's item index and destItem its data item, before any quarter
                // adjustment.
                destIndex = source.IndexOf(row.DataContext);
                destItem = row.DataContext;
                double positionInY = position.Y - point.Y;
                double quarterOf4 = source.RowHeight / 4;
                isInFirstQuarter = positionInY <= quarterOf4;
                isInLastQuarter = false;
                isInLastQuarter = positionInY >= (quarterOf4 * 3);
                isMidOfRow = positionInY > quarterOf4 && positionInY < (quarterOf4 * 3);
                if (source.EnableDropAsChild)
                {
                    if (isMidOfRow)
                    {
                        dropCue.Height = source.RowHeight;
                    }
                    if (isInLastQuarter)
                    {
                        destIndex += 1;
                        dropCue.Height = 2;
                        if (!isLastRow)
                        {
                            SetPopUpVerticalOffset(point.Y + source.RowHeight);
                        }
                    }
                }
                // End-of-list case: the lower quarter of the last row with child drops, which
                // gives an index equal to the count, or the last row without them.
                if ((destIndex == DataGridRowCount && source.EnableDropAsChild) || (destIndex == DataGridRowCount - 1 && !source.EnableDropAsChild))
                {
                    // Only the lower half counts as the last possible position; the cue then moves
                    // below the last row, clamped to the row area's bottom.
                    if (position.Y > point.Y + source.RowHeight / 2)
                    {
                        Debug.WriteLine("LastPossiblePosition");
                        isInLastPossiblePosition = true;
                        if (point1 != UltimateRowPositionExcludingScrollBar && point.Y + source.RowHeight > UltimateRowPositionExcludingScrollBar)
                        {
                            SetPopUpVerticalOffset(UltimateRowPositionExcludingScrollBar);
                        }
                        else if (point.Y + source.RowHeight < UltimateRowPositionExcludingScrollBar && destIndex == DataGridRowCount - 1 && !source.EnableDropAsChild)
                        {
                            SetPopUpVerticalOffset(point.Y + source.RowHeight);
                        }
                    }
                }
                isUpdated = true;
                Debug.WriteLine(String.Concat("VerticalOffset =>", popup.VerticalOffset));
                Debug.WriteLine(destIndex);

            }
        }

        /// <summary>
        /// Keeps the grip on the topmost selected row. Read-only or unmeasured sources and a
        /// running drag are ignored. Additions that only grow a selection still holding the anchor
        /// are ignored, except a Ctrl-click adding one item. Removals that leave rows selected
        /// re-anchor, an emptied selection hides the grip, and each branch that finds a top item
        /// ends in UpdatePopup.
        /// </summary>
        void source_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!source.CanUserReorderRows || source.IsReadOnly || source.ActualWidth == 0 || source.ActualHeight == 0)
                return;

            if (isMouseDownUnderHandle)
            {
                return;
            }
            object item = null;
            if (e.AddedItems.Count > 0 && e.AddedItems != null)
            {
                // The anchor is among the added items of a multi-add, or still selected after a
                // single add: the selection grew from the same start.
                if ((e.AddedItems.Count > 1 && e.AddedItems.Contains(intialSelectedItem)) || (e.AddedItems.Count == 1 && source.SelectedItems.Contains(intialSelectedItem)))
                {
                    // A Ctrl-click adding one row re-anchors on the topmost selected item.
                    if (Keyboard.Modifiers == ModifierKeys.Control && e.AddedItems.Count == 1 && source.SelectedItems.Count >= 1)
                    {
                        object topSelectedItem = selectedItem = GetTopSelectedItem(source.SelectedItems);
                        intialSelectedItem = topSelectedItem;
                        item = topSelectedItem;

                        int index = source.IndexOf(item);
                        topSelectedIndex = selectedIndex = index;
                    }
                    else
                    {
                        return;
                    }
                }

                else
                {
                    object topSelectedItem = selectedItem = GetTopSelectedItem(source.SelectedItems);
                    intialSelectedItem = topSelectedItem;
                    item = topSelectedItem;
                    int index = source.IndexOf(item);
                    topSelectedIndex = selectedIndex = index;
                }

                if (handle != null)
                    handle.Visibility = Visibility.Visible;
                if (popup != null) popup.IsOpen = true;
            }
            else if (source.SelectedItems.Count != 0 && e.AddedItems != null && e.RemovedItems != null && e.RemovedItems.Count > 0 && e.AddedItems.Count == 0 && !isHandleDragged)
            {
                object topSelectedItem = selectedItem = GetTopSelectedItem(source.SelectedItems);
                intialSelectedItem = topSelectedItem;
                item = topSelectedItem;
                // Here the index comes from the grid's SelectedIndex rather than from IndexOf of
                // the top item.
                int index = source.SelectedIndex;
                topSelectedIndex = selectedIndex = index;
            }
            else if (source.SelectedItems.Count == 0 && e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                // With the selection emptied, the handle and popup are hidden. The popup is
                // created lazily, so it may not exist yet here.
                if (handle != null)
                    handle.Visibility = Visibility.Hidden;
                if (popup != null)
                    popup.IsOpen = false;
            }
            else
            {
                return;
            }
            if (item != null)
                UpdatePopup(item);
        }

        /// <summary>
        /// Places the popup over the row header of item and builds the popup on the first call that
        /// yields a usable rectangle. The header rectangle comes from automation peers in screen
        /// coordinates and is made relative to the grid by subtracting the grid's own rectangle.
        /// With no realized peers, or during a drop, rect stays Rect.Empty, whose X and Y are
        /// positive infinity, so creation is skipped and SetPopUpVerticalOffset leaves the vertical
        /// offset unchanged.
        /// </summary>
        private void UpdatePopup(object item)
        {
            Rect rect = Rect.Empty;

            DataGridItemAutomationPeer peer = new DataGridItemAutomationPeer(item, new DataGridAutomationPeer(source));
            List<AutomationPeer> peers = peer.GetChildren();
            if (peers != null && peers.Count > 0)
            {
                DataGridRowHeaderAutomationPeer headerPeer = peer.GetChildren().OfType<DataGridRowHeaderAutomationPeer>().FirstOrDefault();
                if (headerPeer != null && !isInDrop)
                {
                    rect = headerPeer.GetBoundingRectangle();
                    Rect peerRect = source.GetDataGridPeer().GetBoundingRectangle();
                    rect = new System.Windows.Rect(rect.X - peerRect.X, rect.Y - peerRect.Y, rect.Width, rect.Height);
                }
            }

            if (!firstSelectionChanged && !double.IsInfinity(rect.Y) && !double.IsInfinity(rect.X))
            {
                // Scroll bar sizes and the row header width are captured only here; later size
                // changes update only the right column width.
                UpdateScrollBarHeightsAndWidths();

                rowHeaderWidth = rect.Width;
                firstSelectionChanged = true;

                CreatePopup(rect);


                popup.IsOpen = true;

                // Scroll, size and window events are hooked only after the popup exists, because
                // their handlers use it.
                source.VerticalScrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(VerticalScrollBar_ValueChanged);
                source.SizeChanged += new SizeChangedEventHandler(source_SizeChanged);
                Window window = Window.GetWindow(source);
                if (window != null)
                {
                    window.StateChanged += new EventHandler(window_StateChanged);
                    window.LocationChanged += new EventHandler(window_LocationChanged);
                    window.Activated += new EventHandler(window_Activated);
                    window.Deactivated += new EventHandler(window_Deactivated);
                }

                // Adjusts the popup's native window through PopupHelpers, keeping its current left
                // and top and passing the popup's Width and Height.
                HwndSource source1 = (HwndSource)PresentationSource.FromVisual(popup.Child);
                if (source1 != null)
                {
                    IntPtr hookWnd = source1.Handle;
                    PopupHelpers.RECT windowRect;
                    if (PopupHelpers.GetWindowRect(hookWnd, out windowRect))
                        PopupHelpers.SetWindowPos(hookWnd, new IntPtr(-2), windowRect.Left, windowRect.Top, (int)this.popup.Width, (int)this.popup.Height, 0);

                }
            }
            // Later calls outside a drop open the popup at the header position and request a
            // correction on the next layout.
            if (!isInDrop && firstSelectionChanged)
            {
                popup.IsOpen = true;
                SetPopUpVerticalOffset(rect.Y);
                popup.HorizontalOffset = rect.X;

                UpdatePopupPosition();
            }
        }

        /// <summary>
        /// Returns the item with the lowest source index (the first one on ties), or null for an
        /// empty list. The local topSelectedIndex shadows the field and does not change it.
        /// </summary>
        private object GetTopSelectedItem(IList items)
        {
            int topSelectedIndex = int.MaxValue;
            object item = null;
            foreach (object obj in items)
            {
                int index = source.IndexOf(obj);
                if (index < topSelectedIndex)
                {
                    topSelectedIndex = index;
                    item = obj;
                }
            }
            return item;
        }

        /// <summary>
        /// Deactivating the window closes the popup; activating it only requests a reposition, and
        /// source_LayoutUpdated reopens the popup once it finds the row.
        /// </summary>
        void window_Deactivated(object sender, EventArgs e)
        {
            popup.IsOpen = false;
        }

        void window_Activated(object sender, EventArgs e)
        {
            UpdatePopupPosition();
        }

        /// <summary>
        /// Outside a drag, a scroll reopens the popup and requests a reposition; during a drag the
        /// cue logic places it.
        /// </summary>
        void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!isMouseDownUnderHandle)
            {
                if (popup != null && selectedItem != null && selectedIndex >= 0)
                {
                    popup.IsOpen = true;
                    UpdatePopupPosition();
                }
            }
        }

        /// <summary>
        /// Moves the popup to value, measured from the grid top, and shows or hides the grip for
        /// it. Non-finite values are not applied, and an unchanged value is not reassigned, which
        /// avoids a redundant change callback. The grip shows only inside the band from the header
        /// bottom to one row above the row area's end: with a 30 high header, 400 high grid, 17
        /// high scroll bar and 24 high rows, 30 to 359.
        /// </summary>
        private void SetPopUpVerticalOffset(double value)
        {
            if (!double.IsInfinity(value) && !double.IsNaN(value))
            {
                if (popup.VerticalOffset != value)
                    popup.VerticalOffset = value;
            }
            if (value >= source.ColumnHeaderHeight && value <= (DataGridRect.Bottom - DataGridRect.Top - horizontalScrollBarHeight - source.RowHeight))
            {
                // Grouping is (closed and hidden and recolored) or isMouseReleased; either way the
                // grip is restored, the popup reopened and isMouseReleased cleared.
                if (!popup.IsOpen && handle.Visibility != Visibility.Visible && handleCanvas.Background != handleCanvasBrush || isMouseReleased)
                {
                    if (isMouseReleased) isMouseReleased = false;
                    popup.IsOpen = false;
                    handleCanvas.Background = handleCanvasBrush;
                    handle.Visibility = Visibility.Visible;
                    popup.IsOpen = true;
                }
                if (popup.IsOpen && handle.Visibility == Visibility.Visible && handleCanvas.Background != handleCanvasBrush)
                {
                    handleCanvas.Background = handleCanvasBrush;
                }
            }
            else
            {
                // Outside the band the popup stays in place but shows nothing: transparent
                // background, no cue and no grip.
                handleCanvas.Background = Brushes.Transparent;
                dropCue.Visibility = Visibility.Hidden;
                handle.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Minimizing closes the popup and maximizing reopens it; a return to Normal changes
        /// nothing here.
        /// </summary>
        void window_StateChanged(object sender, EventArgs e)
        {
            Window window = sender as Window;
            if (window.WindowState == WindowState.Minimized)
            {
                if (popup != null)
                {
                    popup.IsOpen = false;
                }
            }
            else if (window.WindowState == WindowState.Maximized)
            {
                if (popup != null)
                {
                    popup.IsOpen = true;
                }
            }
        }

        private void UpdateScrollBarWidthAndHeight()
        {
            UpdateScrollBarHeightsAndWidths();
        }

        /// <summary>
        /// Reads the computed scroll bar visibility of the grid's ScrollViewer and uses system
        /// metrics for their sizes; without such an ancestor the old values stay.
        /// </summary>
        private void UpdateScrollBarHeightsAndWidths()
        {
            var dataGridScrollViewer = source.RowsPresenter.FindAncestor<ScrollViewer>();
            if (dataGridScrollViewer != null)
            {
                horizontalScrollBarHeight = (dataGridScrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible) ? SystemParameters.HorizontalScrollBarHeight : 0;
                verticalScrollBarWidth = (dataGridScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible) ? SystemParameters.VerticalScrollBarWidth : 0;
            }
        }

        /// <summary>
        /// A moved window requests a reposition so the popup follows it.
        /// </summary>
        void window_LocationChanged(object sender, EventArgs e)
        {
            UpdatePopupPosition();
        }

        /// <summary>
        /// Keeps the cue column as wide as the source minus the row header and vertical scroll bar,
        /// clamped at 0, then requests a reposition. grid exists here because this handler is
        /// hooked only after the popup is built.
        /// </summary>
        void source_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (source.ActualWidth > 0)
            {
                double width = source.ActualWidth - rowHeaderWidth - verticalScrollBarWidth;
                grid.ColumnDefinitions[1].Width = new GridLength(width < 0 ? 0 : width);
            }
            UpdatePopupPosition();
        }

        /// <summary>
        /// Tick handler for auto-scroll down. Before position 100 it updates the cue at the bottom
        /// edge, which UpdateDropCue snaps to the last visible row, then scrolls one step. At the
        /// end it pins the popup near the bottom and aligns the cue to the popup's bottom; with 3
        /// rows selected the offset is raised by one row height, (3 - 2) rows.
        /// </summary>
        private void ScrollDown(object sender, EventArgs e)
        {
            // Removing the other direction's handler keeps a single direction ticking.
            timer.Tick -= new EventHandler(ScrollUp);
            if (source.GetVerticalScrollPosition() < 100)
            {
                int destIndex = 0;
                bool isMidOfRow = false;
                object destItem = null;
                bool isUpdated = false;
                bool isInLastPosition = false;
                bool isInFirstQuarter = false;
                bool isInLastQuarter = false;

                Point currentMousePosition = new Point(rowHeaderWidth, UltimateRowPositionExcludingScrollBar + horizontalScrollBarHeight);
                UpdateDropCue(currentMousePosition, ref destIndex, ref destItem, ref isInFirstQuarter, ref isMidOfRow, ref isInLastQuarter, ref isUpdated, ref isInLastPosition);
                RaiseDropCheck(currentMousePosition, destIndex, destItem, isInFirstQuarter, isMidOfRow, isInLastQuarter, isUpdated, isInLastPosition);
                source.ScrollDown();
                hasScrolledDown = true;
            }
            else
            {
                double topValue = PenultimateRowPositionExcludingScrollBar + DataGridRect.Top;

                if (source.SelectedItems.Count > 1)
                {
                    topValue -= (source.RowHeight * (source.SelectedItems.Count - 2));
                }
                SetPopUpVerticalOffset(topValue);

                dropCue.VerticalAlignment = VerticalAlignment.Bottom;
            }
        }

        /// <summary>
        /// Tick handler for auto-scroll up: it updates the cue at Y 0, which UpdateDropCue snaps to
        /// the first visible row, then scrolls one step unless already at 0. Ticks go on until the
        /// next mouse move, a cancel or the release stops the timer.
        /// </summary>
        private void ScrollUp(object sender, EventArgs e)
        {

            timer.Tick -= new EventHandler(ScrollDown);
            int destIndex = 0;
            bool isInLastPosition = false;
            object destItem = null;
            Point currentMousePosition = new Point(rowHeaderWidth, 0);

            bool isInFirstQuarter = false;
            bool isUpdated = false;
            bool isInLastQuarter = false;
            bool isMidOfRow = false;
            UpdateDropCue(currentMousePosition, ref destIndex, ref destItem, ref isInFirstQuarter, ref isMidOfRow, ref isInLastQuarter, ref isUpdated, ref isInLastPosition);
            RaiseDropCheck(currentMousePosition, destIndex, destItem, isInFirstQuarter, isMidOfRow, isInLastQuarter, isUpdated, isInLastPosition);
            if (source.GetVerticalScrollPosition() > 0)
                source.ScrollUp();
        }

        /// <summary>
        /// Detaches the listed handlers from the source, grip canvas and window, stops auto-scroll
        /// and removes the VerticalOffset listener. Removing with a new delegate works because
        /// delegates compare equal when they wrap the same method on the same instance.
        /// Window.GetWindow must still return the same window for its handlers to be removed.
        /// </summary>
        public void Dispose()
        {
            source.VerticalScrollBar.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(VerticalScrollBar_ValueChanged);
            source.LayoutUpdated -= new EventHandler(source_LayoutUpdated);

            source.KeyDown -= new KeyEventHandler(source_KeyDown);
            source.KeyUp -= new KeyEventHandler(source_KeyUp);
            source.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(source_PreviewMouseLeftButtonDown);
            source.SelectionChanged -= new SelectionChangedEventHandler(source_SelectionChanged);
            if (handleCanvas != null)
            {
                handleCanvas.MouseLeftButtonDown -= new MouseButtonEventHandler(canvas_MouseLeftButtonDown);
                handleCanvas.MouseEnter -= new MouseEventHandler(canvas_MouseEnter);
                handleCanvas.MouseLeave -= new MouseEventHandler(canvas_MouseLeave);
                handleCanvas.MouseMove -= new MouseEventHandler(handleCanvas_MouseMove);
            }
            Window window = Window.GetWindow(source);
            if (window != null)
            {
                window.StateChanged -= new EventHandler(window_StateChanged);
                window.LocationChanged -= new EventHandler(window_LocationChanged);
                window.Activated -= new EventHandler(window_Activated);
                window.Deactivated -= new EventHandler(window_Deactivated);
            }
            if (timer.IsEnabled)
            {
                timer.Stop();
                timer.Tick -= new EventHandler(ScrollDown);
                timer.Tick -= new EventHandler(ScrollUp);
            }

            if (popup != null)
            {
                DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(Popup.VerticalOffsetProperty, typeof(Popup));

                descriptor.RemoveValueChanged(popup, new EventHandler(VerticalOffsetPropertyChanged));
            }
            isHandleDragged = false;
            mouseDownPosition = new Point(0, 0);
        }
    }
}
