using System;

namespace PelbeTro.Utilities.Extensions
{
    /// <summary>
    /// Distinct bits, so both combine as 3; zero means neither flag.
    /// </summary>
    [Flags]
    public enum AdjustFlags
    {
        AdjustInPlace = 1,
        FreezeTransform = 2
    }
}
