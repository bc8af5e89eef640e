using System.Linq;
using System.Windows.Media;

namespace PelbeTro.Utilities.Extensions
{
    /// <summary>
    /// Provides tools for <see cref="GradientStopCollection" />.
    /// </summary>
    public static class GradientStopCollectionExtensions
    {
        /// <summary>
        /// Returns the colour the gradient shows at offset, blended between the stops on either
        /// side; before the first stop or after the last one it is that stop's colour.
        /// </summary>
        public static Color ColorFromOffset(this GradientStopCollection stops, double offset)
        {
            if (stops == null || stops.Count == 0)
                return Colors.Transparent;
            GradientStop[] sorted = stops.OrderBy(s => s.Offset).ToArray();
            if (offset <= sorted[0].Offset)
                return sorted[0].Color;
            for (int i = 1; i < sorted.Length; i++)
            {
                if (offset <= sorted[i].Offset)
                {
                    GradientStop before = sorted[i - 1];
                    GradientStop after = sorted[i];
                    double span = after.Offset - before.Offset;
                    double t = span > 0 ? (offset - before.Offset) / span : 0;
                    return Color.FromArgb(
                        Lerp(before.Color.A, after.Color.A, t),
                        Lerp(before.Color.R, after.Color.R, t),
                        Lerp(before.Color.G, after.Color.G, t),
                        Lerp(before.Color.B, after.Color.B, t));
                }
            }
            return sorted[sorted.Length - 1].Color;
        }

        private static byte Lerp(byte from, byte to, double t)
        {
            return (byte)System.Math.Round(from + (to - from) * t);
        }
    }
}
