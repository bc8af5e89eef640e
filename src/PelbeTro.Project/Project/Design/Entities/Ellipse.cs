/*
 * Gives the ellipse entity its shape: the ellipse filling the rectangle from (0,0) to (Width,
 * Height), so 100 by 50 gives centre (50,25) and radii 50 and 25. RenderedGeometry rebuilds it on
 * every read, so it follows the current size.
 */
using PelbeTro.Design;
using PelbeTro.Controls;
using System.Windows;
using System.Windows.Ink;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Extensions;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Markup;

namespace PelbeTro.Project.Design.Entities
{
    public class Ellipse : Shape
    {
        internal override Geometry GetGeometry()
        {
            return new EllipseGeometry(new Rect(0, 0, Width, Height));
        }

        public override Geometry RenderedGeometry
        {
            get
            {
                return GetGeometry();
            }
        }
    }
}
