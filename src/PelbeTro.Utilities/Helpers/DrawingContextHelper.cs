/*
 * Draws a polyline as separate line segments between neighbouring points, for either a point array
 * or a point collection.
 */
using System.Windows;
using System.Windows.Media;

namespace PelbeTro.Utilities.Helpers
{
    public abstract class DrawingContextHelper
    {
        public static void DrawPolyLine(DrawingContext dc, Pen pen, Point[] points)
        {
            // Starting at index 1 pairs each point with the one before it, so fewer than two
            // points draw nothing.
            for(var k = 1; k < points.Length; k++)
            {
                dc.DrawLine(pen, points[k - 1], points[k]);
            }
        }

        public static void DrawPolyLine(DrawingContext dc, Pen pen, PointCollection points)
        {
            for(var k = 1; k < points.Count; k++)
            {
                dc.DrawLine(pen, points[k -1],points[k]);
            }
        }
    }
}
