/*
 * Base for the color effects: it wraps a 32-bit pixel buffer for the raster library, pins managed
 * arrays for the pointer-based Apply, and relays parameter and progress notifications. Derived
 * effects register their dependency properties with OnPropertyChanged, so any parameter change
 * comes out as ParameterChanged. Library commands report through RaiseProgress, and a handler
 * there can cancel the run. Callers either pass a byte array to the ref overload, which pins it
 * and calls the abstract IntPtr overload, or call that overload directly with memory they keep
 * fixed themselves.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Leadtools;
using Leadtools.ImageProcessing;
using PelbeTro.Plugin;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Plugins.BitmapEffects
{
    /// <summary>
    /// Lets a lambda be passed where Dispatcher.Invoke expects a Delegate; the effects use it to
    /// read their parameters.
    /// </summary>
    public delegate void NoArgumentDelegate();

    public enum Filtering
    {
        Nearest,
        Bilinear,
        Bicubic
    }

    public abstract class BitmapEffectPlugin : DependencyObject, IBitmapEffectPlugin
    {
        #region IBitmapEffectPlugin Members

        #region Parameterization event

        public event DependencyPropertyChangedEventHandler ParameterChanged;

        protected virtual void OnChanged(DependencyPropertyChangedEventArgs e)
        {
            if (ParameterChanged != null)
                ParameterChanged(this, e);
        }

        /// <summary>
        /// Static so it can serve as the PropertyChangedCallback in each derived effect's metadata;
        /// the cast throws InvalidCastException if it is registered on a type that is not a
        /// BitmapEffectPlugin.
        /// </summary>
        protected static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = (BitmapEffectPlugin) d;
            p.OnChanged(e);
        }

        #endregion

        #region Progress

        private int _lastProgress;

        public event EventHandler<ProgressEventArgs> Progress;


        /// <summary>
        /// Copies the handler's Cancelled flag back into e.Cancel so the running raster command
        /// stops. With no subscribers, nothing is set and the command runs to the end.
        /// </summary>
        protected void RaiseProgress(RasterCommandProgressEventArgs e)
        {
            if (Progress != null)
            {
                var ev = new ProgressEventArgs(e.Percent);
                Progress(this, ev);
                e.Cancel = ev.Cancelled;
            }
        }

        /// <summary>
        /// Skips a percentage equal to the last one reported, so a caller may report every row.
        /// Because _lastProgress starts at 0, an initial 0% is never raised. Returns true only when
        /// a handler cancelled.
        /// </summary>
        protected bool RaiseProgress(int percent)
        {
            if (Progress != null && percent != _lastProgress)
            {
                var ev = new ProgressEventArgs(percent);
                Progress(this, ev);
                _lastProgress = percent;
                return ev.Cancelled;
            }
            return false;
        }

        #endregion

        #region Apply effect

        public static RasterImage ToRaster(int width, int height, IntPtr pixels, PathGeometry mask)
        {
            // The buffer length is width*height*4, with no row padding: 10×2 pixels gives 80
            // bytes. A non-null mask replaces the image region (Set mode) with the path's area.
            var image = new RasterImage(RasterMemoryFlags.User, width, height, 32,
                                        RasterByteOrder.Bgr, RasterViewPerspective.TopLeft,
                                        null, pixels, width*height*4);
            if (mask != null)
                image.AddGdiPlusRegionToRegion(null, new System.Drawing.Region(PathGeometryHelper.GetGraphicsPath(mask)), RasterRegionCombineMode.Set);
            return image;
        }

        public virtual unsafe void Apply(ref int width, ref int height, ref byte[] pixels)
        {
            // Pins the array so the garbage collector cannot move it while the pointer overload
            // runs; the pointer is not valid after the block ends.
            fixed (byte* m = pixels)
            {
                IntPtr ptr = (IntPtr) m;
                Apply(width, height, ptr);
            }
        }

        public abstract void Apply(int width, int height, IntPtr pixels);

        #endregion

        #endregion
    }
}
