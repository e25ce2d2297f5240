using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Draws the whole dependency polyline plus a filled arrowhead at its final point.
    /// </summary>
    internal class PointsToArrowLinePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            PointCollection points = value as PointCollection;

            PathFigure pf = new PathFigure();

            // Checked before any use of points; a null value gives an empty geometry.
            if (points == null)
            {
                return Geometry.Empty;
            }

            if (points.Count > 0)
            {
                pf.StartPoint = points[0];
                if (points.Count > 1)
                {
                    PointCollection secSegs = new PointCollection();
                    for (int i = 1; i < points.Count; i++)
                    {
                        secSegs.Add(points[i]);
                    }
                    PolyLineSegment second = new PolyLineSegment() { Points = secSegs };
                    pf.Segments.Add(second);
                }

            }

            PathGeometry geom = new PathGeometry();
            geom.Figures.Add(pf);


            // The arrow points from the second-last to the last point, e.g. (0,0)→(10,0) puts the
            // tip at (10,0).
            if (points.Count > 1)
            {
                //Add the arrow
                Point arrow_start = points[points.Count-1-1];
                Point arrow_end = points[points.Count-1];


                geom.Figures.Add(GetArrowPathFigure(arrow_start, arrow_end));
            }


            if (geom.Bounds == Rect.Empty)
            {
                return Geometry.Empty;
            }

            return geom;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }


        private const int ArrowSize = 6;
        private const int ArrowAngle = 45;            

        /// <summary>
        /// Builds a closed, filled triangle with its tip at p2, each side ArrowSize long and the
        /// two sides ArrowAngle apart.
        /// </summary>
        public static PathFigure GetArrowPathFigure(Point p1, Point p2)
        {
            const int ArrowSize = 6;
            const int ArrowAngle = 45;

            PathFigure pf = new PathFigure();

            PolyLineSegment seg = new PolyLineSegment();

            Matrix mat = new Matrix();

            // Points back from the tip toward p1; if p1 equals p2 the normalize divides by zero
            // and the points become NaN.
            Vector mathvec = new Vector(p1.X - p2.X, p1.Y - p2.Y);

            mathvec.Normalize();
            mathvec *= ArrowSize;

            // Each side is rotated half the angle, so +22.5° and -22.5° give a 45° opening.
            MatrixRotate(ref mat, ArrowAngle / 2.0);

            pf.StartPoint = p2 + (mathvec * mat);


            seg.Points.Add(p2);

            mat = new Matrix();

            MatrixRotate(ref mat, -ArrowAngle / 2.0);
            seg.Points.Add(p2 + (mathvec * mat));

            pf.Segments.Add(seg);

            pf.IsClosed = true;
            pf.IsFilled = true;
            return pf;
        }

        //Some source code to help with performing calculations & matrix transforms
        #region Math



        /// <summary>
        /// Modify a matrix to a specific Angle
        /// </summary>
        /// <param name="matrix">Input Matrix</param>
        /// <param name="angle">Angle to set (in degrees)</param>
        private static void MatrixRotate(ref Matrix matrix, double angle)
        {
            // Degrees are reduced mod 360 and converted to radians, e.g. 22.5° → about 0.3927 rad.
            angle %= 360;
            angle *= (Math.PI / 180.0);

            double sin, cos;

            sin = Math.Sin(angle);
            cos = Math.Cos(angle);

            matrix.M11 = cos;
            matrix.M12 = sin;
            matrix.M21 = -sin;
            matrix.M22 = cos;
        }

        #endregion

    }

    /// <summary>
    /// A two-dimensional Vector with X & Y components
    /// </summary>
    internal struct Vector
    {
        /// <summary>
        /// Local 2D vector with just the operators the arrow math needs; it shadows
        /// System.Windows.Vector inside this namespace.
        /// </summary>
        internal double _x;
        internal double _y;

        /// <summary>
        /// Initialize a Vector with X & Y values
        /// </summary>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        public Vector(double x, double y)
        {
            _x = x;
            _y = y;
        }

        /// <summary>
        /// Initialize a Vector from a point (Relative to 0,0)
        /// </summary>
        /// <param name="pt"></param>
        public Vector(Point pt)
            : this(pt.X, pt.Y)
        {
            
            
        }

        /// <summary>
        /// The length of the Vector
        /// </summary>
        public double Length
        {
            get
            {
                return Math.Sqrt(_x * _x + _y * _y);
            }
        }

        /// <summary>
        /// Normalizes a vector
        /// </summary>
        public void Normalize()
        {
            // Dividing by the larger component first keeps the squares in Length from overflowing
            // or underflowing before the unit-length division.
            this = this / Math.Max(Math.Abs(this._x), Math.Abs(this._y));
            this = this / this.Length;
        }

        /// <summary>
        /// Perform a scalar divide operation on a vector
        /// </summary>
        /// <param name="vector">Input Vector</param>
        /// <param name="scalar">Scalar to apply</param>
        /// <returns>New Vector (Divided)</returns>
        public static Vector operator /(Vector vector, double scalar)
        {
            return vector * (1.0 / scalar);
        }

        /// <summary>
        /// Perform a scalar multiply operation on a vector
        /// </summary>
        /// <param name="vector">Input Vector</param>
        /// <param name="scalar">Scalar to apply</param>
        /// <returns>New Vector (Multiplied)</returns>
        public static Vector operator *(Vector vector, double scalar)
        {
            return new Vector(vector._x * scalar, vector._y * scalar);
        }

        /// <summary>
        /// Cast Vector to Point
        /// </summary>
        /// <param name="vector">Vector to convert from</param>
        public static explicit operator Point(Vector vector)
        {
            return new Point(vector._x, vector._y);
        }

        /// <summary>
        /// Performs a Multiply operation on a Vector with a Matrix
        /// </summary>
        /// <param name="vector">Vector to transform</param>
        /// <param name="matrix">Matrix to apply</param>
        /// <returns>Resulting vector</returns>
        public static Vector operator *(Vector vector, Matrix matrix)
        {
            // Goes through Point, so the matrix's offset terms are applied as well; in
            // GetArrowPathFigure they are zero.
            return new Vector(matrix.Transform((Point)vector));
        }

        /// <summary>
        /// Performs an addition operation on a Vector and a Point
        /// </summary>
        /// <param name="vector">Vector to offset by</param>
        /// <param name="point">Point in space</param>
        /// <returns>Resulting point</returns>
        public static Point operator +(Vector vector, Point point)
        {
            return new Point(point.X + vector._x, point.Y + vector._y);
        }

        /// <summary>
        /// Performs an addition operation on a Point and a Vector
        /// </summary>
        /// <param name="point">Point in space to start from</param>
        /// <param name="vector">Vector to offset by</param>
        /// <returns>Resulting point</returns>
        public static Point operator +(Point point, Vector vector)
        {
            return vector + point;
        }
    }
}
