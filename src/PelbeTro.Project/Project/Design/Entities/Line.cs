/*
 * A design entity that cannot be rotated and whose shape is a PathGeometry. A callback keeps a
 * bounding rectangle in step with the path, with each side at least 1 unit and centred on the path
 * bounds, and VisualGeometry maps that rectangle onto the entity's current position and size. The
 * path is saved as XAML inside an Entity.Line element. On load, the XAML is parsed back only after
 * a whitelist check that admits WPF geometry, figure, segment, transform and collection elements
 * in the presentation namespace with plain attribute values.
 */
#region Using Directives

using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.IO.Packaging;
using System.Xml;
using System.Windows.Markup;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Utilities;
using PelbeTro.Design;

#endregion

namespace PelbeTro.Project.Design.Entities
{
    public class Line : Shape
    {
        #region Children

        protected override int VisualChildrenCount
        {
            get
            {
                return base.VisualChildrenCount;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            return base.GetVisualChild(index);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return base.ArrangeOverride(finalSize);
        }

        #endregion

        #region Constructor

        public Line()
        {
            // Undo recording is switched off while the defaults are assigned, so that building a
            // Line records no undo steps. Afterwards the previous enabled state is restored rather
            // than forced on.
            bool undoEnabled = true;

            if (UndoManager.Current != null)
            {
                undoEnabled = UndoManager.Current.IsEnabled;
                UndoManager.Current.IsEnabled = false;
            }

            UserName = StringTableHelper.GetString(typeof(Path), "path");
            // The thickness is never below 1; for example, a default of 0.5 gives 1.
            StrokeThickness = System.Math.Max(1d, DefaultStrokeThickness);

            IsEditable = false;

            if (UndoManager.Current != null)
            {
                UndoManager.Current.IsEnabled = undoEnabled;
            }
        }

        #endregion

        #region Public Properties

        #region PathGeometry

        public static readonly DependencyProperty PathGeometryProperty =
            DependencyProperty.Register(
            "PathGeometry", typeof(PathGeometry), typeof(Line),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(OnPathGeometryPropertyChanged)));

        public PathGeometry PathGeometry
        {
            get
            {
                return (PathGeometry)GetValue(PathGeometryProperty);
            }
            set
            {
                SetValue(PathGeometryProperty, value);
            }
        }

        public RectangleGeometry RectangleGeometry { get; set; }

        private static void OnPathGeometryPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                // A horizontal or vertical path has a zero width or height and would give an empty
                // rectangle. Each dimension is therefore raised to at least 1, and the rectangle
                // is widened about the path's centre. Example: bounds X=10, Y=5, width 0, height
                // 40 give width 1 and X = 10 - (1-0)/2 = 9.5, so the rectangle is (9.5, 5, 1, 40).
                double width = System.Math.Max(1, ((PathGeometry)e.NewValue).Bounds.Width);
                double height = System.Math.Max(1, ((PathGeometry)e.NewValue).Bounds.Height);

