namespace PelbeTro.Utilities.Extensions
{
    /// <summary>
    /// Provides tools for <see cref="double" />.
    /// </summary>
    public static class DoubleExtensions
    {
        private const double Epsilon = 2.2204460492503131e-016;

        /// <summary>
        /// Determines if two values are equal within a few units of double precision, relative to
        /// their size.
        /// </summary>
        public static bool IsClose(this double value1, double value)
        {
            if (value1 == value)
                return true;
            double eps = (System.Math.Abs(value1) + System.Math.Abs(value) + 10.0) * Epsilon;
            double delta = value1 - value;
            return (-eps < delta) && (eps > delta);
        }
    }
}
