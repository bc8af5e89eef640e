/*
 * Blur effect plugins that apply raster image-processing commands to a 32-bit BGR pixel buffer of
 * width*height*4 bytes. The abstract base class holds two thread-locked events: dependency
 * property changes are passed on through ParameterChanged, and command progress goes out through
 * Progress, with the subscriber's cancel flag sent back to the command. Each effect reads its
 * parameters on the application dispatcher thread, puts the pixels in a RasterImage, attaches a
 * progress handler, runs its command and then detaches the handler. The base array overload of
 * Apply pins the array and calls the pointer overload; GaussianBlur overrides the array overload
 * instead.
 */
using System;
using System.Windows;
using PelbeTro.Plugin;
using Leadtools;
using Leadtools.ImageProcessing;
using Leadtools.ImageProcessing.Effects;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using PelbeTro.Utilities.Helpers;
using System.Windows.Media;
using System.Drawing;

namespace PelbeTro.Plugins.BitmapEffects
{
	public abstract class BitmapEffectPlugin : DependencyObject, IBitmapEffectPlugin
	{
		/// <summary>
		/// Backing delegate for ParameterChanged; the custom accessors lock on the instance so
		/// handlers added or removed from different threads are not lost.
		/// </summary>
		private DependencyPropertyChangedEventHandler _parameterChanged;
		public event DependencyPropertyChangedEventHandler ParameterChanged { add { lock (this) { _parameterChanged += value; } } remove { lock (this) { _parameterChanged -= value; } } }

		private EventHandler<ProgressEventArgs> _progress;
		public event EventHandler<ProgressEventArgs> Progress { add { lock (this) { _progress += value; } } remove { lock (this) { _progress -= value; } } }

		/// <summary>
		/// Every effect's dependency properties register this as their change callback; the cast
		/// works because each owner type derives from this class.
		/// </summary>
		protected static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((BitmapEffectPlugin)d).OnChanged(e);
		}


		/// <summary>
		/// Virtual so an effect can react to its own parameter changes before or instead of
		/// notifying subscribers.
		/// </summary>
		protected virtual void OnChanged(DependencyPropertyChangedEventArgs e)
		{
			if (_parameterChanged != null)
				_parameterChanged(this, e);
		}

		/// <summary>
		/// Last percent reported through the int overload, used to skip repeated reports; since it
		/// starts at 0, a first report of 0 is not raised.
		/// </summary>
		private int _lastProgress = 0;

		/// <summary>
		/// Adapts a raster command's progress to Progress and writes the subscriber's Cancelled
		/// flag back to e.Cancel so the running command can stop; this overload neither filters nor
		/// updates _lastProgress.
		/// </summary>
		protected void RaiseProgress(RasterCommandProgressEventArgs e)
		{
			if (_progress != null)
			{
				ProgressEventArgs args = new ProgressEventArgs(e.Percent);
				_progress(this, args);
				e.Cancel = args.Cancelled;
			}
		}

		/// <summary>
		/// Returns true only when a subscriber asked to cancel; reporting 40, 40, 41 raises the
		/// event twice, and with no subscribers it always returns false.
		/// </summary>
		protected bool RaiseProgress(int percent)
		{
			if (_progress != null && percent != _lastProgress)
			{
				ProgressEventArgs args = new ProgressEventArgs(percent);
				_progress(this, args);
				_lastProgress = percent;
				return args.Cancelled;
			}
			return false;
		}

		/// <summary>
		/// User memory flags make the image use the caller's buffer, sized width*height*4 (100x50
		/// gives 20000 bytes), so that buffer must stay valid and pinned while the image is used. A
		/// mask is turned into a GDI+ region and set as the image region, replacing any existing
		/// one.
		/// </summary>
		public static RasterImage ToRaster(int width, int height, IntPtr pixels, PathGeometry mask)
		{
			RasterImage image = new RasterImage(RasterMemoryFlags.User, width, height, 32, RasterByteOrder.Bgr, RasterViewPerspective.TopLeft, null, pixels, (UInt32)(width * height * 4));
			if (mask != null)
				image.AddGdiPlusRegionToRegion(null, new Region(PathGeometryHelper.GetGraphicsPath(mask)), RasterRegionCombineMode.Set);

			return image;
		}

		public virtual unsafe void Apply(ref int width, ref int height, ref byte[] pixels)
		{
			// Pinning stops the garbage collector from moving the array while the pointer overload
			// runs; the pointer is valid only inside this block.
			fixed (byte* pPixels = pixels)
			{
				var ptr = (IntPtr)pPixels;
				Apply(width, height, ptr);
			}
		}

