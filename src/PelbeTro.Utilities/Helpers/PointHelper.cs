using System;
using System.Windows;

namespace PelbeTro.Utilities.Helpers
{
    /// <summary>
    /// Stateless point maths on WPF Point. No method clamps its parameter, so values outside 0..1
    /// extrapolate.
    /// </summary>
    public static class PointHelper
    {
        /// <summary>
        /// Quadratic Bezier Point calculator.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <param name="point3"></param>
        /// <returns></returns>
        public static Point Bezier(double t, Point point1, Point point2, Point point3)
        {
            // The weights are (1-t)^2, 2t(1-t) and t^2. At t = 0.5 they are 0.25, 0.5 and 0.25,
            // which sum to 1.
            var ti = 1 - t;
            // t*(ti - t) + t expands to 2t - 2t^2, which is the middle weight 2t(1-t).
            var mt = t * (ti - t) + t;
            var mt1 = ti * ti;
            var result = new Point(mt1 * point1.X + mt * point2.X, mt1 * point1.Y + mt * point2.Y);
            // mt1 is reused here for the last weight, t^2.
            mt1 = t * t;
            result.X += (mt1) * point3.X;
            result.Y += (mt1) * point3.Y;
            return result;
        }
        /// <summary>
        /// Cubic Bezier Point calculator
        /// </summary>
        /// <param name="t"></param>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <param name="point3"></param>
        /// <param name="point4"></param>
        /// <returns></returns>
        public static Point Bezier(double t, Point point1, Point point2, Point point3, Point point4)
        {
            // The weights are (1-t)^3, 3(1-t)^2 t, 3(1-t) t^2 and t^3. At t = 0.5 they are 0.125,
            // 0.375, 0.375 and 0.125.
            double u = 1 - t;
            double uu = u * u;
            double uuu = uu * u;
            double t2 = t * t;
            Point p = new Point(uuu * point1.X + 3 * uu * t * point2.X, uuu * point1.Y + 3 * uu * t * point2.Y);
            p.X += 3 * u * t2 * point3.X;
            p.Y += 3 * u * t2 * point3.Y;

            double ttt = t2 * t;

            p.X += ttt * point4.X;
            p.Y += ttt * point4.Y;
            return p;
        }
        /// <summary>
        /// Bilinear Interpolation calculator
        /// </summary>
        /// <param name="u"></param>
        /// <param name="v"></param>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="c"></param>
        /// <param name="d"></param>
        /// <returns></returns>
        public static Point Bilin(double u, double v, Point a, Point b, Point c, Point d)
        {
            // a is weighted (1-u)(1-v), b u(1-v), c (1-u)v and d uv. So (u,v) = (1,0) returns b
            // and (0,1) returns c.
            double cu = 1.0 - u;
            double cv = 1.0 - v;
            double m0 = cv * u;
            Point p = new Point(m0 * b.X, m0 * b.Y);
            m0 = cu * cv;
            double m1 = cu * v;
            p.X += m0 * a.X;
            p.Y += m0 * a.Y;
            p.X += m1 * c.X;
            p.Y += m1 * c.Y;
            m0 = u * v;
            p.X += m0 * d.X;
            p.Y += m0 * d.Y;
            return p;
        }
        /// <summary>
        /// Linear Interpolation calculator
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <param name="alpha"></param>
        /// <returns></returns>
        public static Point Lerp(Point point1, Point point2, double alpha)
        {
            // alpha 0 gives point1 and 1 gives point2.
            return point1 + alpha * (point2 - point1);
        }

        /// <summary>
        /// Returns the euclidian distance between two points 
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <returns></returns>
        public static double Distance(Point point1, Point point2)
        {
            return System.Math.Sqrt(DistanceSquared(point1, point2));
        }

        /// <summary>
        /// Finds the distance of the point to a line
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static double DistanceFromLine(Point pt, Point p1, Point p2)
        {
            Vector diff = pt - p1;
            Vector diff2 = p2 - p1;
            // This projects onto the infinite line, not the segment, so param may leave 0..1. If
            // p1 equals p2 this is 0/0 and the distance is NaN.
            double param = ((diff.X * diff2.X) + (diff.Y * diff2.Y)) / diff2.LengthSquared;
            Point onLine = p1 + param * diff2;
            return Distance(pt, onLine);
        }
        /// <summary>
        /// Squared euclidian distance calculator between two points
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <returns></returns>
        public static double DistanceSquared(Point point1, Point point2)
        {
            double num1 = point1.X - point2.X;
            double num2 = point1.Y - point2.Y;
            return num1 * num1 + num2 * num2;
        }

        /// <summary>
        /// Return the point at the center that is defined by the given points
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <returns></returns>
        public static Point Center(Point point1, Point point2)
        {
            return new Point((point1.X + point2.X) * 0.5, (point1.Y + point2.Y) * 0.5);
        }

