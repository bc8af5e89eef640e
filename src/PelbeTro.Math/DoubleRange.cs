/*
 * Specializes the generic range for doubles and wraps values periodically into it; the static
 * helpers build a temporary inclusive range and call the instance Eval on it.
 */
using System;

namespace PelbeTro.Math
{
    public class DoubleRange : Range<double>
    {

        public DoubleRange() : this(double.MinValue, double.MaxValue)
        {

        }

        public DoubleRange(double min, double max)

            : this(min, RangeLimitType.Include, max, RangeLimitType.Include)
        {

        }

        public DoubleRange(double min, RangeLimitType minLimit, double max, RangeLimitType maxLimit)

            : base(min, minLimit, max, maxLimit)
        {

        }

        public static double Eval(double value, double min, double max)
        {
            double offset = 0.0f;
            return Eval(value, min, max, ref offset);
        }

        public static double Eval(double value, double min, double max, ref double offset)
        {
            DoubleRange range = new DoubleRange(min, max);
            return range.Eval(value, ref offset);
        }

        public override double GetCenter()
        {
            return (max + min) / 2.0f;
        }

        public override double Eval(double value, ref double offset)
        {
            // Wraps value into the half-open period [Min, Max) by subtracting whole range lengths,
            // e.g. Min 0, Max 10, value 23 gives 23 - 10*2 = 3 and value -4 gives 6; a zero-length
            // range returns Min.
            double d = Max - Min;

            if (d == 0)
            {
                return Min;
            }
            double v = value - d * (float)System.Math.Floor((value - Min) / d);
            return v;
        }
    }
}
