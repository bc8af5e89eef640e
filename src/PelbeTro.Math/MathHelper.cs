using System;
using System.Windows;

namespace PelbeTro.Math
{
    /// <summary>
    /// Represents a small help class for mathematic calculations.
    /// </summary>
    public static class MathHelper
    {

        /// <summary>
        /// Represents the exact value of PI.
        /// </summary>
        public const double PI = 3.14159265358979323846;

        /// <summary>
        /// Evaluates a Bezier at the specified position.
        /// </summary>
        /// <param name="t">The position of interest.</param>
        /// <param name="a">The point at the specified position.</param>
        /// <param name="b">The control point.</param>
        /// <param name="c">The endpoint.</param>
        /// <returns>The point.</returns>
        public static void Bezier(double t, out double a, out double b, out double c)
        {
            // Gives the three quadratic Bernstein weights: a = (1-t)^2, b = 2t(1-t), c = t^2.
            a = 1.0f - t;
            // Computed while a still holds 1 - t, before a is squared below; t(1 - 2t) + t equals
            // 2t(1-t).
            b = t * (a - t) + t;
            a = a * a;
            c = t * t;
        }

        /// <summary>
        /// Evaluates a Bezier at the specified position.
        /// </summary>
        /// <param name="t">The position of interest.</param>
        /// <param name="a">The point at the specified position.</param>
        /// <param name="b">The control point.</param>
        /// <param name="c">The endpoint.</param>
        /// <param name="d">The weight.</param>
        /// <returns>The point.</returns>
        public static void Bezier(double t, out double a, out double b, out double c, out double d)
        {
            // Gives the four cubic Bernstein weights; at t = 0.5 they are 0.125, 0.375, 0.375,
            // 0.125.
            double s = 1.0 - t;
            double tt = t * t;

            // a first holds s^2 so b can reuse it before a becomes s^3.
            a = s * s;
            b = a * t * 3.0;
            a = a * s;
            c = s * tt * 3.0;
            d = tt * t;
        }

        /// <summary>
		/// Bilinear invariant.
		/// </summary>
		/// <param name="u">The position in x direction.</param>
		/// <param name="v">The position in y direction.</param>
		/// <param name="a">Point a.</param>
		/// <param name="b">Point b.</param>
		/// <param name="c">Point c.</param>
		/// <param name="d">Point d.</param>
		public static void Bilin(double u, double v, out double a, out double b, out double c, out double d)
        {
            // Bilinear weights for four corners; they always sum to 1, e.g. u = v = 0.5 gives 0.25
            // each.
            a = 1.0f - v;
            b = a * u;
            c = 1.0f - u;
            a = a * c;
            c = c * v;
            d = u * v;
        }

        /// <summary>
        /// Calculates the cotangent of an angle.
        /// </summary>
        /// <param name="angle">The angle in radian.</param>
        /// <returns></returns>
        public static double Cot(double angle)
        {
            // Divides by sin, so angles that are multiples of PI give an infinite or very large
            // result.
            return System.Math.Cos(angle) / System.Math.Sin(angle);
        }

        /// <summary>
        /// Converts degrees to radian.
        /// </summary>
        /// <param name="angle">The angle.</param>
        public static double Radians(double angle)
        {
            return angle * PI / 180.0;
        }

        /// <summary>
        /// Converts radians to degrees.
        /// </summary>
        /// <param name="angle">The angle.</param>
        public static double Degrees(double angle)
        {
            return angle * 180.0 / PI;
        }

        /// <summary>
        /// Rounds a double value.
        /// </summary>
        /// <param name="x">Value which should be rounded.</param>
        /// <returns>Rounded int.</returns>
        public static int Round(double x)
        {
            // Rounds half away from zero: 2.5 becomes 3 and -2.5 becomes -3; the int cast
            // truncates toward zero.
            return (int)((x < 0) ? x - 0.5f : x + 0.5f);
        }

