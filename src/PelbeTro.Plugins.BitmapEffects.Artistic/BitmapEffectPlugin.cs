using System;
using System.Windows;
using System.Windows.Media;

using PelbeTro.Plugin;
using PelbeTro.Utilities.Helpers;

using Leadtools;
using Leadtools.ImageProcessing;

namespace PelbeTro.Plugins.BitmapEffects
{
	/// <summary>
	/// Class that implements an effect applied to an image.
	/// </summary>
	public abstract class BitmapEffectPlugin : DependencyObject, IBitmapEffectPlugin
	{
        #region Events
        ///<summary>Parameters changed</summary>
        public event DependencyPropertyChangedEventHandler ParameterChanged;
        ///<summary>Progress</summary> 
        public event EventHandler<ProgressEventArgs> Progress;
        #endregion

        #region Methods
        /// <summary>
        /// Remembers the last percent passed to RaiseProgress(int) so that repeated calls with the
        /// same value raise no event.
        /// </summary>
        private int _lastProgress;

		/// <summary>
		/// Called when the value of a parameter changes.
		/// </summary>
        protected static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((BitmapEffectPlugin)d).OnChanged(e);
		}
		/// <summary>
        /// Raises the ParameterChanged event.
		/// </summary>
		/// <remarks>
        /// The OnChanged method can be overridden to interpret
		/// in a different way the values of the parameters.
		/// </remarks>
		/// <param name="e">The event arguments that should be passed
		/// when the ParameterChanged event is fired.</param>
        protected virtual void OnChanged(DependencyPropertyChangedEventArgs e)
		{
			if (ParameterChanged != null)
				ParameterChanged(this, e);
		}

        /// <summary>
        /// Raises the Progress event.
        /// </summary>
        protected void RaiseProgress(RasterCommandProgressEventArgs e)
        {
            // With no subscriber the event is skipped and e.Cancel keeps whatever value the
            // command gave it.
            if (Progress != null)
            {
                ProgressEventArgs args = new ProgressEventArgs(e.Percent);
                Progress(this, args);
                // Copies the subscriber's cancel request back onto the command's arguments, which
                // is how a host can stop a running command.
                e.Cancel = args.Cancelled;
            }
        }
        /// <summary>
        /// Raises the Progress event.
        /// </summary>
        protected bool RaiseProgress(int percent)
        {
            // Duplicate percents are dropped; the first call with 0 is also dropped, since
            // _lastProgress starts at 0.
            if (Progress != null && percent != _lastProgress)
            {
                ProgressEventArgs args = new ProgressEventArgs(percent);
                Progress(this, args);
                _lastProgress = percent;
                // Returns true when a subscriber asked to cancel; the caller has to stop its own
                // loop.
                return args.Cancelled;
            }
            return false;
        }

        /// <summary>
        /// Wraps an image buffer in a Raster image.
        /// </summary>
        public static RasterImage ToRaster(int width, int height, IntPtr pixels, PathGeometry mask)
        {
            // The buffer is wrapped in place rather than copied, as 32-bit BGR top-down, so it
            // must hold width * height * 4 bytes and stay pinned while the image is used. For 100
            // x 50 that is 20000 bytes.
            RasterImage img = new RasterImage(RasterMemoryFlags.User, width, height, 32, RasterByteOrder.Bgr, RasterViewPerspective.TopLeft, null, pixels, width * height * 4);
            if (mask != null)
            {
                // The mask replaces any existing region, so later commands touch only pixels
                // inside the path.
                img.AddGdiPlusRegionToRegion(null, new System.Drawing.Region(PathGeometryHelper.GetGraphicsPath(mask)), RasterRegionCombineMode.Set);
                
            }
            return img;
        }
        #endregion

        #region IBitmapEffectPlugin Members

        /// <summary>
        /// Applies the effect to an image.
        /// </summary>
        /// <param name="pixels">The pointer to the image buffer.</param>
        /// <param name="width">The width of the image.</param>
        /// <param name="height">The height of the image.</param>
        public abstract void Apply(int width, int height, IntPtr pixels);

        /// <summary>
        /// Helper function processing byte array
        /// </summary>
        public virtual void Apply(ref int width, ref int height, ref byte[] pixels)
        {
            unsafe
            {
                // Pins the array so the garbage collector cannot move it while Apply works through
                // the raw pointer; the pointer is valid only inside this block.
                fixed (byte* p = pixels)
                {
                    //the pointer to the pixel's data
                    IntPtr ptr = (IntPtr)p;
                    // Width, height and the array are passed through unchanged, so overrides that
                    // need to resize the image override this method instead.
                    Apply(width, height, ptr);
                }
            }
        }
        #endregion
    }
}
