/*
 * Mutable value type holding three doubles H, S and L, with no range checks.
 */
namespace PelbeTro.Utilities.Helpers
{
    public struct HSL
    {
        public double H;
        public double S;
        public double L;
    }
}
