/*
 * Models an interval over any comparable type whose ends are each included, excluded or left open.
 * Bounds and limit kinds change through properties that raise events only on an actual change; the
 * constructors set fields directly and raise nothing. Contains, equality, hashing and ToString all
 * read the same four fields, while the center and Eval mapping are left to subclasses.
 */
using System;
using System.Text;

namespace PelbeTro.Math
{
    /// <summary>
    /// Non-generic root so ranges of different element types can share one declared type.
    /// </summary>
    public abstract class Range
    {
        protected Range() { }
    }

    public abstract class Range<T> : Range, IEquatable<Range<T>>
        where T : IComparable<T>, IEquatable<T>
    {

        protected RangeLimitType minLimit;
        protected RangeLimitType maxLimit;

        protected T min;
        protected T max;

        /// <summary>
        /// Handlers receive null instead of EventArgs, and a subclass that assigns the protected
        /// fields directly bypasses these events.
        /// </summary>
        public event EventHandler MinChanged;

        public event EventHandler MaxChanged;

        public event EventHandler MinLimitChanged;

        public event EventHandler MaxLimitChanged;

        public Range(T min, T max)
            : this(min, RangeLimitType.Include, max, RangeLimitType.Include)
        {

        }

        public Range(RangeLimitType minLimit, T min, T max, RangeLimitType maxLimit)
            : this(min, minLimit, max, maxLimit)
        {

        }

        public Range(T min, RangeLimitType minLimit, T max, RangeLimitType maxLimit)
        {
            this.minLimit = minLimit;
            this.maxLimit = maxLimit;

            this.min = min;
            this.max = max;
        }

        public bool Contains(T value)
        {
            // Two open ends accept every value, regardless of min and max.
            if (minLimit == RangeLimitType.None && maxLimit == RangeLimitType.None)
                return true;

            // Handles an open or inclusive lower end: value must be at least min unless that end
            // is open, then pass the upper-end test, e.g. [1;5[ accepts 1 but rejects 5.
            if (minLimit == RangeLimitType.None || minLimit == RangeLimitType.Include)
                if (minLimit == RangeLimitType.None || min.CompareTo(value) <= 0)
                    if (maxLimit == RangeLimitType.None || (maxLimit == RangeLimitType.Exclude && max.CompareTo(value) > 0) || (maxLimit == RangeLimitType.Include && max.CompareTo(value) >= 0))
                        return true;

            // An excluded lower end needs min strictly below value, so ]1;5] rejects 1 and accepts
            // 5; a limit value other than the three handled falls through to false.
            if (minLimit == RangeLimitType.Exclude)
                if (min.CompareTo(value) < 0)
                    if (maxLimit == RangeLimitType.None || (maxLimit == RangeLimitType.Exclude && max.CompareTo(value) > 0) || (maxLimit == RangeLimitType.Include && max.CompareTo(value) >= 0))
                        return true;

            return false;
        }

        public RangeLimitType MinLimit
        {
            get => minLimit;
            set
            {
                // Setting the same value again changes nothing and raises no event.
                if (!value.Equals(minLimit))
                {
                    minLimit = value;
                    MinLimitChanged?.Invoke(this, null);
                }
            }
        }

        public RangeLimitType MaxLimit
        {
            get => maxLimit;
            set
            {
                if (!value.Equals(maxLimit))
                {
                    maxLimit = value;
                    MaxLimitChanged?.Invoke(this, null);
                }
            }
        }

        public T Min
        {
            get => min;
            set
            {
                if (!value.Equals(min))
                {
                    min = value;
                    MinChanged?.Invoke(this, null);
                }
            }
        }

        public T Max
        {

            get => max;

            set
            {
                if (!value.Equals(max))
                {
                    max = value;
                    MaxChanged?.Invoke(this, null);
                }
            }
        }

        public abstract T GetCenter();

        public abstract T Eval(T value, ref T offset);

        public override int GetHashCode()
        {
            // Adds the hashes of all four fields that Equals compares, so equal ranges hash alike.
            return minLimit.GetHashCode() + min.GetHashCode() + max.GetHashCode() + maxLimit.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (!(obj is Range<T>))
                return false;

            // Routes to the explicit IEquatable implementation, which is reachable only through
            // the interface, so a plain range.Equals(other) call arrives here first.
            return ((IEquatable<Range<T>>)this).Equals(obj as Range<T>);
        }

        bool IEquatable<Range<T>>.Equals(Range<T> other)
        {
            if (other == null)
                return false;

            // Two ranges of the same T are equal when bounds and limit kinds match, even if they
            // are different subclasses.
            if (other.min.Equals(min) &&
                other.max.Equals(max) &&
                other.minLimit == minLimit &&
                other.maxLimit == maxLimit)
                return true;

            return false;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();


            // Included ends use facing brackets and excluded or open ends reversed ones, e.g.
            // inclusive 1 to 5 gives [1;5], an excluded min gives ]1;5], and open ends omit the
            // bound, so both open gives ];[.
            if (minLimit == RangeLimitType.None)
            {
                builder.Append("]");
            }
            else
            {
                if (minLimit == RangeLimitType.Exclude)
                {
                    builder.Append(']');
                }
                else if (minLimit == RangeLimitType.Include)
                {
                    builder.Append('[');
                }

                builder.Append(min.ToString());
            }

            builder.Append(';');

            if (maxLimit == RangeLimitType.None)
            {
                builder.Append("[");
            }
            else
            {
                builder.Append(max.ToString());

                if (maxLimit == RangeLimitType.Exclude)
                {
                    builder.Append('[');
                }
                else if (maxLimit == RangeLimitType.Include)
                {
                    builder.Append(']');
                }
            }

            return builder.ToString();
        }


    }
}
