/*
 * Erases a user-drawn region from a 32-bit image and fills it in from the surrounding pixels.
 * Apply scales CroppingGeometry from the Width/Height space to the pixel size and paints it white
 * into a mask. It then reads the tuning dependency properties on the UI dispatcher and hands the
 * image and mask to the wrapped SmartEraser, which iterates on a background delegate. Progress is
 * raised on the UI thread, and the final event carries the result pixels. Apply returns before the
 * work ends and never assigns its ref arguments.
 */
#region Using Directives

using PelbeTro.Plugin;
using PelbeTro.Wrappers;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Bitmap = System.Drawing.Bitmap;
using Rectangle = System.Drawing.Rectangle;
using WindowsRegion = System.Drawing.Region;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

#endregion

namespace PelbeTro.Plugins.BitmapEffects
{
    [Plugin.BitmapEffect(Name = "name_smarteraser", Description = "desc_smarterase", Category = "cat_erasing", Author = "Sam Porter", Version = "1.0.1.0")]
    [Plugin.IconablePlugin(Icon = "ImageBrush_SmartEraser", UIOrder = 400)]
    public class SmartEraser : BitmapEffectPlugin, Plugin.ISmartEraserPlugin
    {
        /// <summary>
        /// Default selection tools: rectangle, ellipse, standard and move are on; copy-paste,
        /// ratio, exclude and union are off; new selections add to the existing one.
        /// </summary>
        private InnerSelectionParameters _InnerSelectionParameters = new InnerSelectionParameters()
        {
            IsCopyPasteEnabled = false,
            IsEllipseEnabled = true,
            IsRatioEnabled = false,
            IsExcludeEnabled = false,
            IsMoveEnabled = true,
            IsRectEnabled = true,
            IsStandardEnabled = true,
            IsUnionEnabled = false,
            IsRatioOneOneButtonEnabled = true,
            SelectionOptions = InnerSelectionOptions.Add,
            CircleOrSquare = false
        };

        /// <summary>
        /// Width of the space CroppingGeometry is drawn in; Apply divides the pixel width by it to
        /// get the scale, so it must be nonzero.
        /// </summary>
        public double Width { get; set; }

        public double Height { get; set; }

        public Geometry CroppingGeometry { get; set; }

        public InnerSelectionParameters InnerSelectionParameters
        {
            get { return _InnerSelectionParameters; }
            set { _InnerSelectionParameters = value; }
        }

        public double DpiX { get; set; }
        public double DpiY { get; set; }

        public event DependencyPropertyChangedEventHandler ParameterChanged;
        public event EventHandler<ProgressEventArgs> Progress;

        /// <summary>
        /// Shown as a slider from 7 to 13 with a default of 9; Apply rounds an even value up to the
        /// next odd one.
        /// </summary>
        [Plugin.Argument(
             Name = "argname_smarteraser_patchsize",
             Description = "desc_smarteraser_patchsize",
             Category = "cat_erasing",
             ControlType = "Slider",
             Minimum = 7,
             Maximum = 13
             )]
        public static readonly DependencyProperty PatchSizeProperty =
           DependencyProperty.Register("PatchSize", typeof(int), typeof(SmartEraser), new UIPropertyMetadata(9, null));

        public int PatchSize
        {
            get { return (int)GetValue(PatchSizeProperty); }
            set { SetValue(PatchSizeProperty, value); }
        }

        /// <summary>
        /// Shown as a slider from 5000 to 70000 with a default of 20000, and passed to the eraser
        /// unchanged.
        /// </summary>
        [Plugin.Argument(
             Name = "argname_smarteraser_limit",
             Description = "desc_smarteraser_limit",
             Category = "cat_erasing",
             ControlType = "Slider",
             Minimum = 5000,
             Maximum = 70000
             )]
        public static readonly DependencyProperty LimitProperty =
          DependencyProperty.Register("Limit", typeof(int), typeof(SmartEraser), new UIPropertyMetadata(20000, null));

        public int Limit
        {
            get { return (int)GetValue(LimitProperty); }
            set { SetValue(LimitProperty, value); }
        }

