/*
 * Shows a popup with a progress bar that a dispatcher timer fills one step per tick, and defines
 * an Arc shape that draws a circular stroke between two angles. StartProgressing opens the popup
 * and starts the timer. Each tick raises the bar by one until it reads 100; then ProgressCompleted
 * fires, and CancelProgress stops the timer, resets the bar and closes the popup. IsProgressing
 * mirrors IsOpen, so it turns false only after CancelProgress has run. Arc rebuilds its geometry
 * from its angles, RenderSize and StrokeThickness each time it is rendered or measured.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;

using System.Windows.Threading;

namespace MelleRa.Windows.Controls.Gantt.Controls.Primitives
{
    /// <summary>
    /// Interaction logic for CircularProgressPopup.xaml
    /// </summary>
    public partial class CircularProgressPopup : Popup
    {
        /// <summary>
        /// Shared by StartProgressing and CancelProgress; its ticks run on the dispatcher of the
        /// creating thread, which lets the handler touch progressBar directly.
        /// </summary>
        DispatcherTimer dispatcherTimer = new DispatcherTimer();

        public CircularProgressPopup()
        {
            InitializeComponent();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // From 0, the bar needs 100 ticks to reach 100 and one more tick to raise completion.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 3);
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The exact comparison depends on whole-unit steps from 0 landing on 100.
            if (progressBar.Value == 100)
                OnProgressCompleted(sender, e);
            else
                progressBar.Value += 1;
        }

        public event EventHandler ProgressCompleted;

        public bool IsProgressing
        {
            get { return IsOpen; }
        }

        public void StartProgressing()
        {
            IsOpen = true;
            dispatcherTimer.Start();
        }

        public void CancelProgress()
        {
            dispatcherTimer.Stop();
            // Clearing the event drops every subscriber, so callers must subscribe again before
            // each StartProgressing.
            ProgressCompleted = null;
            progressBar.Value = 0;
            IsOpen = false;
        }

        void OnProgressCompleted(object sender, EventArgs e)
        {
            // Handlers run while the popup is still open and before the bar resets.
            if (ProgressCompleted != null)
                ProgressCompleted.Invoke(this, EventArgs.Empty);
            CancelProgress();
        }
    }

    internal class Arc : Shape
    {
        // StartAngle Property
        public static readonly DependencyProperty StartAngleProperty =
            DependencyProperty.Register("StartAngle", typeof(double), typeof(Arc),
                            new UIPropertyMetadata(90.0, new PropertyChangedCallback(UpdateArc)));

        public double StartAngle
        {
            get { return (double)GetValue(StartAngleProperty); }
            set { SetValue(StartAngleProperty, value); }
        }

        // EndAngle Property
        public static readonly DependencyProperty EndAngleProperty =
          DependencyProperty.Register("EndAngle", typeof(double), typeof(Arc),
                            new UIPropertyMetadata(0.0, new PropertyChangedCallback(UpdateArc)));

        public double EndAngle
        {
            get { return (double)GetValue(EndAngleProperty); }
            set { SetValue(EndAngleProperty, value); }
        }

        protected static void UpdateArc(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // This callback is registered only on Arc properties, so the cast yields an Arc.
            Arc arcShape = d as Arc;
            arcShape.InvalidateVisual();
        }

        // DefiningGeometry Property
        protected override Geometry DefiningGeometry
        {
            get { return this.GetArcGeometry(); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Only the stroke is drawn; no fill brush is passed.
            drawingContext.DrawGeometry(null, new Pen(Stroke, StrokeThickness), GetArcGeometry());
        }

        private Geometry GetArcGeometry()
        {
            StartAngle = 90;

            Point startPoint = PointAtAngle(Math.Min(StartAngle, EndAngle));
            Point endPoint = PointAtAngle(Math.Max(StartAngle, EndAngle));
            // Radii are clamped at 0, so a stroke wider than the control gives a degenerate arc
            // instead of a negative size.
            Size arcSize = new Size(Math.Max(0, (this.RenderSize.Width - this.StrokeThickness) / 2),
                                        Math.Max(0, (this.RenderSize.Height - this.StrokeThickness) / 2));

            bool isLargeArc = (Math.Abs(EndAngle - StartAngle) < 180);

            StreamGeometry geometry = new StreamGeometry();

            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(startPoint, isFilled: false, isClosed: false);
                context.ArcTo(endPoint, arcSize, 0, isLargeArc, SweepDirection.Clockwise, isStroked: true, isSmoothJoin: false);
            }

            // offset by half a pen thickness to center stroke around the arc centerline
            geometry.Transform = new TranslateTransform(this.StrokeThickness / 2, this.StrokeThickness / 2);

            return geometry;
        }

        private Point PointAtAngle(double angle)
        {
            double radianAngle = angle * (Math.PI / 180);
            double radiusX = (this.RenderSize.Width - this.StrokeThickness) / 2;
            double radiusY = (this.RenderSize.Height - this.StrokeThickness) / 2;

            // Y is subtracted because screen y grows downward; e.g. width 100, stroke 10 and 90
            // degrees give radius 45 and the point (45, 0), which the geometry transform shifts to
            // (50, 5).
            double x = radiusX + radiusX * Math.Cos(radianAngle);
            double y = radiusY - radiusY * Math.Sin(radianAngle);

            return new Point(x, y);
        }

    }
}
