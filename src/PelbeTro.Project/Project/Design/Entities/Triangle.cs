/*
 * Supplies a triangle outline for a Shape, built from its current Width and Height;
 * RenderedGeometry calls GetGeometry on every read, so the outline follows size changes without
 * caching.
 */
using PelbeTro.Controls;
using System.Windows;
using System.Windows.Ink;
using PelbeTro.Design;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Extensions;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Markup;

namespace PelbeTro.Project.Design.Entities
{
    public class Triangle : Shape
    {
        /// <summary>
        /// Closed triangle with its apex at the top centre and base along the bottom; for 100 by 80
        /// the points are (50,0), (100,80), (0,80).
        /// </summary>
        internal override Geometry GetGeometry()
        {
            PathGeometry pg = new PathGeometry();
            PathFigure pf = new PathFigure();
            pf.StartPoint = new Point(Width / 2, 0);
            PolyLineSegment ps = new PolyLineSegment();
            // The polyline holds only the two base corners, because the apex is already the
            // figure's start point.
            ps.Points.Add(new Point(Width, Height));
            ps.Points.Add(new Point(0, Height));
            pf.Segments.Add(ps);
            // Closing the figure adds the left edge back to the apex; without it the outline has
            // only two sides.
            pf.IsClosed = true;
            pg.Figures.Add(pf);
            return pg;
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
