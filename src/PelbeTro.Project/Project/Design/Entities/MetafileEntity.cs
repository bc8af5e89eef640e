/*
 * Shows a vector drawing from a file stretched over the entity. The entity hosts a Viewbox as an
 * extra visual child whose size is bound to its own Width and Height, and it measures and arranges
 * that child itself. Setting UriSource, or switching IsThumbnail for a metafile, reloads the
 * content through LoadContent. Metafiles are drawn to a bitmap through GDI+; XAML files are loaded
 * only after IsDrawingMarkup accepts them. Save and Load keep just the file path and the stretch
 * mode.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using PelbeTro.Design;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Project.Design.Entities
{
    /// <summary>
    /// A vector drawing read from a file: a XAML drawing, or a Windows metafile (.wmf, .emf) drawn
    /// to an image. The drawing is stretched over the entity by a viewbox. While IsThumbnail is
    /// set, a metafile is drawn at a small size to save memory.
    /// </summary>
    public class MetafileEntity : Entity
    {
        /// <summary>
        /// The length in pixels of the longer side of the bitmap drawn from a metafile.
        /// </summary>
        private const int ThumbnailSize = 256;
        private const int FullSize = 2048;

        private Viewbox _viewbox = new Viewbox();
        private string _uriSource;
        private bool _isThumbnail;

        public MetafileEntity()
        {
            UserName = StringTableHelper.GetString(typeof(MetafileEntity), "metafile");
            _viewbox.Stretch = Stretch.Fill;
            // One-way bindings, so resizing the entity resizes the viewbox, but not the reverse.
            BindingHelper.SetBinding("Width", this, _viewbox, WidthProperty, System.Windows.Data.BindingMode.OneWay);
            BindingHelper.SetBinding("Height", this, _viewbox, HeightProperty, System.Windows.Data.BindingMode.OneWay);
            // Registering the viewbox as a visual child is paired with the VisualChildrenCount and
            // GetVisualChild overrides below, and it is what makes the viewbox render and take hit
            // tests.
            AddVisualChild(_viewbox);
        }

        /// <summary>
        /// The file the drawing is read from; setting it reads the file.
        /// </summary>
        public string UriSource
        {
            get { return _uriSource; }
            set
            {
                // Reloads on every set, even when the path is unchanged. A missing or empty path
                // leaves the viewbox with no child.
                _uriSource = value;
                _viewbox.Child = LoadContent();
            }
        }

        /// <summary>
        /// How the drawing fills the entity.
        /// </summary>
        public Stretch Stretch
        {
            get { return _viewbox.Stretch; }
            set { _viewbox.Stretch = value; }
        }

        public Viewbox Viewbox
        {
            get { return _viewbox; }
        }

        public bool IsThumbnail
        {
            get { return _isThumbnail; }
            set
            {
                if (_isThumbnail != value)
                {
                    _isThumbnail = value;
                    // Only metafile content depends on the thumbnail size; XAML content is vector
                    // and stays as it is.
                    if (IsMetafile(_uriSource))
                    {
                        _viewbox.Child = LoadContent();
                    }
                }
            }
        }

        private static bool IsMetafile(string file)
        {
            if (String.IsNullOrEmpty(file))
            {
                return false;
            }
            // The extension is lower-cased, so ".WMF" and ".Emf" count as metafiles too.
            string extension = System.IO.Path.GetExtension(file).ToLowerInvariant();
            return extension == ".wmf" || extension == ".emf";
        }

        private UIElement LoadContent()
        {
            if (String.IsNullOrEmpty(_uriSource) || !File.Exists(_uriSource))
            {
                return null;
            }
            if (IsMetafile(_uriSource))
            {
                Image image = new Image();
                // The Image is given the bitmap's own size. The viewbox then scales it to the
                // entity, so thumbnail and full size fill the same area at different sharpness.
                image.Source = RenderMetafile(_uriSource, _isThumbnail ? ThumbnailSize : FullSize);
                image.Width = image.Source.Width;
                image.Height = image.Source.Height;
                return image;
            }
            if (!IsDrawingMarkup(_uriSource))
            {
                return null;
            }
            using (FileStream stream = File.OpenRead(_uriSource))
            {
                // A XamlReader exception is not caught here, so it propagates to the UriSource
                // setter that called this method.
                object content = XamlReader.Load(stream);
                if (content is UIElement)
                {
                    return (UIElement)content;
                }
                // A bare Drawing is wrapped in a DrawingImage and sized to its bounds, so the
                // viewbox has a definite size to stretch.
                if (content is Drawing)
                {
                    Image image = new Image();
                    image.Source = new DrawingImage((Drawing)content);
                    image.Width = ((Drawing)content).Bounds.Width;
                    image.Height = ((Drawing)content).Bounds.Height;
                    return image;
                }
            }
            return null;
        }

        /// <summary>
        /// A drawing file is read only when all its elements are presentation elements that are no
        /// data providers or windows, and its values use no markup extension but StaticResource and
        /// x:Null.
        /// </summary>
        private static bool IsDrawingMarkup(string file)
        {
            // The file is parsed once with DTDs prohibited and no resolver; only an XmlException
            // counts as a rejection. An element name that resolves to no type in
            // System.Windows.Data or System.Windows is not rejected by the type test. Only the
            // namespace and attribute tests apply to it.
            const string presentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            XmlDocument markup = new XmlDocument();
            markup.XmlResolver = null;
            try
            {
                using (XmlReader reader = XmlReader.Create(file, settings))
                {
                    markup.Load(reader);
                }
            }
            catch (XmlException)
            {
                return false;
            }
            foreach (XmlElement node in markup.GetElementsByTagName("*"))
            {
                if (node.NamespaceURI != presentationNamespace)
                {
                    return false;
                }
                string typeName = node.LocalName.Split('.')[0];
                // Both lookups use the PresentationFramework assembly, and a property element such
                // as Window.Resources is checked by its owner type, Window.
                Type type = typeof(FrameworkElement).Assembly.GetType("System.Windows.Data." + typeName, false)
                    ?? typeof(FrameworkElement).Assembly.GetType("System.Windows." + typeName, false);
                if (type != null && (typeof(System.Windows.Data.DataSourceProvider).IsAssignableFrom(type) || typeof(Window).IsAssignableFrom(type) || type == typeof(ResourceDictionary)))
                {
                    return false;
                }
                foreach (XmlAttribute attribute in node.Attributes)
                {
                    string value = attribute.Value.TrimStart();
                    // Besides the "{}" escape, only values that begin with StaticResource or
                    // x:Null are allowed. For example, "{Binding Path}" rejects the file.
                    if (value.StartsWith("{") && !value.StartsWith("{}") && !value.StartsWith("{StaticResource ") && !value.StartsWith("{x:Null"))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Draws the metafile through GDI+ on a transparent bitmap whose longer side is size pixels.
        /// </summary>
        private static BitmapSource RenderMetafile(string file, int size)
        {
            using (System.Drawing.Imaging.Metafile metafile = new System.Drawing.Imaging.Metafile(file))
            {
                // The longer side gets the full size and the shorter side is scaled by the ratio.
                // A 400 by 200 metafile at 2048 gives 2048 by 1024, and a 200 by 400 one gives
                // 1024 by 2048. Max(1, ...) keeps a very thin drawing at least one pixel wide.
                double ratio = (double)metafile.Width / metafile.Height;
                int width = ratio >= 1 ? size : (int)System.Math.Max(1, size * ratio);
                int height = ratio >= 1 ? (int)System.Math.Max(1, size / ratio) : size;
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                {
                    using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                    {
                        // The bitmap is cleared to transparent first, so areas the metafile does
                        // not paint stay see-through in the 32-bit ARGB result.
                        graphics.Clear(System.Drawing.Color.Transparent);
                        graphics.DrawImage(metafile, 0, 0, width, height);
                    }
                    // GetHbitmap creates a GDI bitmap that the garbage collector does not free, so
                    // the finally block deletes it whether or not the conversion succeeds.
                    IntPtr hbitmap = bitmap.GetHbitmap();
                    try
                    {
                        BitmapSource source = Imaging.CreateBitmapSourceFromHBitmap(hbitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                        // Freezing makes the bitmap read-only, which lets it be used from other
                        // threads.
                        source.Freeze();
                        return source;
                    }
                    finally
                    {
                        DeleteObject(hbitmap);
                    }
                }
            }
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        protected override int VisualChildrenCount
        {
            // The viewbox is counted after all children of the base class, so it always takes the
            // last index.
            get { return base.VisualChildrenCount + 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return index < base.VisualChildrenCount ? base.GetVisualChild(index) : _viewbox;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);
            // The viewbox is measured and arranged at the entity's Width and Height rather than at
            // the given constraint, to match the size bindings set in the constructor.
            _viewbox.Measure(new Size(Width, Height));
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = base.ArrangeOverride(finalSize);
            _viewbox.Arrange(new Rect(0, 0, Width, Height));
            return size;
        }

        public override void Save(Package package, XmlElement element)
        {
            base.Save(package, element);
            // A null path is written as an empty string. On Load that empty value makes
            // LoadContent return null.
            element.SetAttribute("UriSource", _uriSource ?? "");
            element.SetAttribute("Stretch", Stretch.ToString());
        }

        public override void Load(Package package, XmlElement element)
        {
            base.Load(package, element);
            if (element.HasAttribute("Stretch"))
            {
                // Enum.Parse throws on a name that is not a Stretch member. Stretch is restored
                // before UriSource, which loads the file.
                Stretch = (Stretch)Enum.Parse(typeof(Stretch), element.GetAttribute("Stretch"));
            }
            if (element.HasAttribute("UriSource"))
            {
                UriSource = element.GetAttribute("UriSource");
            }
        }
    }
}