        /// <summary>
        /// Calculates the smoothstep value.
        /// </summary>
        public static double Smoothstep(double x, double min, double max)
        {
            // Does not clamp, so x outside min to max gives values outside 0 to 1; min equal to
            // max divides by zero.
            return Smoothstep((x - min) / (max - min));
        }

        /// <summary>
        /// Calculates the smoothstep value.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns></returns>
        public static double Smoothstep(double x)
        {
            // Computes 3x^2 - 2x^3, which is 0 at 0, 1 at 1 and 0.5 at 0.5.
            double t0 = x * x;
            double t1 = x * t0;
            return ((-2.0f) * t1) + (3.0f * t0);
        }

        /// <summary>
        /// Gets the fraction. 
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns></returns>
        public static double Frac(double x)
        {
            // Uses Floor, so negative values stay in 0 to 1: Frac(-1.25) is 0.75.
            return x - System.Math.Floor(x);
        }

        /// <summary>
        /// Linear interpolation.
        /// </summary>
        /// <param name="x">First value.</param>
        /// <param name="y">Second value.</param>
        /// <param name="s">Interpolation value.</param>
        /// <returns></returns>
        public static double Lerp(double x, double y, double s)
        {
            return (x + s * (y - x));
        }

        // Do the binary search along the Bezier curve for the requested time.
        // The interval between t0 and t1 is halved until the value of the
        // Bezier curve at its centre is within 0.0001 of the time value.
        public static double Bezier2Time(double x0, double x1, double x2, double x3, double time, ref double t0, ref double t1)
        {
            double tc, xc;

            // Halves the interval each call and narrows it in place through the ref parameters.
            tc = t0 + (t1 - t0) * 0.5f;
            xc = Bezier(x0, x1, x2, x3, tc);

            if (System.Math.Abs(time - xc) > 0.0001)
            {
                if (xc > time)
                {
                    t1 = tc;
                }
                else
                {
                    t0 = tc;
                }
                return Bezier2Time(x0, x1, x2, x3, time, ref t0, ref t1);
            }

            return tc;
        }

        /// <summary>
        /// Clamps a value into a specific range.
        /// </summary>
        /// <param name="x">The value.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <returns>The clapmed value.</returns>
        public static double Clamp(double x, double min, double max)
        {
            if (x < min)
            {
                return min;
            }
            else if (x > max)
            {
                return max;
            }

            return x;
        }

        /// <summary>
        /// Constrains a value to not exceed a maximum and minimum value.
        /// </summary>
        /// <param name="x">The value</param>
        /// <returns></returns>
        public static double Saturate(double x)
        {
            if (x < 0.0f)
            {
                return 0.0f;
            }
            else if (x > 1.0f)
            {
                return 1.0f;
            }

            return x;
        }

        /// <summary>
        /// Remaps a value from a range into another.
        /// This is inverted linear interpolation (Inv Lerp).
        /// </summary>
        /// <param name="x">The value.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <returns></returns>
        public static double Remap(double x, double min, double max)
        {
            return (x - min) / (max - min);
        }

        /// <summary>
        /// Remaps a value from a range into another.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="minIn">The minimum input value.</param>
        /// <param name="maxIn">The maximum input value.</param>
        /// <param name="minOut">The minimum output value.</param>
        /// <param name="maxOut">The maximum output value.</param>
        /// <returns></returns>
        public static double Remap(double value, double minIn, double maxIn, double minOut, double maxOut)
        {
            // Does not clamp: with minIn 0, maxIn 10, minOut 0, maxOut 100, a value of 15 maps to
            // 150.
            return (minOut + (value - minIn) / (maxIn - minIn) * (maxOut - minOut));
        }

        /// <summary>
        /// Calculates the specified value within the given range.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <returns></returns>
        public static double Range(double x, double min, double max)
        {
            // Wraps x into the range with period max - min, e.g. Range(370, 0, 360) is 10 and
            // Range(-10, 0, 360) is 350.
            double d = max - min;

            if (d <= 0)
                throw new ArgumentException("Invalid range.");


            // Floor keeps negative inputs inside the range instead of mirroring them.
            return x - d * System.Math.Floor((x - min) / d);
        }

