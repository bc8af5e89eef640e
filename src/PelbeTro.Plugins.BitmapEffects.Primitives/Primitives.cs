/*
 * Holds three noise-category effects, each a BitmapEffectPlugin whose single integer parameter is
 * a dependency property with a default value and a slider range. Changing that property calls the
 * base OnPropertyChanged, which raises ParameterChanged. Each Apply reads the parameter on the
 * application dispatcher, wraps the caller's width, height and pixel pointer through ToRaster with
 * no mask, and runs one LEADTOOLS command on that raster. The command's progress is routed through
 * RaiseProgress, so a Progress listener sees the percent and can cancel the run.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using Leadtools;
using PelbeTro.Plugin;
using PelbeTro.Utilities.Helpers;
using Leadtools.ImageProcessing;
using Leadtools.ImageProcessing.Core;
using Leadtools.ImageProcessing.Effects;

namespace PelbeTro.Plugins.BitmapEffects
{
    /// <summary>
    /// delegate without argument used to run code on the dispatcher
    /// </summary>
    public delegate void NoArgumentDelegate();

    /// <summary>
    /// simple sharpen bitmap effect
    /// </summary>
    [BitmapEffect(Name="name_sharpenFilter",Category="cat_noise", Author="Jane Doe",Version="1.0.0.0", Description="desc_Sharpen")]
    public class Sharpen : BitmapEffectPlugin
    {
        /// <summary>
        /// dependency property used to display a dialog and get the properties
        /// </summary>
        [Argument(Name = "argname_sharpness", ControlType = "SpinSlider", Minimum = -100, Maximum = 100)]
        public static readonly DependencyProperty SharpnessProperty = DependencyProperty.Register(
            "Sharpness", typeof (int), typeof (Sharpen), new UIPropertyMetadata(2,OnPropertyChanged));

        /// <summary>
        /// sharpness of the effect
        /// </summary>
        public int Sharpness { get { return (int)GetValue(SharpnessProperty); } set { SetValue(SharpnessProperty, value);} }

        /// <summary>
        /// apply the sharpen effect
        /// </summary>
        public override void Apply(int width, int height, IntPtr pixels)
        {
            // Set inside the dispatcher delegate below; Dispatcher.Invoke is synchronous, so the
            // value is in place before the command is built.
            int sharpness = 0;

            // A dependency property must be read on the thread that owns the object, and Apply may
            // be called from a worker thread, so the read is marshalled to the application
            // dispatcher.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new NoArgumentDelegate(() =>
            {
                // Scaled by ten before it reaches the command: the default of 2 becomes 20, and
                // the slider range of -100 to 100 becomes -1000 to 1000.
                sharpness = Sharpness * 10;
            }));

            // Passes the pixel pointer as user memory, 32 bits per pixel in BGR order with a
            // top-left origin; the null mask means the whole image is processed.
            RasterImage img = ToRaster(width, height, pixels, null);
           
            IRasterCommand command = new SharpenCommand(sharpness);
            // The handler is attached only while Run executes and is detached straight after it.
            command.Progress += command_Progress;
            command.Run(img);
            command.Progress -= command_Progress;
        }

        void command_Progress(object sender, RasterCommandProgressEventArgs e)
        {
            // Forwards the percent to Progress listeners and copies their Cancelled flag into
            // e.Cancel, which lets a listener stop the command.
            this.RaiseProgress(e);
        }
    }

    /// <summary>
    /// simple median bitmap effects
    /// </summary>
    [BitmapEffect(Name = "name_median", Description = "desc_median", Category = "cat_noise", Author = "John Roe", Version = "1.0.0.0")]
    public class Median : BitmapEffectPlugin
    {
        /// <summary>
        /// dependnecy property used to show used parameters
        /// </summary>
        [Argument(Name = "argname_dim", Description = "argdesc_dim", ControlType = "SpinSlider", Minimum = 2, Maximum = 32)]
        public static readonly DependencyProperty DimensionProperty = DependencyProperty.Register(
            "Dimension", typeof (int), typeof (Median), new UIPropertyMetadata(2,OnPropertyChanged));

        /// <summary>
        /// dimension of the effect
        /// </summary>
        public int Dimension { get { return (int)GetValue(DimensionProperty); } set { SetValue(DimensionProperty, value);} }

        /// <summary>
        /// apply median effect
        /// </summary>
        public override void Apply(int width, int height, IntPtr pixels)
        {
            // Matches the property's default of 2, which is also the slider minimum.
            int dimension = 2;

            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new NoArgumentDelegate(() =>
            {
                // Unlike the other two effects, this value is not scaled; the slider range of 2 to
                // 32 reaches MedianCommand unchanged.
                dimension = Dimension;
            }));

            RasterImage img = ToRaster(width, height, pixels, null);
            
            MedianCommand command = new MedianCommand(dimension);
            command.Progress += command_Progress;
            command.Run(img);
            command.Progress -= command_Progress;
        }

        void command_Progress(object sender, RasterCommandProgressEventArgs e)
        {
            this.RaiseProgress(e);
        }
    }

    /// <summary>
    /// simple add noise effect
    /// </summary>
    [BitmapEffect(Name = "name_addNoise", Description = "desc_addNoise", Category = "cat_noise", Author = "Jane Doe", Version = "1.0.0.0")]
    public class AddNoiseEffect : BitmapEffectPlugin
    {
        /// <summary>
        /// dependency property used to display argument
        /// </summary>
        [Argument(Name = "argname_amount", ControlType = "SpinSlider", Minimum = 0, Maximum = 100)]
        public static readonly DependencyProperty AmountProperty = DependencyProperty.Register(
            "Amount", typeof (int), typeof (AddNoiseEffect), new UIPropertyMetadata(0,OnPropertyChanged));

        /// <summary>
        /// amount of the effect
        /// </summary>
        public int Amount { get { return (int)GetValue(AmountProperty); } set { SetValue(AmountProperty, value);} }

        /// <summary>
        /// apply the effect filter
        /// </summary>
        public override void Apply(int width, int height, IntPtr pixels)
        {
            int amount = 0;

            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new NoArgumentDelegate(() =>
            {
                // Scaled by ten, so the slider range of 0 to 100 becomes 0 to 1000; the default of
                // 0 stays 0.
                amount = Amount * 10;
            }));


            RasterImage img = ToRaster(width, height, pixels, null);
            
            // RasterColorChannel.Master applies the noise to the master channel rather than to a
            // single red, green or blue channel.
            AddNoiseCommand command = new AddNoiseCommand(amount, RasterColorChannel.Master);
            command.Progress += command_Progress;
            command.Run(img);
            command.Progress -= command_Progress;
        }

        void command_Progress(object sender, RasterCommandProgressEventArgs e)
        {
            this.RaiseProgress(e);
        }
    }

    public enum Filtering
    {
        Nearest,
        Bilinear,
        Bicubic
    }
}
