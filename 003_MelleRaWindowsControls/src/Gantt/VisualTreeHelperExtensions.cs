/*
 * Hit-tests a GanttTableBase to collect the distinct DataGridRows under a point or rectangle. Both
 * overloads clear one shared static list and run VisualTreeHelper.HitTest with the target
 * callback. They return that same list, so each call replaces the previous results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections;

namespace MelleRa.Windows.Controls.Gantt
{
    internal static class VisualTreeHelperExtensions
    {
        static List<UIElement> elements = new List<UIElement>(); 
        static List<DependencyObject> hitResultsList = new List<DependencyObject>();
        internal static IEnumerable<UIElement> FindDataGridRows(this Point point, GanttTableBase subtree)
        {
            elements.Clear();
            VisualTreeHelper.HitTest(subtree, null, target, new PointHitTestParameters(point));

            return elements;
        }

        /// <summary>
        /// Walks each hit visual up to its DataGridRow and adds a row only once. Hits outside any
        /// row are skipped, and Continue keeps testing every visual under the area.
        /// </summary>
        static HitTestResultBehavior target(HitTestResult result)
        {
            var row = Utils.Extensions.FindAncestor<DataGridRow>(result.VisualHit);
            if (!elements.Contains(row) && row != null)
                elements.Add(row);
            
            return HitTestResultBehavior.Continue;
        }

        internal static IEnumerable<UIElement> FindDataGridRows(Rect rect, GanttTableBase subtree)
        {
            elements.Clear();

            var geometry = new RectangleGeometry(rect);

            var parameters = new GeometryHitTestParameters(geometry);

            VisualTreeHelper.HitTest(subtree, null, target, parameters);

            return elements;
        }
    }
}