        /// <summary>
        /// Calculates the specified value within the given range.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <param name="i">The index within the range.</param>
        /// <returns></returns>
        public static double Range(double x, double min, double max,out int i)
        {
            double d = max - min;

            if (d <= 0)
                throw new ArgumentException("Invalid range.");

            double r = x - d * System.Math.Floor((x - min) / d);
            
            // i counts how many whole periods were removed; -10 in 0 to 360 gives i = -1.
            i = Round((x - r) / d);

            return r;
        }

        /// <summary>
        /// Hermite interpolation.
        /// </summary>
        /// <param name="t">The value.</param>
        /// <param name="h1">First interpolation.</param>
        /// <param name="h2">Second interpolation.</param>
        /// <param name="h3">Third interpolation.</param>
        /// <param name="h4">Fourth interpolation.</param>
        public static void Hermite(double t, out double h1, out double h2, out double h3, out double h4)
        {
            // Despite their names, ttt is t^2 and tttt is t^3.
            double ttt = t * t;
            double tttt = t * ttt;

            // Cubic Hermite basis: h1 and h2 weight the end points, h3 and h4 the tangents; at t =
            // 0.5 they are 0.5, 0.5, 0.125, -0.125.
            h2 = 3.0f * ttt - tttt - tttt;
            h1 = 1.0f - h2;
            h4 = tttt - ttt;
            h3 = h4 - ttt + t;
        }

        /// <summary>
        /// Evaluates a Bezier at the specified position.
        /// </summary>
        /// <param name="x0"></param>
        /// <param name="x1"></param>
        /// <param name="x2"></param>
        /// <param name="x3"></param>
        /// <param name="t">The position of interest.</param>
        /// <returns></returns>
        public static double Bezier(double x0, double x1, double x2, double x3, double t)
        {

            // Writes the cubic in power form; it matches the Bernstein form, giving x0 at t = 0
            // and x3 at t = 1.
            double tt = t * t;
            double ttt = t * tt;
            double t1 = 3.0f * (x1 - x0);
            double t2 = 3.0f * (x2 - x1) - t1;
            double t3 = x3 - x0 - t1 - t2;

            return t3 * ttt + t2 * tt + t1 * t + x0;
        }

        /// <summary>
        /// Gets the nearest multiple of the specified divisor closest to the given x value.
        /// </summary>
        /// <param name="x">The value.</param>
        /// <param name="divisor">The divisor.</param>
        /// <returns></returns>
        public static double NearestMultiple(double x, double divisor)
        {
            // Adds half the divisor in the sign of x, so the int cast below rounds to the nearest
            // multiple: 7 with divisor 5 gives 5 and 8 gives 10.
            double divby2 = (x < 0 ? -divisor : divisor) / 2;

            return (int)((x + divby2) / divisor) * divisor;
        }

        /// <summary>
        /// Converts a legacy float value to a byte value.
        /// </summary>
        /// <param name="f">The float value.</param>
        /// <returns></returns>
        public static byte FloatToByte(float f)

        {
            // Clamps to 0 to 1, then truncates, so 0.999 maps to 254 and only 1 or above gives
            // 255.
            return f < 0 ? (byte)0 : f > 1 ? (byte)255 : (byte)(f * 255);
        }

