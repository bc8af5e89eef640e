using System.Windows;
using System.Windows.Media;

namespace PelbeTro.Utilities.Helpers
{
    /// <summary>
    /// Relates a visual to the screen, here the coordinate space of the root of its visual tree.
    /// </summary>
    public static class VisualHelper
    {
        /// <summary>
        /// Returns the transform that maps screen (root) coordinates into the visual's own
        /// coordinates. A visual outside any tree gets the identity.
        /// </summary>
        public static Transform TransformFromScreen(Visual visual)
        {
            Matrix matrix = TransformToScreen(visual);
            if (matrix.HasInverse)
                matrix.Invert();
            return new MatrixTransform(matrix);
        }

        /// <summary>
        /// Returns how many of the visual's units make one screen unit along X and Y, so a size
        /// multiplied by it keeps the same on-screen size at any zoom.
        /// </summary>
        public static Vector ScaleToScreenXY(Visual visual)
        {
            Matrix matrix = TransformToScreen(visual);
            double sx = System.Math.Sqrt(matrix.M11 * matrix.M11 + matrix.M12 * matrix.M12);
            double sy = System.Math.Sqrt(matrix.M21 * matrix.M21 + matrix.M22 * matrix.M22);
            return new Vector(sx > 0 ? 1.0 / sx : 1.0, sy > 0 ? 1.0 / sy : 1.0);
        }

        /// <summary>
        /// Same as ScaleToScreenXY along X.
        /// </summary>
        public static double ScaleToScreen(Visual visual)
        {
            return ScaleToScreenXY(visual).X;
        }

        private static Matrix TransformToScreen(Visual visual)
        {
            Visual root = visual;
            DependencyObject parent = VisualTreeHelper.GetParent(visual);
            while (parent != null)
            {
                if (parent is Visual)
                    root = (Visual)parent;
                parent = VisualTreeHelper.GetParent(parent);
            }
            if (root == visual)
                return Matrix.Identity;
            Transform transform = visual.TransformToAncestor(root) as Transform;
            return transform != null ? transform.Value : Matrix.Identity;
        }
    }
}
