/*
 * Converts a polyline's points into a geometry that holds only the arrowhead at the line's end.
 * The arrowhead comes from PointsToArrowLinePathConverter.GetArrowPathFigure using the last two
 * points, and ConvertBack is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace MelleRa.Windows.Controls.Gantt
{
    internal class PointsToArrowGeometryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            PointCollection points = value as PointCollection;

            if (points == null)
            {
                return Geometry.Empty;
            }

            PathGeometry geom = new PathGeometry();


            // With fewer than two points there is no direction for the arrowhead, so no figure is
            // added.
            if (points.Count > 1)
            {
                //Add the arrow
                Point arrow_start = points[points.Count-1-1];
                Point arrow_end = points[points.Count-1];


                geom.Figures.Add(PointsToArrowLinePathConverter.GetArrowPathFigure(arrow_start, arrow_end));
            }

            // A path with no drawable extent returns Geometry.Empty, the same result as a null
            // input.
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
    }
}
