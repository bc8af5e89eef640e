/*
 * Mutable value type with two 32-bit integer coordinates, X then Y.
 */
using System;
using System.Windows;
using Microsoft.Win32;

namespace PelbeTro.Utilities.Helpers
{
    public struct Win32Point
    {
        public Int32 X;
        public Int32 Y;
    }
}
