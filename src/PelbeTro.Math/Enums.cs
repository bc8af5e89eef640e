using System;

namespace PelbeTro.Math
{
    #region Envelope Enum
    public enum Behavior
    {
        Reset,
        Constant,
        Repeat,
        Oscillate,
        OffsetRepeat,
        Linear
    }
    public enum EnvelopeBehavior
    {
        Reset,
        Constant,
        Repeat,
        Oscillate,
        OffsetRepeat,
        Linear
    }
    /// <summary>
    /// BezierSpline is pinned to 3, so Linear is 4 and Stepped is 5, and 2 has no name.
    /// IncomingCurves numbers its members differently, so do not cast between the two.
    /// </summary>
    public enum EnvelopeShape
    {
        TCBSpline,
        HermiteSpline,
        BezierSpline = 3,
        Linear,
        Stepped
    }
    public enum IncomingCurves
    {
        TcbSpline,
        HermiteSpline,
        BezierSpline,
        Linear,
        Stepped,
        Bezier
    }
    #endregion

    #region RangeIndicator Enum
    public enum RangeLimitType
    {
        /// <summary> None: The item can not be in range </summary>
        None,
        /// <summary> Include: The item is in range, including inferior or superior limit </summary>
        Include,
        /// <summary> Exclude: The item is in range, no intervalle bounds. </summary>
        Exclude
    }
    #endregion
}
