/*
 * Resizes a pixel buffer to a target size taken from WPF dependency properties that a host edits
 * through the Argument attributes. The by-ref Apply reads every setting on the application
 * dispatcher, turns a zero width or height into the source size, may swap the target dimensions to
 * match a portrait source, and derives the second dimension when only one is authoritative. It
 * then wraps the pinned buffer in a Leadtools RasterImage, runs ResizeCommand into a new image of
 * the target size, and copies the result back through the ref parameters. Progress events from the
 * command are forwarded through RaiseProgress.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Leadtools;
using Leadtools.ImageProcessing;
using PelbeTro.Plugin;

namespace PelbeTro.Plugins.BitmapEffects
{
    [BitmapEffect(Name = "name_resize", Description = "desc_resize", Category = "cat_adjust", Author = "Sample Author", Version = "1.0.0.0")]
    public class Resize : BitmapEffectPlugin
    {
        #region Constructor

        public Resize()
        {
        }

        #endregion

        #region Arguments

        /// <summary>
        /// Zero, the default, keeps each source image's width; the editor allows values from 0 to
        /// 5000.
        /// </summary>
        [Argument(Name = "argname_width", Description = "argdesc_width", ControlType = "NumericUpDown", DefaultWidth = 32, Minimum = 0, Maximum = 5000)]
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register(
            "Width", typeof(int), typeof(Resize), new UIPropertyMetadata(0, new PropertyChangedCallback(OnPropertyChanged)));

        public int Width
        {
            get { return (int)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        /// <summary>
        /// Zero, the default, keeps each source image's height, with the same 0 to 5000 range as
        /// Width.
        /// </summary>
        [Argument(Name = "argname_height", Description = "argdesc_height", ControlType = "NumericUpDown", DefaultWidth = 32, Minimum = 0, Maximum = 5000)]
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register(
            "Height", typeof(int), typeof(Resize), new UIPropertyMetadata(0, new PropertyChangedCallback(OnPropertyChanged)));

        public int Height
        {
            get { return (int)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        /// <summary>
        /// Bilinear, the default, maps to the Resample flag and Bicubic to the Bicubic flag; any
        /// other value leaves the flags at zero.
        /// </summary>
        [Argument(Name = "argname_filtering", ControlType = "ComboBox")]
        public static readonly DependencyProperty FilteringProperty = DependencyProperty.Register(
            "Filtering", typeof(Filtering), typeof(Resize), new UIPropertyMetadata(Filtering.Bilinear, new PropertyChangedCallback(OnPropertyChanged)));

        public Filtering Filtering
        {
            get { return (Filtering)GetValue(FilteringProperty); }
            set { SetValue(FilteringProperty, value); }
        }

        [Argument(Name = "argname_resizeMode", ControlType = "ComboBox")]
        public static readonly DependencyProperty ResizeModeProperty = DependencyProperty.Register(
            "ResizeMode", typeof(ResizeMode), typeof(Resize), new UIPropertyMetadata(ResizeMode.ResizeWidthAndHeight, new PropertyChangedCallback(OnPropertyChanged)));

        public ResizeMode ResizeMode
        {
            get { return (ResizeMode)GetValue(ResizeModeProperty); }
            set { SetValue(ResizeModeProperty, value); }
        }

        /// <summary>
        /// When true, which is the default, a landscape target is turned to portrait for a portrait
        /// source.
        /// </summary>
        [Argument(Name = "argname_autoOrientation", ControlType = "CheckBox")]
        public static readonly DependencyProperty AutoOrientationProperty = DependencyProperty.Register(
            "AutoOrientation", typeof(bool), typeof(Resize), new UIPropertyMetadata(true, new PropertyChangedCallback(OnPropertyChanged)));

        public bool AutoOrientation
        {
            get { return (bool)GetValue(AutoOrientationProperty); }
            set { SetValue(AutoOrientationProperty, value); }
        }

        #endregion

        public override void Apply(int width, int height, IntPtr pixels)
        {
        }

        public override void Apply(ref int width, ref int height, ref byte[] pixels)
        {
            // These locals are filled inside the dispatcher delegate; Invoke is synchronous, so
            // they hold the settings before any code below reads them.
            int w2 = 0;
            int h2 = 0;
            int sourceWidth = width;
            int sourceHeight = height;
            bool autoOrientation = true;
            ResizeMode mode = ResizeMode.ResizeWidthAndHeight;
            RasterSizeFlags flags = 0;
            int count = 0;

            // Dependency properties must be read on the thread that owns them, which is why the
            // settings are copied out here rather than read from the calling thread.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (NoArgumentDelegate)delegate()
            {
                w2 = this.Width;
                h2 = this.Height;

                // Zero means "keep the source size" of each image the effect is applied to, so the
                // setting itself stays zero.
                if (w2 == 0)
                {
                    w2 = sourceWidth;
                    count++;
                }

                if (h2 == 0)
                {
                    h2 = sourceHeight;
                    count++;
                }

                autoOrientation = this.AutoOrientation;
                mode = this.ResizeMode;

                if (this.Filtering == Filtering.Bilinear)
                    flags |= RasterSizeFlags.Resample;
                else if (this.Filtering == Filtering.Bicubic)
                    flags |= RasterSizeFlags.Bicubic;
            });

            // Both sizes zero means the target equals the source, so the buffer is returned
            // untouched.
            if (count == 2)
                return;

            // For example, a target of 800x600 on a 400x1000 source becomes 600x800.
            if (autoOrientation && w2 > h2 && height > width)
            {
                int tmp = w2;
                w2 = h2;
                h2 = tmp;
            }

            // One dimension is scaled to keep the aspect ratio: a 400x300 source with a width of
            // 200 gives dw 0.5 and a height of 150. Max keeps the scaled value at least 1 before
            // rounding.
            switch (mode)
            {
                case ResizeMode.ResizeWidth:
                    double dw = (double)w2 / (double)width;
                    h2 = (int)System.Math.Round(System.Math.Max(1, (double)height * dw));
                    break;
                case ResizeMode.ResizeHeight:
                    double dh = (double)h2 / (double)height;
                    w2 = (int)System.Math.Round(System.Math.Max(1, (double)width * dh));
                    break;
                default:
                    break;
            }

            unsafe
            {
                // Pinning keeps the array from moving while ToRaster and the command use its
                // address.
                fixed (byte* pD = pixels)
                {
                    IntPtr pData = (IntPtr)pD;
                    RasterImage image = ToRaster(width, height, pData, null);
                    // The destination copies the source's bits per pixel, order, view perspective
                    // and palette, so only the size changes.
                    RasterImage image2 = new Leadtools.RasterImage(RasterMemoryFlags.Conventional, w2, h2, image.BitsPerPixel, image.Order, image.ViewPerspective, image.GetPalette(), IntPtr.Zero, 0);

                    ResizeCommand cmd = new ResizeCommand(image2, flags);
                    cmd.Progress += new EventHandler<RasterCommandProgressEventArgs>(command_Progress);
                    cmd.Run(image);
                    cmd.Progress -= new EventHandler<RasterCommandProgressEventArgs>(command_Progress);

                    width = image2.Width;
                    height = image2.Height;
                    // The caller's array is replaced by a new one sized at four bytes per pixel
                    // for the new dimensions.
                    pixels = new byte[width * height * 4];
                    System.Runtime.InteropServices.Marshal.Copy(image2.Data, pixels, 0, pixels.Length);
                    image2.Dispose();
                    image.Dispose();
                }
            }
        }

        void command_Progress(object sender, RasterCommandProgressEventArgs e)
        {
            RaiseProgress(e);
        }
    }

    #region Enums

    /// <summary>
    /// Selects which target dimension is authoritative; with ResizeWidthAndHeight both are used as
    /// given and the aspect ratio may change.
    /// </summary>
    public enum ResizeMode
    {
        /// <summary>
        /// Basé sur la largeur
        /// </summary>
        ResizeWidth = 0,
        /// <summary>
        /// Basé sur la hauteur
        /// </summary>
        ResizeHeight = 1,
        /// <summary>
        /// Utilise largeur et hauteur
        /// </summary>
        ResizeWidthAndHeight = 2,
    }

    #endregion
}