        /// <summary>
        /// Carries no Argument attribute, unlike the two properties above; its default of 8 is
        /// passed as the eraser's search factor.
        /// </summary>
        public static readonly DependencyProperty SearchFactorProperty =
           DependencyProperty.Register("SearchFactor", typeof(int), typeof(SmartEraser), new UIPropertyMetadata(8, null));


        public int SearchFactor
        {
            get { return (int)GetValue(SearchFactorProperty); }
            set { SetValue(SearchFactorProperty, value); }
        }

        public override void Apply(int width, int height, IntPtr pixels)
        {
        }

        public void Apply(ref int width, ref int height, ref byte[] pixels)
        {
            var pathgeometry = new PathGeometry();
            var geometryScaled = CroppingGeometry.Clone();
            // For example, a geometry drawn on a 500×400 surface and applied to a 1000×800 image
            // gets a scale of 2 on both axes.
            geometryScaled.Transform = new ScaleTransform(width / Width, height / Height);
            pathgeometry.AddGeometry(geometryScaled);

            // Mask buffer with the same size as the image at four bytes per pixel; zero bytes mark
            // pixels that are kept.
            byte[] map = new byte[width * height * 4];
            for (int i = 0; i < map.Length; i++)
            {
                map[i] = 0;
            }
            // Pinned so that the Bitmap below draws straight into map through its address.
            var handle = GCHandle.Alloc(map, GCHandleType.Pinned);
            var ptr = handle.AddrOfPinnedObject();
            Bitmap area = new Bitmap(width, height, width * 4, System.Drawing.Imaging.PixelFormat.Format32bppArgb, ptr);

            //create graphics from the bitmap and fill the geometry in white
            var gph = System.Drawing.Graphics.FromImage(area);

            var region = new WindowsRegion(Utilities.Helpers.PathGeometryHelper.GetGraphicsPath(pathgeometry));
            // The white fill sets all four bytes of each covered pixel to 255, which marks that
            // pixel in the mask for erasing.
            gph.FillRegion(System.Drawing.Brushes.White, region);

            handle.Free();
            var patchsize = 9;
            var limit = 0;
            var searchFactor = 0;
            // Dependency properties may only be read on the thread that owns this object, so
            // they are read through the UI dispatcher and copied into locals for the worker.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (NoArgumentDelegate)delegate
            {
                limit = Limit;
                searchFactor = SearchFactor;
                patchsize = PatchSize;
                // Keeps the patch size odd: 8 becomes 9, while 9 stays 9.
                if (patchsize % 2 == 0)
                {
                    patchsize += 1;
                }
            });

            var intelligomme = new PelbeTro.Wrappers.SmartEraser(width, height, pixels, map, searchFactor, 0.65f, patchsize, limit);

            // The work runs through the delegate's BeginInvoke, so Apply returns at once and
            // nothing here waits for the result.
            new Action(() =>
            {
                // 255 matches the value the white fill wrote into the mask; the loop iterates for
                // as long as TraceEdge returns true.
                while (intelligomme.TraceEdge(255))
                {
                    intelligomme.DoAnIteration();
                    if (Progress != null)
                    {
                        Dispatcher dispatcher = Application.Current.Dispatcher;
                        dispatcher.Invoke(DispatcherPriority.Normal,
                            (NoArgumentDelegate)delegate
                            {
                                // Converts the fraction to a percent, truncated: a Progress() of
                                // 0.427 gives 42.
                                ProgressEventArgs pe = new ProgressEventArgs((int)(intelligomme.Progress() * 100.0));
                                Progress(this, pe);
                            });
                    }
                }
                byte[] pix = intelligomme.GetResult();
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                   (NoArgumentDelegate)delegate
                   {
                       // This is the only event that carries pixels, so listeners take the erased
                       // image from this 100 percent event.
                       ProgressEventArgs pe = new ProgressEventArgs(100, pix);
                       Progress(this, pe);
                   });
                // Releases the wrapper first; the second Collect then reclaims objects whose
                // finalizers ran after the first.
                intelligomme.Dispose();
                intelligomme = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }).BeginInvoke(null, null);
            // Runs on the calling thread once the worker is queued; the worker uses only the
            // clone, and a frozen geometry can no longer be changed.
            CroppingGeometry.Freeze();
        }
    }
}
