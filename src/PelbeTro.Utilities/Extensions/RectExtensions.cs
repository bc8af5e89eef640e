/*
 * Extension methods on WPF Rect that locate eight resize handles around a rectangle and hit-test a
 * point against them. Handles are numbered like a numeric keypad: 7, 8, 9 along the top, 4 and 6
 * at the side midpoints, and 1, 2, 3 along the bottom; 5 is unused. The hit test returns one of
 * these numbers, 10 for an extra handle to the right, or -1, and GetHandle(int) turns a number
 * back into its point.
 */
using System.Windows;

namespace PelbeTro.Utilities.Extensions
{
    public static class RectExtensions
    {
        public static Point Center(this Rect rect)
        {
            return new Point(rect.X + rect.Width * 0.5, rect.Y + rect.Height * 0.5);
        }
        public static Point TopCenter(this Rect rect)
        {
            return new Point(rect.X + rect.Width * 0.5, rect.Y);
        }
        public static Point MiddleLeft(this Rect rect)
        {
            return new Point(rect.X, rect.Y + rect.Height * 0.5);
        }
        public static Point MiddleRight(this Rect rect)
        {
            return new Point(rect.X + rect.Width, rect.Y + rect.Height * 0.5);
        }
        public static Point BottomCenter(this Rect rect)
        {
            return new Point(rect.X + rect.Width * 0.5, rect.Y + rect.Height);
        }
        /// <summary>
        /// Throws InvalidOperationException for any number outside the eight handles, including 5
        /// and the 10 that the hit test can return.
        /// </summary>
        public static Point GetHandle(this Rect rect, int i)
        {
            switch (i)
            {
                case 1:
                    return rect.BottomLeft;
                case 2:
                    return rect.BottomCenter();
                case 3:
                    return rect.BottomRight;
                case 4:
                    return rect.MiddleLeft();
                case 6:
                    return rect.MiddleRight();
                case 7:
                    return rect.TopLeft;
                case 8:
                    return rect.TopCenter();
                case 9:
                    return rect.TopRight;
                default:
                    throw new System.InvalidOperationException("Bad index!");
            }
        }
        public static int GetHandle(this Rect rect, Point hitPoint, double radius, double rotationOffset)
        {
            // Squared distances are compared against radius squared, so no square root is needed;
            // radius 4 gives 16, and a point 3 units from a handle (9) hits. Corners are checked
            // first, then midpoints, so on a small rect with overlapping circles the earlier
            // handle wins.
            double r = radius * radius;

            // bottom -right
            if (hitPoint.DistanceSquared(rect.BottomRight) <= r) return 3;

            // top -left
            if ((hitPoint.DistanceSquared(rect.TopLeft) <= r)) return 7;
            // top - right
            if ((hitPoint.DistanceSquared(rect.TopRight) <= r)) return 9;

            // bottom -left
            if ((hitPoint.DistanceSquared(rect.BottomLeft) <= r)) return 1;

            // middle -top
            if ((hitPoint.DistanceSquared(rect.TopCenter()) <= r)) return 8;

            // middle -left
            if ((hitPoint.DistanceSquared(rect.MiddleLeft()) <= r)) return 4;

            // middle -right
            if ((hitPoint.DistanceSquared(rect.MiddleRight()) <= r)) return 6;

            //middle -bottom
            if ((hitPoint.DistanceSquared(rect.BottomCenter()) <= r)) return 2;

            // Only a positive offset enables handle 10, which sits rotationOffset units right of
            // the middle-right handle; with no match, -1 is returned.
            if (rotationOffset > 0) if ((hitPoint.DistanceSquared(rect.MiddleRight() + new Vector(rotationOffset, 0)) <= r)) return 10;

            return -1;
        }

        /// <summary>
        /// Passing -1 means handle 10 is never tested.
        /// </summary>
        public static int GetHandle(this Rect rect, Point hitPoint, double radius)
        {
            return rect.GetHandle(hitPoint, radius, -1);
        }
    }
}
