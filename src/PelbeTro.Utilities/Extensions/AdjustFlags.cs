using System;

namespace PelbeTro.Utilities.Extensions
{
    /// <summary>
    /// Distinct bits, so they combine (AdjustInPlace | FreezeTransform is 3); zero means no flag.
    /// </summary>
    [Flags]
    public enum AdjustFlags
    {
        AdjustInPlace = 1,
        FreezeTransform = 2,
        IgnoreOffsetDistance = 4
    }
}
