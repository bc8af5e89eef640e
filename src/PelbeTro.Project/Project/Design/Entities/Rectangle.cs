using System.Windows;
using System.Windows.Media;

namespace PelbeTro.Project.Design.Entities
{
    /// <summary>
    /// A shape filling its whole box, from 0,0 to Width, Height.
    /// </summary>
    public class Rectangle : Shape
    {
        internal override Geometry GetGeometry()
        {
            return new RectangleGeometry(new Rect(0, 0, Width, Height));
        }

        /// <summary>
        /// A fresh geometry is built on every read, so it follows the current Width and Height.
        /// </summary>
        public override Geometry RenderedGeometry
        {
            get
            {
                return GetGeometry();
            }
        }
    }
}
