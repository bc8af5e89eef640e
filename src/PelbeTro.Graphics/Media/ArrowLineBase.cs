using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PelbeTro.Graphics.Media
{
    /// <summary>
    /// Base of the shapes drawn as a polyline with arrowheads at its ends. A derived class fills
    /// pathfigLine (start point) and polysegLine (following points) and adds pathfigLine to
    /// pathgeo; this class adds the arrowheads.
    /// </summary>
    public abstract class ArrowLineBase : Shape
    {
        protected PathGeometry pathgeo;
        protected PathFigure pathfigLine;
        protected PolyLineSegment polysegLine;

        private PathFigure pathfigHead1;
        private PolyLineSegment polysegHead1;
        private PathFigure pathfigHead2;
        private PolyLineSegment polysegHead2;

        public static readonly DependencyProperty ArrowAngleProperty = DependencyProperty.Register("ArrowAngle", typeof(double), typeof(ArrowLineBase), new FrameworkPropertyMetadata(45.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Gets or sets the angle in degrees between the two sides of an arrowhead.
        /// </summary>
        public double ArrowAngle
        {
            get { return (double)GetValue(ArrowAngleProperty); }
            set { SetValue(ArrowAngleProperty, value); }
        }

        public static readonly DependencyProperty ArrowLengthProperty = DependencyProperty.Register("ArrowLength", typeof(double), typeof(ArrowLineBase), new FrameworkPropertyMetadata(12.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Gets or sets the length of the sides of an arrowhead.
        /// </summary>
        public double ArrowLength
        {
            get { return (double)GetValue(ArrowLengthProperty); }
            set { SetValue(ArrowLengthProperty, value); }
        }

        public static readonly DependencyProperty ArrowEndsProperty = DependencyProperty.Register("ArrowEnds", typeof(ArrowEnds), typeof(ArrowLineBase), new FrameworkPropertyMetadata(ArrowEnds.End, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Gets or sets the ends that carry an arrowhead.
        /// </summary>
        public ArrowEnds ArrowEnds
        {
            get { return (ArrowEnds)GetValue(ArrowEndsProperty); }
            set { SetValue(ArrowEndsProperty, value); }
        }

        public static readonly DependencyProperty IsArrowClosedProperty = DependencyProperty.Register("IsArrowClosed", typeof(bool), typeof(ArrowLineBase), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Gets or sets whether an arrowhead is a closed (and filled) triangle.
        /// </summary>
        public bool IsArrowClosed
        {
            get { return (bool)GetValue(IsArrowClosedProperty); }
            set { SetValue(IsArrowClosedProperty, value); }
        }

        protected ArrowLineBase()
        {
            pathgeo = new PathGeometry();

            pathfigLine = new PathFigure();
            polysegLine = new PolyLineSegment();
            pathfigLine.Segments.Add(polysegLine);

            pathfigHead1 = new PathFigure();
            polysegHead1 = new PolyLineSegment();
            pathfigHead1.Segments.Add(polysegHead1);

            pathfigHead2 = new PathFigure();
            polysegHead2 = new PolyLineSegment();
            pathfigHead2.Segments.Add(polysegHead2);
        }

        /// <summary>
        /// Adds the arrowheads to the line the derived class has put in pathgeo.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                int count = polysegLine.Points.Count;
                if (count > 0)
                {
                    if ((ArrowEnds & ArrowEnds.Start) == ArrowEnds.Start)
                    {
                        Point pt1 = pathfigLine.StartPoint;
                        Point pt2 = polysegLine.Points[0];
                        pathgeo.Figures.Add(CalculateArrow(pathfigHead1, polysegHead1, pt2, pt1));
                    }
                    if ((ArrowEnds & ArrowEnds.End) == ArrowEnds.End)
                    {
                        Point pt1 = count == 1 ? pathfigLine.StartPoint : polysegLine.Points[count - 2];
                        Point pt2 = polysegLine.Points[count - 1];
                        pathgeo.Figures.Add(CalculateArrow(pathfigHead2, polysegHead2, pt1, pt2));
                    }
                }
                return pathgeo;
            }
        }

        /// <summary>
        /// Builds the arrowhead at pt2 of the line that comes from pt1.
        /// </summary>
        private PathFigure CalculateArrow(PathFigure pathfig, PolyLineSegment polyseg, Point pt1, Point pt2)
        {
            Vector back = pt1 - pt2;
            if (back.LengthSquared > 0)
                back.Normalize();
            back *= ArrowLength;

            Matrix matx = new Matrix();
            matx.Rotate(ArrowAngle / 2);
            Vector side1 = matx.Transform(back);
            matx.Rotate(-ArrowAngle);
            Vector side2 = matx.Transform(back);

            polyseg.Points.Clear();
            pathfig.StartPoint = pt2 + side1;
            polyseg.Points.Add(pt2);
            polyseg.Points.Add(pt2 + side2);
            pathfig.IsClosed = IsArrowClosed;
            pathfig.IsFilled = IsArrowClosed;
            return pathfig;
        }
    }
}
