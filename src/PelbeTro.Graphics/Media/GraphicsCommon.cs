using System;


namespace PelbeTro.Graphics.Media
{
    /// <summary>
    /// Determines whether to draw arrowheads at the start, end, or both ends of a Shape.
    /// </summary>
    [Flags]
    public enum ArrowEnds
    {
        /// <summary>
        /// Bit flags, so Start and End can be combined and tested with HasFlag.
        /// </summary>
        None = 0x0,
        Start = 0x1,
        End = 0x2,
        /// <summary>
        /// Equals Start | End (0x1 | 0x2), so a value built from both flags compares equal to Both.
        /// </summary>
        Both = 0x3
    }


    /// <summary>
    /// Specifies repeating behavior for a QuintBodySection element.
    /// </summary>
    public enum BodySectionRepeatMode
    {
        /// <summary>
        /// The numeric values match the part counts of the repeat modes from SimpleRepeat upward,
        /// so casts to and from int keep that meaning.
        /// </summary>
        DoNotRepeat = 0,
        SimpleRepeat = 1,
        TwoPartRepeat = 2,
        ThreePartRepeat = 3,
        FourPartRepeat = 4
    }


    /// <summary>
    /// Specifies how multiple ShapePaths are combined together to make a single Shape.
    /// </summary>
    public enum FigureCombineMode
    {
        /// <summary>
        /// Combine the area of multiple ShapePaths together.
        /// </summary>
        Union = 0,
        /// <summary>
        /// Retain just the area that is common to all the ShapePaths.
        /// </summary>
        Intersect = 1,
        /// <summary>
        /// Retain the area where two ShapePaths intersect, but cut out the area where three or more ShapePaths intersect.
        /// </summary>
        Xor = 2,
        /// <summary>
        /// Retain the area of the first ShapePath, but exclude areas covered by any other ShapePaths.
        /// </summary>
        Exclude = 3,
        /// <summary>
        /// Add the area of all ShapePaths in the Shape.
        /// </summary>
        Add = 4
    }
}
