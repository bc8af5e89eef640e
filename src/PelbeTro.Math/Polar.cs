using System;
using System.Windows;

namespace PelbeTro.Math
{
    /// <summary>
    /// Defines angular and distance coordinates in a polar coordinate system.
    /// </summary>
    public class Polar
    {
        private Point point = new Point();
        private double angle = 0;
        private double radius;
        /// <summary>
        /// Angle is in radians. 1 degree times degToRadCoeff is about 0.01745.
        /// </summary>
        private static double piby2 = System.Math.PI/2;
        private static double degToRadCoeff = (2*System.Math.PI) / 360;
        private static double radToDegCoeff = 1/ ((2*System.Math.PI) / 360);
        #region public methods and properties

        /// <summary>
        /// Initializes a new instance of the Polar class.
        /// </summary>
        public Polar(double angle) : this(angle, 1) { }

        /// <summary>
        /// Initializes a new instance of the Polar class.
        /// </summary>
        public Polar(double angle, double radius)
        {
            this.angle = angle;
            this.radius = radius;
            RefreshPoint();
        }

        /// <summary>
        /// Initializes a new instance of the Polar class.
        /// </summary>
        public Polar(Point point)
        {
            this.point = point;
            RefreshPolar();
        }

        /// <summary>
        /// Get or set the angle in radians of this instance.
        /// </summary>
        public double Angle
        {
            get { return this.angle; }
            // Each setter recomputes the other representation, so Point, Angle and Radius always
            // describe the same location.
            set
            {
                if (this.angle == value) return;
                this.angle = value;
                RefreshPoint();
            }
        }

        /// <summary>
        /// Get or set the radius of this instance.
        /// </summary>
        public double Radius
        {
            get { return this.radius; }
            set
            {
                if (this.radius == value) return;
                this.radius = value;
                RefreshPoint();
            }
        }

        public static double PI2
        {
            get { return 2 * System.Math.PI; }
        }
        public static double PIby2
        {
            get { return piby2; }
        }
        public static double DegToRadCoeff
        {
            get { return degToRadCoeff; }
        }
        public static double RadToDegCoeff
        {
            get { return radToDegCoeff; }
        }


        /// <summary>
        /// Get or set the cartesian position of the polar point.
        /// </summary>
        public Point Point
        {
            get { return point; }
            set
            {
                if (point == value) return;
                this.point = value;
                RefreshPolar();
            }
        }
        #endregion //public methods and properties

        #region private methods
        private void RefreshPoint()
        {
            point.X = System.Math.Cos(angle) * radius;
            point.Y = System.Math.Sin(angle) * radius;
        }

        private void RefreshPolar()
        {
            radius = System.Math.Sqrt(point.X * point.X + point.Y * point.Y);
            angle = System.Math.Atan2(point.Y, point.X);
        }
        #endregion //private methods
    }
}
