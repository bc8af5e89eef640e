/*
 * Removes red eye inside a user selection with the Leadtools RemoveRedEyeCommand. Lightness,
 * Thresold and NewColor are dependency properties shown as plugin arguments, and every change to
 * NewColor is copied into the byte properties R, G and B. Apply turns the pixel buffer into a
 * RasterImage, scales the selection geometry from Width and Height space into pixel space, and
 * makes it the image's only region. It then reads the settings in one UI-thread call and runs the
 * command, forwarding its progress events. Default selection tool settings come from
 * InnerSelectionParameters.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Leadtools;
using Leadtools.ImageProcessing;
using Leadtools.ImageProcessing.Color;
using PelbeTro.Plugin;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Plugins.BitmapEffects
{
    [BitmapEffect
        (
            Name = "name_redeye",
            Category = "cat_color",
            Author = "Sam Example",
            Version = "1.0.1.0",
            Description = "desc_redeye",
            Icon = "ImageBrush_RedEye"
        )]
    [IconablePlugin
        (
            Icon = "ImageBrush_RedEye",
            UIOrder = 200
        )]
    public class RedEye : BitmapEffectPlugin, IEntityInfoPlugin, INeedSelectionAdornerPlugin, IRedEyePlugin, IPremiumPlugin
    {
        #region Lightness

        /// <summary>
        /// Passed to the command's Lightness. The slider runs from 0 to 200 with a default of 100,
        /// and changes go to the base change callback.
        /// </summary>
        [ArgumentAttribute
            (
                Name = "argname_lightness",
                Description = "desc_redeye_lightness",
                Category = "cat_color",
                ControlType = "Slider",
                Minimum = 0,
                Maximum = 200
            )]
        public static readonly DependencyProperty LightnessProperty =
            DependencyProperty.Register("Lightness", typeof (int), typeof (RedEye),
                                        new UIPropertyMetadata(100, OnPropertyChanged));

        public int Lightness
        {
            get { return (int) GetValue(LightnessProperty); }
            set { SetValue(LightnessProperty, value); }
        }

        #endregion

        #region Threshold

        /// <summary>
        /// Passed to the command's Threshold. The slider covers the full byte range 0 to 255, and
        /// the default is 145.
        /// </summary>
        [ArgumentAttribute
            (
                Name = "argname_redeye_thresold",
                Description = "desc_redeye_thresold",
                Category = "cat_color",
                ControlType = "Slider",
                Minimum = 0,
                Maximum = 255
            )]
        public static readonly DependencyProperty ThresoldProperty =
            DependencyProperty.Register("Thresold", typeof (int), typeof (RedEye),
                                        new UIPropertyMetadata(145, OnPropertyChanged));

        public int Thresold
        {
            get { return (int) GetValue(ThresoldProperty); }
            set { SetValue(ThresoldProperty, value); }
        }

        #endregion

        #region NewColor

        /// <summary>
        /// Edited through a ColorBox and black by default. Apply never reads this property; the
        /// colour reaches the command only through the R, G and B mirrors set in OnPropertyChanged.
        /// </summary>
        [ArgumentAttribute
            (
                Name = "argname_redeye_newcolor",
                Description = "desc_redeye_newcolor",
                Category = "cat_color",
                ControlType = "ColorBox"
            )]
        public static readonly DependencyProperty NewColorProperty =
            DependencyProperty.Register("NewColor", typeof (Color), typeof (RedEye),
                                        new UIPropertyMetadata(Colors.Black, OnPropertyChanged));

        public Color NewColor
        {
            get { return (Color) GetValue(NewColorProperty); }
            set { SetValue(NewColorProperty, value); }
        }

        #endregion

        #region Additional color properties

        /// <summary>
        /// Byte mirrors of NewColor, updated in OnPropertyChanged. They have no change callback, so
        /// setting them raises no ParameterChanged.
        /// </summary>
        public static readonly DependencyProperty RProperty =
            DependencyProperty.Register("R", typeof (byte), typeof (RedEye), new UIPropertyMetadata((byte) 0));

        public static readonly DependencyProperty GProperty =
            DependencyProperty.Register("G", typeof (byte), typeof (RedEye), new UIPropertyMetadata((byte) 0));

        public static readonly DependencyProperty BProperty =
            DependencyProperty.Register("B", typeof (byte), typeof (RedEye), new UIPropertyMetadata((byte) 0));

        /// <summary>
        /// R, G and B are read together inside the dispatcher call in Apply to build the command's
        /// RasterColor.
        /// </summary>
        public byte R
        {
            get { return (byte) GetValue(RProperty); }
            set { SetValue(RProperty, value); }
        }

        public byte G
        {
            get { return (byte) GetValue(GProperty); }
            set { SetValue(GProperty, value); }
        }

        public byte B
        {
            get { return (byte) GetValue(BProperty); }
            set { SetValue(BProperty, value); }
        }

        #endregion

        #region IEntityInfoPlugin Members

        /// <summary>
        /// Width and Height give the size of the space CroppingGeometry is measured in. Apply
        /// divides the pixel size by them, so a zero value gives an infinite scale.
        /// </summary>
        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// Apply leaves the pixels untouched when this is null or empty.
        /// </summary>
        public Geometry CroppingGeometry { get; set; }

        #endregion

        #region BitmapEffectPlugin Members

        /// <summary>
        /// Does nothing without a non-empty selection.
        /// </summary>
        public override void Apply(int width, int height, IntPtr pixels)
        {
            if (CroppingGeometry != null && !CroppingGeometry.IsEmpty())
            {
                // The Leadtools command works on a RasterImage, so the buffer goes through the
                // base ToRaster helper first, with null as its last argument.
                RasterImage image = ToRaster(width, height, pixels, null);
                // The cloned selection is put into a PathGeometry, which PathGeometryHelper turns
                // into a GDI+ path for the region.
                var pgImage = new PathGeometry();
                // Cloned so that setting Transform leaves the caller's geometry untouched.
                Geometry imageSelectionTemp = CroppingGeometry.Clone();
                // Maps selection coordinates to pixels. For example, Width 400 with width 800
                // scales by 2.
                imageSelectionTemp.Transform = new ScaleTransform(width/Width, height/Height); //Strict selection

                pgImage.AddGeometry(imageSelectionTemp);

                // Set replaces any region, so the command acts only inside the selection.
                image.AddGdiPlusRegionToRegion(null, new System.Drawing.Region(PathGeometryHelper.GetGraphicsPath(pgImage)),
                                               RasterRegionCombineMode.Set);
                // The progress handler stays attached only for the length of Run, so this
                // command's progress is forwarded while it runs and the subscription is gone
                // afterwards.
                var command = new RemoveRedEyeCommand();
                command.Progress += command_Progress;
                // These starting values equal the registered defaults of Thresold and Lightness.
                // The dispatcher call below replaces all three values before use.
                var thresold = 145;
                var lightness = 100;
                var newColor = new RasterColor();
                // All three values are read in one synchronous UI-thread call, so they form a
                // consistent set. The colour comes from the R, G and B mirrors, not from NewColor
                // directly.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                    new NoArgumentDelegate(() =>
                                                                            {
                                                                                thresold = Thresold;
                                                                                lightness = Lightness;
                                                                                newColor = new RasterColor(R, G, B);
                                                                            }));
                // The command is set up from locals after the UI call returns, so Run happens on
                // the calling thread without touching dependency properties.
                command.Threshold = thresold;
                command.Lightness = lightness;
                command.NewColor = newColor;
                command.Run(image);
                command.Progress -= command_Progress;
            }
        }

        /// <summary>
        /// Sees every dependency property change on this object. Only NewColor updates the mirrors.
        /// The base call must remain for normal property handling.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Every channel is copied from the new value, and alpha is dropped. Setting NewColor
            // to a colour with R 200, G 30 and B 40 gives R 200, G 30 and B 40, whatever its alpha
            // was.
            if (e.Property == NewColorProperty)
            {
                R = ((Color) e.NewValue).R;
                G = ((Color) e.NewValue).G;
                B = ((Color) e.NewValue).B;
            }
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Passes each Leadtools progress event to RaiseProgress unchanged.
        /// </summary>
        private void command_Progress(object sender, RasterCommandProgressEventArgs e)
        {
            RaiseProgress(e);
        }

        #endregion

        #region INeedSelectionAdornerPlugin Members

        /// <summary>
        /// The default tool is rectangle selection constrained to a square, as a new selection.
        /// </summary>
        private InnerSelectionParameters _InnerSelectionParameters = new InnerSelectionParameters
                                                                         {
                                                                             SelectionMode =
                                                                                 InnerSelectionToolMode.
                                                                                 Rectangular,
                                                                             CircleOrSquare = true,
                                                                             IsRatioEnabled = false,
                                                                             SelectionOptions =
                                                                                 InnerSelectionOptions.None
                                                                         };

        /// <summary>
        /// The setter replaces the default object as a whole, and any value given, null included,
        /// is stored as it is.
        /// </summary>
        public InnerSelectionParameters InnerSelectionParameters
        {
            get { return _InnerSelectionParameters; }
            set { _InnerSelectionParameters = value; }
        }

        #endregion
    }
}
