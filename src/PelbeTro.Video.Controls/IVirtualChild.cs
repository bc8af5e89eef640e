/*
 * Contract for a VirtualCanvas item that reports its bounds and builds or disposes its visual when
 * asked.
 */
using System;
using System.Windows;

namespace PelbeTro.Video.Controls
{
    public interface IVirtualChild
    {
        // Properties
        Rect Bounds { get; }
        event EventHandler BoundsChanged;
        UIElement Visual { get; }
        
        // Methods
        UIElement CreateVisual(VirtualCanvas parent);
        void DisposeVisual();
    }
}