                ((Line)d).RectangleGeometry =
                    new RectangleGeometry(
                        new Rect(
                            new Point(
                                ((PathGeometry)e.NewValue).Bounds.X - (width - ((PathGeometry)e.NewValue).Bounds.Width) / 2,
                                ((PathGeometry)e.NewValue).Bounds.Y - (height - ((PathGeometry)e.NewValue).Bounds.Height) / 2),
                            new Size(width, height)));
            }
            else
            {
                ((Line)d).RectangleGeometry = null;
            }
        }

        #endregion

        #endregion

        #region Override Methods

        internal override Geometry GetGeometry()
        {
            return this.PathGeometry;
        }

        public override bool CanRotate
        {
            get
            {
                return false;
            }
        }

        public override Geometry VisualGeometry
        {
            get
            {
                // The rectangle is fitted to the entity: its corner moves to the origin, it is
                // scaled to Width by Height, and it is centred on Position. Example: bounds
                // (9.5,5,1,40), Width 2, Height 80, Position (100,100) give a translate of
                // (-9.5,-5), a scale of (2,2) and a translate of (99,60), so the result is
                // (99,60,2,80).
                if (RectangleGeometry != null && !RectangleGeometry.IsEmpty())
                {
                    // A copy is taken so that setting its Transform leaves the stored rectangle
                    // unchanged.
                    RectangleGeometry result = RectangleGeometry.CloneCurrentValue();

                    Rect bounds = result.Bounds;

                    Matrix matrix = new Matrix();

                    matrix.Translate(-bounds.X, -bounds.Y);
                    matrix.Scale(Width / bounds.Width, Height / bounds.Height);
                    matrix.Translate(Position.X - Width / 2, Position.Y - Height / 2);

                    Transform transform = RectangleGeometry.Transform;

                    // Any existing transform is placed on the left, so WPF's row-vector matrices
                    // apply it before the layout matrix.
                    if (transform == null || transform.Value.IsIdentity)
                        result.Transform = new MatrixTransform(matrix);
                    else
                        result.Transform = new MatrixTransform(transform.Value * matrix);

                    return result;
                }

                // A null or empty rectangle is returned unchanged.
                return RectangleGeometry;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }

        #endregion

        #region Serialization

        public override void Save(Package package, XmlElement element)
        {
            base.Save(package, element);

            XmlDocument document = element.OwnerDocument;

            XmlElement line = document.CreateElement("Entity.Line");
            // XamlWriter output becomes the element's inner XML, which is the form Load tries
            // first.
            line.InnerXml = XamlWriter.Save(PathGeometry);
            element.AppendChild(line);
        }

        public override void Load(Package package, XmlElement element)
        {
            base.Load(package, element);

            // Each child named Entity.Line is parsed in turn, so if there are several, the last
            // one wins.
            foreach (XmlElement curve in element.ChildNodes)
            {
                if (curve.Name == "Entity.Line")
                {
                    PathGeometry geometry = null;
                    // The inner XML is tried first. If parsing or the whitelist check throws, the
                    // element's text is tried instead, which handles markup stored as escaped
                    // text. An exception from this second attempt propagates to the caller.
                    try
                    {
                        geometry = ParsePathGeometry(curve.InnerXml);
                    }
                    catch (Exception)
                    {
                        geometry = ParsePathGeometry(curve.InnerText);
                    }

                    // If the markup parses to something other than a PathGeometry, the cast gives
                    // null, and that also clears RectangleGeometry.
                    PathGeometry = geometry;
                }
            }
        }

        private static PathGeometry ParsePathGeometry(string xaml)
        {
            // The whitelist check runs before XamlReader.Parse, so markup is only instantiated
            // after every element and attribute has passed.
            if (!IsGeometryMarkup(xaml))
                throw new XamlParseException("Unsupported content in line geometry.");

            return XamlReader.Parse(xaml) as PathGeometry;
        }

        private static bool IsGeometryMarkup(string xaml)
        {
            const string presentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            const string xmlnsNamespace = "http://www.w3.org/2000/xmlns/";
            const string xmlNamespace = "http://www.w3.org/XML/1998/namespace";

            XmlDocument markup = new XmlDocument();
            // DTDs are prohibited and no resolver is set, so loading reads only the given string
            // and fetches no external entities.
            markup.XmlResolver = null;

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;

            using (XmlReader reader = XmlReader.Create(new StringReader(xaml), settings))
            {
                markup.Load(reader);
            }

            // Every element is visited, the root included. A single element that fails the check
            // rejects the whole markup.
            foreach (XmlElement node in markup.GetElementsByTagName("*"))
            {
                if (node.NamespaceURI != presentationNamespace)
                    return false;

                string typeName = node.LocalName;
                // Property elements such as PathGeometry.Figures are judged by the part before the
                // dot, so the owning type must itself be allowed.
                int dot = typeName.IndexOf('.');
                if (dot >= 0)
                    typeName = typeName.Substring(0, dot);

                if (!IsGeometryType(typeName))
                    return false;

                foreach (XmlAttribute attribute in node.Attributes)
                {
                    // Namespace declarations and xml: attributes carry no object data and are
                    // skipped.
                    if (attribute.NamespaceURI == xmlnsNamespace || attribute.NamespaceURI == xmlNamespace)
                        continue;

                    // Attributes in any other namespace, such as x:Name or x:Key, are rejected,
                    // and so is attached-property syntax containing a dot.
                    if (attribute.NamespaceURI.Length != 0 || attribute.LocalName.IndexOf('.') >= 0)
                        return false;

                    string value = attribute.Value.TrimStart();
                    // A value starting with { would be a markup extension, such as a binding or
                    // resource lookup, and is refused. The {} prefix is the XAML escape for a
                    // literal brace and is allowed.
                    if (value.StartsWith("{") && !value.StartsWith("{}"))
                        return false;
                }
            }

            return true;
        }

        private static bool IsGeometryType(string typeName)
        {
            // The name is resolved only in System.Windows.Media within Geometry's own assembly.
            // Example: "LineSegment" resolves and passes as a PathSegment, while an unknown name
            // gives null and is rejected.
            Type type = typeof(Geometry).Assembly.GetType("System.Windows.Media." + typeName, false);

            if (type == null)
                return false;

            return typeof(Geometry).IsAssignableFrom(type)
                || typeof(PathFigure).IsAssignableFrom(type)
                || typeof(PathSegment).IsAssignableFrom(type)
                || typeof(Transform).IsAssignableFrom(type)
                || type == typeof(PathFigureCollection)
                || type == typeof(PathSegmentCollection)
                || type == typeof(TransformCollection)
                || type == typeof(GeometryCollection)
                || type == typeof(PointCollection);
        }

        #endregion
    }
}
