/*
 * Maps points onto contour edges: ContourEdge places a point inside the four-corner shape Point1
 * to Point4 by bilinear interpolation, and ContourPointCollection is a plain list of ContourPoint
 * values with the two List constructors.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;


namespace PelbeTro.Graphics.Media
{
    #region Public types

    public class ContourEdge
    {
        public int StartIndex;
        public Point Point1;
        public Point Point2;
        public Point Point3;
        public Point Point4;
        public double FractionStart;
        public double FractionEnd;
        public double Width;

        /// <summary>
        /// X is rescaled from FractionStart..FractionEnd to 0..1 and Y from 0..Width; Y = 0 lands
        /// on the Point4-Point3 side and Y = Width on the Point1-Point2 side, so (FractionStart, 0)
        /// returns Point4 and (FractionEnd, Width) returns Point2.
        /// </summary>
        public Point Transform(Point point)
        {
            double f1 = (point.X - this.FractionStart) / (this.FractionEnd - this.FractionStart);
            double f2 = point.Y / this.Width;
            Point p1 = this.Point1 + (this.Point2 - this.Point1) * f1;
            Point p2 = this.Point4 + (this.Point3 - this.Point4) * f1;
            return p2 + (p1 - p2) * f2;
        }
    }


    public class ContourPointCollection : List<ContourPoint>
    {
        #region Constructors

        public ContourPointCollection() : base() { }

        public ContourPointCollection(int capacity) : base(capacity) { }

        #endregion
    }


    #endregion
}
