/*
 * Specializes the generic range for ints, defaulting to the full inclusive int span.
 */
using System;

namespace PelbeTro.Math
{
    public class IntRange : Range<int>
    {

        public IntRange() : this(int.MinValue, int.MaxValue)
        {

        }

        public IntRange(int min, int max)

            : this(min, RangeLimitType.Include, max, RangeLimitType.Include)
        {

        }

        public IntRange(int min, RangeLimitType minLimit, int max, RangeLimitType maxLimit)

            : base(min, minLimit, max, maxLimit)
        {

        }

        public override int GetCenter()
        {
            // Integer division truncates toward zero, so min 1, max 4 give 2 and min -3, max 0
            // give -1.
            return (max + min) / 2;
        }

        public override int Eval(int value, ref int offset)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
