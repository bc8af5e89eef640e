using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using PelbeTro.Plugin;
using PelbeTro.Utilities.Helpers;
using Leadtools;
using Leadtools.ImageProcessing;

namespace PelbeTro.Plugins.BitmapEffects
{
    /// <summary>
    /// Represent a bitmap effect plugin
    /// </summary>
    public abstract class BitmapEffectPlugin : DependencyObject, IBitmapEffectPlugin
    {
        private DependencyPropertyChangedEventHandler _parameterChanged;
        private EventHandler<ProgressEventArgs> _progress;
        private int _lastProgress;

        /// <summary>
        /// apply the current effect
        /// </summary>
        public abstract void Apply(int width, int height, IntPtr pixels);

        /// <summary>
        /// raise when a property change
        /// </summary>
        protected static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BitmapEffectPlugin) d).OnChanged(e);
        }

        /// <summary>
        /// raise when a property has change
        /// </summary>
        protected virtual void OnChanged(DependencyPropertyChangedEventArgs e)
        {
            if (_parameterChanged != null)
                _parameterChanged(this, e);
        }

        /// <summary>
        /// raise progress event
        /// </summary>
        protected void RaiseProgress(RasterCommandProgressEventArgs e)
        {
            // Without a subscriber the command is never cancelled, because e.Cancel is left
            // untouched.
            if (_progress != null)
            {
                ProgressEventArgs ev = new ProgressEventArgs(e.Percent);
                _progress(this, ev);
                // Copies the host's cancel answer back so the running command stops.
                e.Cancel = ev.Cancelled;
            }
        }

        /// <summary>
        /// raise progress event
        /// </summary>
        protected bool RaiseProgress(int percent)
        {
            // Repeated calls with an unchanged percent are dropped and report no cancel, so the
            // host sees each value once.
            if (_progress != null && percent != _lastProgress)
            {
                ProgressEventArgs ev = new ProgressEventArgs(percent);
                _progress(this, ev);
                _lastProgress = percent;
                return ev.Cancelled;
            }
            return false;
        }

        /// <summary>
        /// transform raw pixels into a raster image
        /// </summary>
        public static RasterImage ToRaster(int width, int height, IntPtr pixels, PathGeometry mask)
        {
            // The buffer must hold width*height*4 bytes in BGR order with rows top to bottom; with
            // User memory the raster uses the caller's pixels, so they must stay valid while it is
            // in use.
            RasterImage raster = new RasterImage(RasterMemoryFlags.User, width, height, 32, RasterByteOrder.Bgr, RasterViewPerspective.TopLeft, null, pixels, width * height * 4);

            // A null mask leaves the whole image as the target.
            if (mask != null)
            {
                raster.AddGdiPlusRegionToRegion(null, new System.Drawing.Region(PathGeometryHelper.GetGraphicsPath(mask)), RasterRegionCombineMode.Set);
            }
            return raster;
        }

        /// <summary>
        /// raise when a parameter of the effect change
        /// </summary>
        public event DependencyPropertyChangedEventHandler ParameterChanged
        {
            add { _parameterChanged += value; }
            remove{_parameterChanged -= value;}
        }

        /// <summary>
        /// raise when an asynchronous action happen
        /// </summary>
        public event EventHandler<ProgressEventArgs> Progress
        {
            add { _progress += value; }
            remove { _progress -= value; }
        }

        /// <summary>
        /// apply the current effect
        /// </summary>
        /// <param name="width">width of the image</param>
        /// <param name="height">height of it</param>
        /// <param name="pixels">pixels format</param>
        public virtual unsafe void Apply(ref int width, ref int height, ref byte[] pixels)
        {
            // Pinning keeps the array from moving while the command writes through the raw
            // pointer; the pointer is valid only inside this block.
            fixed (byte* puser = pixels)
            {
                IntPtr pxl = new IntPtr((void*) puser);
                this.Apply(width, height, pxl);
            }
        }
    }
}