        /// <summary>
        /// Evaluates a cubic bezier with the start point A, the control points D and E
        /// and the end point B at the specified fraction length.
        /// </summary>
        /// <param name="fractionLength">The fraction length.</param>
        /// <param name="Ax">The ax.</param>
        /// <param name="Ay">The ay.</param>
        /// <param name="Bx">The bx.</param>
        /// <param name="By">The by.</param>
        /// <param name="Dx">The dx.</param>
        /// <param name="Dy">The dy.</param>
        /// <param name="Ex">The ex.</param>
        /// <param name="Ey">The ey.</param>
        /// <param name="Cx">The cx.</param>
        /// <param name="Cy">The cy.</param>
        public static void Bezier(double fractionLength, double Ax, double Ay, double Bx, double By, double Dx, double Dy, double Ex, double Ey, out double
            Cx, out double Cy)
        {
            double omT = 1 - fractionLength;
            double omTtimesOmT = omT * omT;
            double omTtimesOmTtimesOmT = omTtimesOmT * omT;

            // The cubic Bernstein form, with A and B as the end points and D and E as the control
            // points.
            Cx = Ax * omTtimesOmTtimesOmT + Dx * 3 * fractionLength * omTtimesOmT + Ex * 3 *
               System.Math.Pow(fractionLength, 2) * omT + Bx * System.Math.Pow(fractionLength, 3);

            Cy = Ay * omTtimesOmTtimesOmT + Dy * 3 * fractionLength * omTtimesOmT + Ey * 3 *
            System.Math.Pow(fractionLength, 2) * omT + By * System.Math.Pow(fractionLength, 3);

        }

        /// <summary>
        /// Quadratics the bezier.
        /// </summary>
        /// <param name="fractionLength">The fraction length.</param>
        /// <param name="Ax">The ax.</param>
        /// <param name="Ay">The ay.</param>
        /// <param name="Bx">The bx.</param>
        /// <param name="By">The by.</param>
        /// <param name="Dx">The dx.</param>
        /// <param name="Dy">The dy.</param>
        /// <param name="Cx">The cx.</param>
        /// <param name="Cy">The cy.</param>
        public static void BezierQuadratic(double fractionLength, double Ax, double Ay, double Bx, double By, double Dx, double Dy, out double Cx, out double Cy)
        {
            double omT = 1 - fractionLength;
            double omTsquared = omT * omT;
            // The quadratic Bernstein form with D as the single control point.
            Cx = omTsquared * Ax + 2 * fractionLength * omT * Dx + System.Math.Pow(fractionLength, 2) * Bx;
            Cy = omTsquared * Ay + 2 * fractionLength * omT * Dy + System.Math.Pow(fractionLength, 2) * By;

        }

        /// <summary>
        /// Gets part1 of bezier from A to C at the specified pos.
        /// </summary>
        /// <param name="pos">The pos.</param>
        /// <param name="Ax">The ax.</param>
        /// <param name="Ay">The ay.</param>
        /// <param name="Bx">The bx.</param>
        /// <param name="By">The by.</param>
        /// <param name="Dx">The dx.</param>
        /// <param name="Dy">The dy.</param>
        /// <param name="Ex">The ex.</param>
        /// <param name="Ey">The ey.</param>
        /// <param name="Xx">The xx.</param>
        /// <param name="Xy">The xy.</param>
        /// <param name="Rx">The rx.</param>
        /// <param name="Ry">The ry.</param>
        /// <param name="Cx">The cx.</param>
        /// <param name="Cy">The cy.</param>
        public static void BezierGetLeftPart(double pos, double Ax, double Ay, double Bx, double By, double Dx, double Dy, double Ex, double Ey, out double
             Xx, out double Xy, out double Rx, out double Ry, out double Cx, out double Cy)
        {
            // Two iterations in-place
            double invT = 1 - pos;
            // X and R are de Casteljau points at pos; X is the first control point of the left
            // piece from A to C.
            Xx = Ax * invT + Dx * pos;
            Xy = Ay * invT + Dy * pos;
            double Yx = Dx * invT + Ex * pos;
            double Yy = Dy * invT + Ey * pos;
            Rx = Xx * invT + Yx * pos;
            Ry = Xy * invT + Yy * pos;

            //Now actual point
            double InvTsquared = invT * invT;
            double InvTthree = InvTsquared * invT;
            // C is the curve point at pos and closes the left piece.
            Cx = Ax * InvTthree + Dx * 3 * pos * InvTsquared + Ex * 3 * System.Math.Pow(pos, 2) * invT + Bx * System.Math.Pow(pos, 3);
            Cy = Ay * InvTthree + Dy * 3 * pos * InvTsquared + Ey * 3 * System.Math.Pow(pos, 2) * invT + By * System.Math.Pow(pos, 3);
        }