		/// <summary>
		/// Implementations get width*height*4 bytes of 32-bit BGR pixels at the given address.
		/// </summary>
		public abstract void Apply(int width, int height, IntPtr pixels);
	}

	public enum Filtering { Nearest, Bilinear, Bicubic, }

	/// <summary>
	/// Parameterless delegate type that lets lambdas be passed to Dispatcher.Invoke, which takes a
	/// Delegate.
	/// </summary>
	public delegate void NoArgumentDelegate();

	[BitmapEffect(Name = "name_gaussianBlur", Category = "cat_blur", Author = "Alex Morgan", Version = "1.0.0.0", Description = "desc_gaussianBlur")]
	public class GaussianBlur : BitmapEffectPlugin
	{
		/// <summary>
		/// Shown as a spin slider limited to 2..64; the metadata default is 2.
		/// </summary>
		[Argument(Name = "argname_dim", Description = "argdesc_dim", ControlType = "SpinSlider", Minimum = 2, Maximum = 64)]
		public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof(Int32), typeof(GaussianBlur), new UIPropertyMetadata(2, new PropertyChangedCallback(OnPropertyChanged)));

		public Int32 Radius
		{
			get { return (Int32)GetValue(RadiusProperty); }
			set { SetValue(RadiusProperty, value); }
		}

		public override void Apply(ref int width, ref int height, ref Byte[] pixels)
		{
			int radius = 0;

			// Dependency properties must be read on their owning thread; Invoke blocks until the
			// lambda has run, so radius is set before the command is built.
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new NoArgumentDelegate(() => { radius = Radius; }));

			// Conventional memory is allocated by the image itself, so the pixels are copied in
			// row by row rather than wrapped.
			RasterImage image = new RasterImage(RasterMemoryFlags.Conventional, width, height, 32, RasterByteOrder.Bgr, RasterViewPerspective.TopLeft, null, IntPtr.Zero, 0);
			for (int i = 0; i < image.Height; i++)
			{
				// Row i starts at byte i*width*4; with width 10, row 3 starts at offset 120 and
				// spans 40 bytes.
				image.SetRow(i, pixels, i * width * 4, width * 4);
			}

			var command = new GaussianCommand(radius);
			command.Progress += new EventHandler<RasterCommandProgressEventArgs>(command_Progress);
			command.Run(image);
			// A new delegate still removes the handler because delegate equality compares target
			// and method.
			command.Progress -= new EventHandler<RasterCommandProgressEventArgs>(command_Progress);

			// Copies width*height*4 bytes of the processed image back into the caller's array,
			// then frees the image's own memory.
			Marshal.Copy(image.Data, pixels, 0, width * height * 4);
			image.Dispose();
		}

		void command_Progress(object sender, RasterCommandProgressEventArgs e)
		{
			RaiseProgress(e);
		}

		#region BitmapEffectPlugin overrides

		public override void Apply(int width, int height, IntPtr pixels)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion
	}

	[BitmapEffect(Name = "name_antialias", Description = "desc_antialias", Category = "cat_blur", Author = "Alex Morgan", Version = "1.0.0.0")]
	public class AntiAlias : BitmapEffectPlugin
	{
		[Argument(Name = "argname_dim", Description = "argdesc_dim", ControlType = "SpinSlider", Minimum = 2, Maximum = 64)]
		public static readonly DependencyProperty DimensionProperty = DependencyProperty.Register("Dimension", typeof(Int32), typeof(AntiAlias), new UIPropertyMetadata(2, new PropertyChangedCallback(OnPropertyChanged)));

		public Int32 Dimension
		{
			get { return (Int32)GetValue(DimensionProperty); }
			set { SetValue(DimensionProperty, value); }
		}

		/// <summary>
		/// Distance 0 and Type2 are fixed; only Dimension comes from the user. The image wraps the
		/// caller's buffer through ToRaster instead of copying it.
		/// </summary>
		public override void Apply(int width, int height, IntPtr pixels)
		{
			int dimension = 0;
			Int32 distance = 0;
			AntiAliasingCommandType antialias = AntiAliasingCommandType.Type2;
			
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new NoArgumentDelegate(() => { dimension = Dimension; }));

			RasterImage image = ToRaster(width, height, pixels, null);
			AntiAliasingCommand command = new AntiAliasingCommand(distance, dimension, antialias);
			command.Progress += new EventHandler<RasterCommandProgressEventArgs>(command_Progress);
			command.Run(image);
			command.Progress -= new EventHandler<RasterCommandProgressEventArgs>(command_Progress);
		}

		void command_Progress(object sender, RasterCommandProgressEventArgs e)
		{
			RaiseProgress(e);
		}
	}

	[BitmapEffect(Name = "name_average", Description = "desc_average", Category = "cat_blur", Author = "Alex Morgan", Version = "1.0.0.0")]
	public class AverageEffect : BitmapEffectPlugin
	{
		[Argument(Name = "argname_dim", Description = "argdesc_dim", ControlType = "SpinSlider", Minimum = 2, Maximum = 64)]
		public static readonly DependencyProperty DimensionProperty = DependencyProperty.Register("Dimension", typeof(Int32), typeof(AverageEffect), new UIPropertyMetadata(2, new PropertyChangedCallback(OnPropertyChanged)));

		public Int32 Dimension
		{
			get { return (Int32)GetValue(DimensionProperty); }
			set { SetValue(DimensionProperty, value); }
		}

		/// <summary>
		/// Same flow as AntiAlias with one parameter: Dimension is read on the dispatcher and
		/// passed to the average command over the wrapped buffer.
		/// </summary>
		public override void Apply(int width, int height, IntPtr pixels)
		{
			int dimension = 0;
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new NoArgumentDelegate(() => { dimension = Dimension; }));

			RasterImage image = ToRaster(width, height, pixels, null);
			AverageCommand command = new AverageCommand(dimension);
			command.Progress += new EventHandler<RasterCommandProgressEventArgs>(command_Progress);
			command.Run(image);
			command.Progress -= new EventHandler<RasterCommandProgressEventArgs>(command_Progress);
		}

		void command_Progress(object sender, RasterCommandProgressEventArgs e)
		{
			RaiseProgress(e);
		}
	}

	[BitmapEffect(Name = "name_motionBlur", Description = "desc_motionBlur", Category = "cat_blur", Author = "Alex Morgan", Version = "1.0.0.0")]
	public class MotionBlur : BitmapEffectPlugin
	{
		[Argument(Name = "argname_dim", Description = "argdesc_dim", ControlType = "SpinSlider", Minimum = 2, Maximum = 64)]
		public static readonly DependencyProperty DimensionProperty = DependencyProperty.Register("argname_dim", typeof(Int32), typeof(MotionBlur), new UIPropertyMetadata(2, new PropertyChangedCallback(OnPropertyChanged)));

		public Int32 Dimension
		{
			get { return (Int32)GetValue(DimensionProperty); }
			set { SetValue(DimensionProperty, value); }
		}

		/// <summary>
		/// Shown as an angle box in degrees limited to -360..360, default 0.
		/// </summary>
		[Argument(Name = "argname_angle", Description = "argdesc_angle", ControlType = "AngleBox", Minimum = -360, Maximum = 360)]
		public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(Double), typeof(MotionBlur), new UIPropertyMetadata(0.0, new PropertyChangedCallback(OnPropertyChanged)));

		public Double Angle
		{
			get { return (Double)GetValue(AngleProperty); }
			set { SetValue(AngleProperty, value); }
		}

		/// <summary>
		/// Shown as a check box, default false.
		/// </summary>
		[Argument(Name = "argname_uniDirectional", ControlType = "CheckBox")]
		public static readonly DependencyProperty UniDirectionalProperty = DependencyProperty.Register("UniDirectional", typeof(Boolean), typeof(MotionBlur), new UIPropertyMetadata(false, new PropertyChangedCallback(OnPropertyChanged)));

		public Boolean UniDirectional
		{
			get { return (Boolean)GetValue(UniDirectionalProperty); }
			set { SetValue(UniDirectionalProperty, value); }
		}

		public override void Apply(int width, int height, IntPtr pixels)
		{
			int dim = 0;
			int angle = 0;
			bool unidir = false;

			// All three parameters are read in one dispatcher call; the angle is scaled by 100 and
			// rounded to an integer, so 45.678 becomes 4568.
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new NoArgumentDelegate(() => { dim = Dimension; angle = (int)System.Math.Round(Angle * 100d); unidir = UniDirectional; }));

			RasterImage image = ToRaster(width, height, pixels, null);
			IRasterCommand command = new MotionBlurCommand(dim, angle ,unidir);
			command.Progress += new EventHandler<RasterCommandProgressEventArgs>(command_Progress);
			command.Run(image);
			command.Progress -= new EventHandler<RasterCommandProgressEventArgs>(command_Progress);

		}

		void command_Progress(object sender, RasterCommandProgressEventArgs e)
		{
			RaiseProgress(e);
		}
	}
}
