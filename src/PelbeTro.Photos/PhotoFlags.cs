/*
 * Declares photo-state bit flags, a parameterless delegate type, and three photo orientation
 * codes.
 */
using System;

namespace PelbeTro.Photos
{
    [Flags]
    public enum PhotoFlags
    {
        None = 0,
        IsLargeImageDisposed = 1,
        IsImageDisposed = 2

    }

    public delegate void NoArgumentDelegate();

    public enum PhotoOrientation:short
    {
        Straight = 1,
        Left = 6,
        Right = 8
    }
}
