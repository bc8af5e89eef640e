/*
 * Crops a 4-byte-per-pixel bitmap to a selection geometry given in units of Width by Height. Apply
 * scales a frozen clone of CroppingGeometry to pixel units on a dispatcher thread and takes its
 * rounded bounds as the new size. It then copies every rectangle that GetRects yields into a
 * zeroed buffer, positioned relative to those bounds. With no geometry, or an empty scaled one,
 * the image is left as it was. Exceptions during the copy are traced rather than thrown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PelbeTro.Plugin;
using PelbeTro.Utilities;
using System.Windows.Threading;
using PelbeTro.Utilities.Extensions;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Plugins.BitmapEffects
{
    [BitmapEffect(Name = "name_crop", Category = "cat_adjust", Author = "Jane Doe", Version = "1.1.4.0", Description = "desc_crop")]
    [IconablePlugin(Icon = "ImageBrush_Crop", UIOrder = 300)]
    public class CropWithoutLeadtools : BitmapEffectPlugin, IDpi, IEntityInfoPlugin, INotPreviewable, IPremiumPlugin, INeedSelectionAdornerPlugin
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public Geometry CroppingGeometry { get; set; }

        /// <summary>
        /// The selection tool type is resolved by name with Type.GetType, which yields null if the
        /// type isn't found. Every shape, combine, ratio, feather and copy-paste option is switched
        /// off.
        /// </summary>
        private InnerSelectionParameters _InnerSelectionParameters = new InnerSelectionParameters
        {
            SelectionToolType = Type.GetType("PelbeTro.Plugin.Plugins.CropSelectionTool,InnerSelectionTool"),
            IsCopyPasteEnabled = false,
            IsEllipseEnabled = false,
            IsRatioEnabled = false,
            IsExcludeEnabled = false,
            IsMoveEnabled = false,
            IsRectEnabled = false,
            IsStandardEnabled = false,
            IsUnionEnabled = false,
            IsRatioOneOneButtonEnabled = false,
            IsFeatherEnabled = false,
            SelectionMode = InnerSelectionToolMode.OnAfterFilter,
            SelectionOptions = InnerSelectionOptions.None,
            CircleOrSquare = false,
            IsIntersectEnabled = false
        };
        public InnerSelectionParameters InnerSelectionParameters
        {
            get { return _InnerSelectionParameters; }
            set
            {
                _InnerSelectionParameters = value;
            }
        }
        public double CreationHeight
        {
            get;
            set;
        }
        public double DpiX
        {
            get;
            set;
        }
        public double DpiY
        {
            get;
            set;
        }
        public override void Apply(int width, int height, IntPtr pixels)
        {
        }

        public override void Apply(ref int width, ref int height, ref byte[] pixels)
        {
            if (CroppingGeometry == null)
            {
                return;
            }

            Geometry cloned = null;
            // These factors scale geometry units to pixels; e.g. a 1600-pixel-wide image with
            // Width 400 gives ratioW = 4.
            double ratioW = ((double)width) / Width;
            double ratioH = ((double)height) / Height;

            // Freezing the scaled clone on the dispatcher thread makes it readable from the thread
            // running Apply. The application dispatcher is used when one exists, otherwise this
            // object's Dispatcher.
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (NoArgumentDelegate)(() =>
                {
                    Transform transform = new ScaleTransform(ratioW, ratioH);
                    cloned = CroppingGeometry.Clone();
                    cloned.Transform = transform;
                    cloned.Freeze();
                }));
            }
            else
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, (NoArgumentDelegate)(() =>
                {
                    Transform transform = new ScaleTransform(ratioW, ratioH);
                    cloned = CroppingGeometry.Clone();
                    cloned.Transform = transform;
                    cloned.Freeze();
                }));
            }

            if (cloned == null || cloned.IsEmpty())
            {
                return;
            }

            try
            {
                int oldPixWidth = width;
                int oldPixHeight = height;
                int oldSize = oldPixWidth * oldPixHeight * 4;

                PathGeometry geo = new PathGeometry();
                geo.AddGeometry(cloned);

                // The bounds are rounded to the nearest pixel; e.g. 99.6 x 50.2 becomes 100 x 50.
                int newPixWidth = (int)(geo.Bounds.Width + 0.5);
                int newPixHeight = (int)(geo.Bounds.Height + 0.5);

                // A selection under 2 pixels in either direction reports a 2 x 2 size and returns
                // before any pixel copy.
                if (newPixWidth < 2 || newPixHeight < 2)
                {
                    width = 2;
                    height = 2;
                    return;
                }

                width = newPixWidth;
                height = newPixHeight;
                // Adding 0.5 here and again when subtracting below rounds the destination offset;
                // e.g. bounds left 40 and rect left 40 give (int)(40 - 40.5 + 0.5) = 0.
                double geoLeft = geo.Bounds.Left + 0.5;
                double geoTop = geo.Bounds.Top + 0.5;

                // Pixels not covered by any rectangle keep 0 in all four bytes.
                int size = width * height * 4;
                byte[] data = new byte[size];
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = 0;
                }

                // Each rectangle is copied pixel by pixel over its truncated width and height.
                Rect[] rects = geo.GetRects();
                for (int i = 0; i < rects.Length; i++)
                {
                    for (int y = 0; y < (int)rects[i].Height; y++)
                    {
                        for (int x = 0; x < (int)rects[i].Width; x++)
                        {
                            // Source offset in the old buffer at 4 bytes per pixel. It is clamped
                            // to oldSize - 4 so that reading bytes j = 0..3 stays inside the
                            // array.
                            int offset1 = (int)(y + rects[i].Top) * oldPixWidth * 4;
                            offset1 = offset1 + ((x + (int)rects[i].Left) * 4);
                            offset1 = System.Math.Min(System.Math.Max(0, offset1), oldSize - 4);
                            // The destination offset is the rectangle's rounded position relative
                            // to the bounds at a row stride of width * 4. It is clamped to size -
                            // 4 so the 4-byte write stays inside data.
                            int offset2 = (y + (int)(rects[i].Top - geoTop + 0.5)) * width * 4;
                            offset2 = offset2 + (x + (int)(rects[i].Left - geoLeft + 0.5)) * 4;
                            offset2 = System.Math.Min(System.Math.Max(0, offset2), size - 4);
                            for (int j = 0; j < 4; j++)
                            {
                                data[offset2 + j] = pixels[offset1 + j];
                            }
                        }
                    }
                }
                // The new buffer replaces the caller's array; width and height were already
                // updated above.
                pixels = new byte[size];
                for (int i = 0; i < pixels.Length; i++)
                {
                    pixels[i] = data[i];
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller never sees a failure.
                TraceHelper.Separator();
                TraceHelper.Title("CropWithoutLeadtool encountered an exception");
                ex.TraceException();
            }

            return;
        }
    }
}
