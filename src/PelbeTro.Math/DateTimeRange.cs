/*
 * Specializes the generic range for DateTime values, defaulting to the full inclusive DateTime
 * span and adding the span length and a tick-averaged center.
 */
using System;

namespace PelbeTro.Math
{
    public class DateTimeRange : Range<DateTime>
    {

        public DateTimeRange() : this(DateTime.MinValue, DateTime.MaxValue)
        {

        }

        public DateTimeRange(DateTime min, DateTime max)

            : this(min, RangeLimitType.Include, max, RangeLimitType.Include)
        {

        }

        public DateTimeRange(DateTime min, RangeLimitType minLimit, DateTime max, RangeLimitType maxLimit)

            : base(min, minLimit, max, maxLimit)
        {

        }

        public TimeSpan Span { get => max - min; }

        public override DateTime GetCenter()
        {
            // Averages the two tick counts, e.g. ticks 100 and 300 give 200; the result is built
            // from ticks alone, so its Kind is Unspecified.
            return new DateTime((max.Ticks + min.Ticks) / 2);
        }

        public override DateTime Eval(DateTime value, ref DateTime offset)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