        /// <summary>
        /// Gets part2 of bezier from C to B at the specified pos.
        /// </summary>
        /// <param name="pos">The pos.</param>
        /// <param name="Ax">The ax.</param>
        /// <param name="Ay">The ay.</param>
        /// <param name="Bx">The bx.</param>
        /// <param name="By">The by.</param>
        /// <param name="Dx">The dx.</param>
        /// <param name="Dy">The dy.</param>
        /// <param name="Ex">The ex.</param>
        /// <param name="Ey">The ey.</param>
        /// <param name="Yx">The yx.</param>
        /// <param name="Yy">The yy.</param>
        /// <param name="Sx">The sx.</param>
        /// <param name="Sy">The sy.</param>
        /// <param name="Cx">The cx.</param>
        /// <param name="Cy">The cy.</param>
        public static void BezierGetRightPart(double pos, double Ax, double Ay, double Bx, double By, double Dx, double Dy, double Ex, double Ey, out double
            Yx, out double Yy, out double Sx, out double Sy, out double Cx, out double Cy)
        {
            // Two iterations in-place
            double invT = 1 - pos;
            // Y and S are de Casteljau points at pos; S and Y are the control points of the right
            // piece from C to B.
            Yx = Ex * invT + Bx * pos;
            Yy = Ey * invT + By * pos;
            double Zx = Dx * invT + Ex * pos;
            double Zy = Dy * invT + Ey * pos;
            Sx = Zx * invT + Yx * pos;
            Sy = Zy * invT + Yy * pos;

            //Now actual point
            Cx = Ax * System.Math.Pow(invT, 3) + Dx * 3 * pos * System.Math.Pow(invT, 2) + Ex * 3 * System.Math.Pow(pos, 2) * invT + Bx * System.Math.Pow(pos, 3);
            Cy = Ay * System.Math.Pow(invT, 3) + Dy * 3 * pos * System.Math.Pow(invT, 2) + Ey * 3 * System.Math.Pow(pos, 2) * invT + By * System.Math.Pow(pos, 3);
        }


        /// <summary>
        /// Converts a quadratic bezier into a cubic bezier.
        /// </summary>
        /// <param name="P0x">The p0x.</param>
        /// <param name="P0y">The p0y.</param>
        /// <param name="ctrlX">The control xcoordinate.</param>
        /// <param name="ctrlY">The control ycoordinate.</param>
        /// <param name="lastPtX">The last point xcoordinate.</param>
        /// <param name="lastPtY">The last point ycoordinate.</param>
        /// <param name="P1x">out first xcoordinate of the cubic bezier.</param>
        /// <param name="P1y">out first ycoordinate of the cubic bezier.</param>
        /// <param name="P2x">out second xcoordinate of the cubic bezier.</param>
        /// <param name="P2y">out second ycoordinate of the cubic bezier.</param>
        /// <param name="P3x">out third xcoordinate of the cubic bezier.</param>
        /// <param name="P3y">out third ycoordinate of the cubic bezier.</param>
        public static void BezierQuadraticToCubic(double P0x, double P0y, double ctrlX, double ctrlY, double lastPtX, double lastPtY, out double P1x, out double P1y, out double P2x, out double P2y, out double P3x, out double P3y)
        {
            P3x = lastPtX;
            P3y = lastPtY;
            // Cubic control points lie two thirds of the way from each end point to the quadratic
            // control, which gives the same curve.
            P1x = P0x + 2.0 / 3.0 * (ctrlX - P0x);
            P1y = P0y + 2.0 / 3.0 * (ctrlY - P0y);
            P2x = ctrlX + 1.0 / 3.0 * (P3x - ctrlX);
            P2y = ctrlY + 1.0 / 3.0 * (P3y - ctrlY);
        }
    }
}
