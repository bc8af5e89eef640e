using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

using PelbeTro.Plugin;
using Leadtools;
using Leadtools.ImageProcessing.Effects;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Plugins.BitmapEffects
{
    public abstract class BitmapEffectPlugin : DependencyObject, IBitmapEffectPlugin
    {
        public static Leadtools.RasterImage ToRaster(int width, int height, IntPtr pixels, PathGeometry mask)
        {
            // The raster wraps the caller's buffer (User memory flag), so effects write straight
            // into pixels; the size is 4 bytes per pixel, e.g. 100x50 gives 20000 bytes, and the
            // buffer must be at least that long and stay put while the raster is used.
            RasterImage raster = new RasterImage(RasterMemoryFlags.User, width, height, 32, RasterByteOrder.Bgr, RasterViewPerspective.TopLeft, null, pixels, width * height * 4);
            if (null != mask)
            {
                // The mask path becomes the raster region with Set, replacing any earlier region,
                // so commands touch only pixels inside the mask; a null mask leaves the whole
                // image eligible.
                raster.AddGdiPlusRegionToRegion(null, new System.Drawing.Region(PathGeometryHelper.GetGraphicsPath(mask)), RasterRegionCombineMode.Set);
            }
            return raster;
        }
        // Effect code goes here.
        // After effect is applied plug-in returns the array of bytes via pixels and
        // actual width and height that might be changed e.g. while rotating image
        // See ZalneRaBitmapEffects for examples
        public virtual unsafe void Apply(ref int width, ref int height, ref byte[] pixels)
        {
            // Pinning keeps the array from moving while the IntPtr overload runs; the pointer is
            // only valid inside this block.
            fixed (byte* ptr = pixels)
            {
                IntPtr pix = new IntPtr(ptr);
                this.Apply(width, height, pix);
            }
        }
        public abstract void Apply(int width, int height, IntPtr pixels);
        // BitmapEffectPlugin class extends DependencyObject
        // IMPORTANT: you have to use DependencyProperty class to define the arguments
        // Please see ZalneRaBitmapEffects for code samples


        // event handler and event are used to notify the class that your parameters have been changed
        private event DependencyPropertyChangedEventHandler ParameterChangedHanlder;
        public event DependencyPropertyChangedEventHandler ParameterChanged
        {
            add
            {
                ParameterChangedHanlder += value;
            }
            remove
            {
                ParameterChangedHanlder -= value;
            }
        }

        // Use this static method for processing your parameters
        protected static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BitmapEffectPlugin)d).OnChanged(e);
        }

        // this method calls the event after the each parameter has been set
        protected virtual void OnChanged(DependencyPropertyChangedEventArgs e)
        {
            // Testing for null first avoids a NullReferenceException when nobody has subscribed.
            if (null != this.ParameterChangedHanlder)
            {
                ParameterChangedHanlder(this, e);
            }
        }

        private event EventHandler<ProgressEventArgs> ProgressHandler;
        public event EventHandler<ProgressEventArgs> Progress
        {
            add
            {
                ProgressHandler += value;
            }
            remove
            {
                ProgressHandler -= value;
            }
        }
        /// <summary>
        /// Bridges command progress to subscribers and writes their Cancelled flag back onto the
        /// command's args, so a handler can stop the running command.
        /// </summary>
        protected void RaiseProgress(Leadtools.ImageProcessing.RasterCommandProgressEventArgs e)
        {
            // With no subscriber, Cancel is left untouched and the command runs to the end.
            if (null != ProgressHandler)
            {
                ProgressEventArgs args = new ProgressEventArgs(e.Percent);
                ProgressHandler(this, args);
                e.Cancel = args.Cancelled;
            }
        }
    }

    public delegate void NoArgumentDelegate();
}
