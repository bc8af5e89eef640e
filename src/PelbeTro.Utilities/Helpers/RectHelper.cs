/*
 * Builds rectangles centered on a point from either a size or a radius, and returns a rectangle's
 * center through an extension method.
 */
using System.Windows;
using PelbeTro.Utilities.Extensions;

namespace PelbeTro.Utilities.Helpers
{
    public static class RectHelper
    {
        public static Point Center(Rect rect)
        {
            return rect.Center();
        }

        public static Rect FromCenterSize(Point center, Size size)
        {
            // Subtracting half of each dimension centers the rectangle; for example, center
            // (10,10) with size 4x2 gives Rect(8,9,4,2).
            return new Rect(center.X - size.Width * 0.5, center.Y - size.Height * 0.5, size.Width, size.Height);
        }

        public static Rect FromCenterRadius(Point center, double radius)
        {
            return new Rect(center.X - radius, center.Y - radius, radius * 2, radius * 2);
        }
    }
}