        /// <summary>
        /// Returns angle in radians
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="center"></param>
        /// <returns></returns>
        public static double GetAngle(Point p1, Point p2, Point center)
        {
            Vector vector1 = new Vector(p1.X - center.X, p1.Y - center.Y);
            Vector vector2 = new Vector(p2.X - center.X, p2.Y - center.Y);

            // A point equal to center normalizes a zero vector, and the angle comes out NaN.
            vector1.Normalize();
            vector2.Normalize();

            double num1 = VectorHelper.DotProduct(vector1, vector2);

            // Rounding can push the dot product just past ±1, where Acos returns NaN. The result
            // is unsigned, from 0 to π.
            double result = System.Math.Acos(System.Math.Min(System.Math.Max(num1, -1.0), 1.0));

            return result;
        }

        /// <summary>
        /// Bilinear Interpolation calculator between points
        /// </summary>
        /// <param name="p"></param>
        /// <param name="sp1"></param>
        /// <param name="sp2"></param>
        /// <param name="sp3"></param>
        /// <param name="dp1"></param>
        /// <param name="dp2"></param>
        /// <param name="dp3"></param>
        /// <param name="dp4"></param>
        /// <returns></returns>
        public static Point BilinearInterpolation(Point p, Point sp1, Point sp2, Point sp3, Point dp1, Point dp2, Point dp3, Point dp4)
        {
            // v comes from the X offset and u from the Y offset, so sp2 is taken to lie along X
            // from sp1 and sp3 along Y. Zero distances divide by zero.
            double dw = Distance(sp1, sp2);
            double dh = Distance(sp1, sp3);

            double v = (p.X - sp1.X) / dw;
            double u = (p.Y - sp1.Y) / dh;

            Vector vx = new Vector(dp1.X, dp1.Y);
            Vector vy = dp2 - dp1;
            Vector vz = dp3 - dp1;
            // This twist term makes u = v = 1 reduce exactly to dp4. At u = v = 0.5 each
            // destination corner weighs 0.25.
            Vector vm = new Vector(dp1.X - dp2.X - dp3.X + dp4.X, dp1.Y - dp2.Y - dp3.Y + dp4.Y);

            vy = vy * v;
            vz = vz * u;

            vm = vm * v * u;

            Vector r = vx + vy + vz + vm;

            return new Point(r.X, r.Y);
        }

        /// <summary>
        /// Linear Interpolation calculator between points
        /// </summary>
        /// <param name="p"></param>
        /// <param name="sp1"></param>
        /// <param name="sp2"></param>
        /// <param name="sp3"></param>
        /// <param name="dp1"></param>
        /// <param name="dp2"></param>
        /// <param name="dp3"></param>
        /// <param name="dp4"></param>
        /// <returns></returns>
        public static Point LinearInterpolation(Point p, Point sp1, Point sp2, Point sp3, Point dp1, Point dp2, Point dp3, Point dp4)
        {
            // Exact source corners map straight to their destination corners. This also stops p ==
            // sp1 from reaching the zero-vector normalize below.
            if (p.Equals(sp1))
            {
                return dp1;
            }
            if (p.Equals(sp2))
            {
                return dp2;
            }
            if (p.Equals(sp3))
            {
                return dp3;
            }

            Vector aspect = new Vector(Distance(dp1, dp2), Distance(dp1, dp3));
            Vector aspectD = new Vector(Distance(sp1, sp2), Distance(sp1, sp3));

            Vector vDirection = p - sp1;
            // Only the direction of p from sp1 is kept. For example, direction (1, 0) with
            // destination width 100 lands at dp1 + (100, 0), whatever p's distance.
            vDirection.Normalize();

            Point finalPoint = new Point(dp1.X + aspect.X * vDirection.X, dp1.Y + aspect.Y * vDirection.Y);
            return finalPoint;
        }

        /// <summary>
        /// Returns coefficients for (y = ax + b) by given coordinates
        /// </summary>
        /// <param name="P"></param>
        /// <param name="Q"></param>
        /// <param name="a"></param>
        /// <param name="b"></param>
        public static void GetCoefficients(Point P, Point Q, out double a, out double b)
        {
            // P.X equal to Q.X is a vertical line and divides by zero. Example: P (2,5) and Q
            // (0,1) give a = 2 and b = 1.
            a = (P.Y - Q.Y) / (P.X - Q.X);
            b = Q.Y - Q.X * a;
        }

        /// <summary>
        /// This is a point reflection through center: P (3,4) with center (1,1) gives (-1,-2).
        /// </summary>
        public static Point Symetric(Point P, Point center)
        {
            Vector vP = P - center;
            return center - vP;
            
        }

        /// <summary>
        /// Returns the point one unit from center, opposite P. P equal to center gives NaN.
        /// </summary>
        public static Point SymetricDirection(Point P, Point center)
        {
            Vector vP = P - center;
            vP.Normalize();
            return center - vP;
        }
    }
}
