/*
 * Rotates an image with the LEADTOOLS RotateCommand, either by a user-chosen angle or by a fixed
 * quarter or half turn. Each effect wraps the caller's pixels with ToRaster and runs the command,
 * forwarding its progress through RaiseProgress. Where the size can change, it rebuilds the pixel
 * array from the rotated image and reports the new width and height through the ref parameters.
 * Rotate alone reads settings from dependency properties, and it does that read on the application
 * dispatcher before touching the pixels.
 */
using System;
using System.Windows;
using System.Windows.Media;
using PelbeTro.Plugin;
using Leadtools;
using Leadtools.ImageProcessing;
using System.Runtime.InteropServices;

namespace PelbeTro.Plugins.BitmapEffects
{
    /// <summary>
    /// Rotates by any angle. The angle, fill color and filtering are dependency properties tagged
    /// with Argument so they can be edited, and each is registered with OnPropertyChanged so that
    /// edits trigger it.
    /// </summary>
    [BitmapEffect(Name=@"name_rotate", Description=@"desc_rotate", Category=@"cat_adjust", Author=@"Sample Author", Version=@"1.0.0.0")]
    public class Rotate : BitmapEffectPlugin
    {
        /// <summary>
        /// Angle in degrees, bounded by the editor to -360..360 and defaulting to 0; Apply turns it
        /// into hundredths of a degree.
        /// </summary>
        [Argument(Name = "argname_angle", Description = "argdesc_angle", ControlType="AngleBox", Minimum=-360D, Maximum=360D)]
        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(double), typeof(Rotate), new UIPropertyMetadata(0.0, OnPropertyChanged));

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        /// <summary>
        /// Color for the corners the rotation uncovers, black by default; its alpha is passed to
        /// the command along with red, green and blue.
        /// </summary>
        [Argument(Name = "argname_fillColor", ControlType = "ColorBox")]
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(Rotate), new UIPropertyMetadata(Colors.Black, OnPropertyChanged));

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// Bilinear by default; Apply maps it to a smoothing flag.
        /// </summary>
        [Argument(Name = "argname_filtering", ControlType = "ComboBox")]
        public static readonly DependencyProperty FilteringProperty =
            DependencyProperty.Register("Filtering", typeof(Filtering), typeof(Rotate), new UIPropertyMetadata(Filtering.Bilinear, OnPropertyChanged));

        public Filtering Filtering
        {
            get { return (Filtering)GetValue(FilteringProperty); }
            set { SetValue(FilteringProperty, value); }
        }

        public override void Apply(int width, int height, IntPtr pixels)
        {
        }

        /// <summary>
        /// Reads the settings, rotates, then replaces all three ref arguments with the values for
        /// the rotated, possibly larger image.
        /// </summary>
        public override unsafe void Apply(ref int width, ref int height, ref byte[] pixels)
        {
            int angle = 0;
            Color color = Colors.Black;
            // Resize lets the canvas grow to hold the rotated corners. A Filtering value other
            // than Bilinear or Bicubic adds no smoothing flag.
            RotateCommandFlags flags = RotateCommandFlags.Resize;

            // WPF dependency properties can only be read on their owning thread. The values are
            // therefore copied into locals inside a synchronous Invoke, and the properties are not
            // touched again afterwards.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new NoArgumentDelegate(delegate
                {
                    // The command takes hundredths of a degree: 30.25 becomes 3025 and -45.5
                    // becomes -4550. Digits beyond the second decimal are rounded away.
                    angle = (int)System.Math.Round(Angle * 100);
                    color = Color;
                    if (Filtering == Filtering.Bilinear)
                        flags |= RotateCommandFlags.Resample;
                    else if (Filtering == Filtering.Bicubic)
                        flags |= RotateCommandFlags.Bicubic;
                }));

            // Pinning keeps the array from moving while ToRaster and the command use its address.
            fixed (byte* pointer = pixels)
            {
                RasterImage image = ToRaster(width, height, (IntPtr)pointer, null);
                RotateCommand command = new RotateCommand(angle, flags,
                    new RasterColor(color.A, color.R, color.G, color.B));
                command.Progress += new EventHandler<RasterCommandProgressEventArgs>(command_Progress);
                command.Run(image);
                command.Progress -= command_Progress;
                // With Resize the size may change. For example, 100x50 rotated by 90 degrees
                // becomes 50x100, and by 45 degrees both sides grow.
                width = image.Width;
                height = image.Height;
                // The new buffer holds four bytes per pixel for the rotated size and is filled
                // from the image data, so the caller's array is replaced rather than reused.
                pixels = new byte[width * height * 4];
                Marshal.Copy((IntPtr)image.Data, pixels, 0, pixels.Length);
            }
        }

        /// <summary>
        /// Forwards command progress to the plugin's listeners; it is attached only for the
        /// duration of Run.
        /// </summary>
        private void command_Progress(object sender, RasterCommandProgressEventArgs e)
        {
            RaiseProgress(e);
        }
    }

    [BitmapEffect(Name=@"name_rotate90cw", Description=@"desc_rotate90cw", Category=@"cat_adjust", Author=@"Sample Author", Version=@"1.0.0.0")]
    public class Rotate90CWEffect : BitmapEffectPlugin
    {
        public override void Apply(int width, int height, IntPtr pixels)
        {
        }

        public override unsafe void Apply(ref int width, ref int height, ref byte[] pixels)
        {
            fixed (byte* pointer = pixels)
            {
                RasterImage image = ToRaster(width, height, (IntPtr)pointer, null);
                // 9000 is 90 degrees in the command's hundredths. Resize lets width and height
                // swap, so 640x480 comes back as 480x640.
                RotateCommand command = new RotateCommand(9000, RotateCommandFlags.Resize,
                    new RasterColor(0, 0, 0, 0));
                command.Progress += new EventHandler<RasterCommandProgressEventArgs>(command_Progress);
                command.Run(image);
                command.Progress -= command_Progress;
                width = image.Width;
                height = image.Height;
                pixels = new byte[width * height * 4];
                Marshal.Copy((IntPtr)image.Data, pixels, 0, pixels.Length);
            }
        }

        /// <summary>
        /// Same forwarding as in Rotate, attached only around Run.
        /// </summary>
        private void command_Progress(object sender, RasterCommandProgressEventArgs e)
        {
            RaiseProgress(e);
        }
    }

    [BitmapEffect(Name=@"name_rotate90ccw", Description=@"desc_rotate90ccw", Category=@"cat_adjust", Author=@"Sample Author", Version=@"1.0.0.0")]
    public class Rotate90CCWEffect : BitmapEffectPlugin
    {
        public override void Apply(int width, int height, IntPtr pixels)
        {
        }

        public override unsafe void Apply(ref int width, ref int height, ref byte[] pixels)
        {
            fixed (byte* pointer = pixels)
            {
                RasterImage image = ToRaster(width, height, (IntPtr)pointer, null);
                // 27000 is 270 degrees, the opposite quarter turn to Rotate90CWEffect; the
                // remaining steps match it.
                RotateCommand command = new RotateCommand(27000, RotateCommandFlags.Resize,
                    new RasterColor(0, 0, 0, 0));
                command.Progress += new EventHandler<RasterCommandProgressEventArgs>(command_Progress);
                command.Run(image);
                command.Progress -= command_Progress;
                width = image.Width;
                height = image.Height;
                pixels = new byte[width * height * 4];
                Marshal.Copy((IntPtr)image.Data, pixels, 0, pixels.Length);
            }
        }

        private void command_Progress(object sender, RasterCommandProgressEventArgs e)
        {
            RaiseProgress(e);
        }
    }

    [BitmapEffect(Name=@"name_rotate180", Description=@"desc_rotate180", Category=@"cat_adjust", Author=@"Sample Author", Version=@"1.0.0.0")]
    public class Rotate180Effect : BitmapEffectPlugin
    {
        /// <summary>
        /// A half turn keeps width and height, so this overload without ref parameters is enough,
        /// Resize is left off, and no new array is produced.
        /// </summary>
        public override void Apply(int width, int height, IntPtr pixels)
        {
            RasterImage image = ToRaster(width, height, pixels, null);
            RotateCommand command = new RotateCommand(18000, RotateCommandFlags.None,
                new RasterColor(0, 0, 0, 0));
            command.Progress += new EventHandler<RasterCommandProgressEventArgs>(command_Progress);
            command.Run(image);
            command.Progress -= command_Progress;
        }

        private void command_Progress(object sender, RasterCommandProgressEventArgs e)
        {
            RaiseProgress(e);
        }
    }
}
