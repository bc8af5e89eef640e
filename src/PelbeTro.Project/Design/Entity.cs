using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using PelbeTro.IO;
using PelbeTro.Photos;
using PelbeTro.Plugin;
using PelbeTro.Project.Design.UndoActions;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Extensions;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Design
{
    /// <summary>
    /// Base of every design element. An entity is laid out in its own frame, from 0,0 to Width,
    /// Height, and placed in its parent by its placement: the pivot (the centre of the frame) is
    /// scaled, skewed, rotated and moved to Position. Its children are entities placed the same
    /// way inside its frame.
    /// </summary>
    public class Entity : Canvas, IEntity, ISerialize
    {
        /// <summary>
        /// The entities shown inside this one. A subclass may put a collection of its own here, as
        /// long as it does so in its constructor.
        /// </summary>
        protected internal EntityCollection _children;

        /// <summary>
        /// While false, changes of Opacity (made by animations) do not reach EditOpacity.
        /// </summary>
        internal bool _trackOpacity = true;

        private Matrix _model = Matrix.Identity;

        public Entity()
        {
            _children = (EntityCollection)InternalChildren;
            DefaultSize = new Size(100, 100);
        }

        protected override UIElementCollection CreateUIElementCollection(FrameworkElement logicalParent)
        {
            return new EntityCollection(this, logicalParent);
        }

        public virtual EntityCollection Children
        {
            get { return _children; }
        }

        /// <summary>
        /// Puts an element (such as a progress control) among the entity's children.
        /// </summary>
        public void AddChild(UIElement child)
        {
            Children.Add(child);
        }

        #region Dependency properties

        /// <summary>
        /// The background, offered in the property panel with the entity's appearance.
        /// </summary>
        [Argument(Name = "name_background", Category = "category_Appearrance", ControlType = "BrushBox", IsLarge = true)]
        public static readonly new DependencyProperty BackgroundProperty = Panel.BackgroundProperty;

        public static readonly DependencyProperty UserNameProperty =
            DependencyProperty.Register("UserName", typeof(string), typeof(Entity), new UIPropertyMetadata(""));

        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(Point), typeof(Entity),
            new FrameworkPropertyMetadata(new Point(), FrameworkPropertyMetadataOptions.AffectsParentArrange, OnPlacementChanged));

        public static readonly DependencyProperty RotationProperty =
            DependencyProperty.Register("Rotation", typeof(double), typeof(Entity),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsParentArrange, OnPlacementChanged));

        public static readonly DependencyProperty ScaleXProperty =
            DependencyProperty.Register("ScaleX", typeof(double), typeof(Entity),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsParentArrange, OnPlacementChanged));

        public static readonly DependencyProperty ScaleYProperty =
            DependencyProperty.Register("ScaleY", typeof(double), typeof(Entity),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsParentArrange, OnPlacementChanged));

        public static readonly DependencyProperty SkewXProperty =
            DependencyProperty.Register("SkewX", typeof(double), typeof(Entity),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsParentArrange, OnPlacementChanged));

        public static readonly DependencyProperty SkewYProperty =
            DependencyProperty.Register("SkewY", typeof(double), typeof(Entity),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsParentArrange, OnPlacementChanged));

        public static readonly DependencyProperty PhotoProperty =
            DependencyProperty.Register("Photo", typeof(Photo), typeof(Entity),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnPhotoChanged));

        public static readonly DependencyProperty GeometryProperty =
            DependencyProperty.Register("Geometry", typeof(Geometry), typeof(Entity), new UIPropertyMetadata(null));

        public static readonly DependencyProperty EditOpacityProperty =
            DependencyProperty.Register("EditOpacity", typeof(double), typeof(Entity), new UIPropertyMetadata(1.0));

        public static readonly DependencyProperty IsActiveContainerProperty =
            DependencyProperty.Register("IsActiveContainer", typeof(bool), typeof(Entity),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The file name of the fill photo when it comes from a non-local file system (used by the print editor).
        /// </summary>
        public static readonly DependencyProperty FillSourceProperty =
            DependencyProperty.Register("FillSource", typeof(string), typeof(Entity), new PropertyMetadata(null));

        public string FillSource
        {
            get { return (string)GetValue(FillSourceProperty); }
            set { SetValue(FillSourceProperty, value); }
        }

        public string UserName
        {
            get { return (string)GetValue(UserNameProperty); }
            set { SetValue(UserNameProperty, value); }
        }

        /// <summary>
        /// Where the pivot (the centre of the entity) stands in the parent's frame.
        /// </summary>
        public Point Position
        {
            get { return (Point)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        /// <summary>
        /// Rotation in degrees, clockwise, about the pivot.
        /// </summary>
        public double Rotation
        {
            get { return (double)GetValue(RotationProperty); }
            set { SetValue(RotationProperty, value); }
        }

        public double ScaleX
        {
            get { return (double)GetValue(ScaleXProperty); }
            set { SetValue(ScaleXProperty, value); }
        }

        public double ScaleY
        {
            get { return (double)GetValue(ScaleYProperty); }
            set { SetValue(ScaleYProperty, value); }
        }

        public double SkewX
        {
            get { return (double)GetValue(SkewXProperty); }
            set { SetValue(SkewXProperty, value); }
        }

        public double SkewY
        {
            get { return (double)GetValue(SkewYProperty); }
            set { SetValue(SkewYProperty, value); }
        }

        /// <summary>
        /// The photo filling the entity; it becomes the entity's background.
        /// </summary>
        public Photo Photo
        {
            get { return (Photo)GetValue(PhotoProperty); }
            set { SetValue(PhotoProperty, value); }
        }

        /// <summary>
        /// The outline the entity stands for, such as the shape of a paper zone. It is kept as
        /// given, in its own units.
        /// </summary>
        public Geometry Geometry
        {
            get { return (Geometry)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }

        /// <summary>
        /// The opacity set by the user, which animations start from.
        /// </summary>
        public double EditOpacity
        {
            get { return (double)GetValue(EditOpacityProperty); }
            set { SetValue(EditOpacityProperty, value); }
        }

        public bool IsActiveContainer
        {
            get { return (bool)GetValue(IsActiveContainerProperty); }
            set { SetValue(IsActiveContainerProperty, value); }
        }

        #endregion

        #region Plain properties

        /// <summary>
        /// Size a new entity of this kind is created with.
        /// </summary>
        public Size DefaultSize { get; set; }

        /// <summary>
        /// Whether an edit tool can change the entity's content.
        /// </summary>
        public bool IsEditable { get; set; }

        /// <summary>
        /// Set once the entity is known to the undo manager.
        /// </summary>
        public bool IsUndoRegistred { get; set; }

        /// <summary>
        /// Whether the edit tool opens on the entity as soon as it has been drawn.
        /// </summary>
        public bool EditOnCreate { get; set; }

        /// <summary>
        /// Part of the entity picked by a selection tool, in the entity's own frame, or null.
        /// </summary>
        public Geometry SelectionGeometry { get; set; }

        /// <summary>
        /// An entity that can be rotated but not resized.
        /// </summary>
        public bool RotateOnly { get; set; }

        /// <summary>
        /// Registers changes of this entity's properties for undo.
        /// </summary>
        protected DependencyPropertyAction DependencyPropertyAction
        {
            get { return new DependencyPropertyAction(this); }
        }

        public virtual bool CanRotate
        {
            get { return true; }
        }

        public double PivotX
        {
            get { return Width * 0.5; }
        }

        public double PivotY
        {
            get { return Height * 0.5; }
        }

        #endregion

        #region Placement

        private static void OnPlacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Entity)d).UpdatePlacement();
        }

        /// <summary>
        /// Scale, skew, rotation and position, taking coordinates relative to the pivot into the
        /// parent's frame. Animations set it directly; a change of the placement builds it again.
        /// </summary>
        public Matrix Model
        {
            get { return _model; }
            set
            {
                _model = value;
                ApplyTransform();
            }
        }

        /// <summary>
        /// Takes the entity's own frame into its parent's frame.
        /// </summary>
        public Transform Transform
        {
            get
            {
                Matrix matrix = Matrix.Identity;
                matrix.Translate(-PivotX, -PivotY);
                matrix.Append(_model);
                return new MatrixTransform(matrix);
            }
        }

        private bool _placedByParent;

        /// <summary>
        /// The placement is shown as the render transform while the entity is one of the children
        /// of another entity. Anywhere else (a scene in a viewer, a page drawn on paper, the parts
        /// an entity draws itself with) it is left alone, and a transform set here is taken off.
        /// </summary>
        private void ApplyTransform()
        {
            Entity parent = VisualTreeHelper.GetParent(this) as Entity;
            if (parent != null && parent._children.Contains(this))
            {
                RenderTransform = Transform;
                _placedByParent = true;
            }
            else if (_placedByParent)
            {
                RenderTransform = null;
                _placedByParent = false;
            }
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            ApplyTransform();
        }

        protected virtual void UpdatePlacement()
        {
            Matrix matrix = Matrix.Identity;
            matrix.Scale(ScaleX, ScaleY);
            matrix.Skew(SkewX, SkewY);
            matrix.Rotate(Rotation);
            matrix.Translate(Position.X, Position.Y);
            Model = matrix;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == WidthProperty || e.Property == HeightProperty)
            {
                ApplyTransform();
            }
            else if (e.Property == OpacityProperty && _trackOpacity)
            {
                EditOpacity = (double)e.NewValue;
            }
        }

        #endregion

        #region Layout

        protected override int VisualChildrenCount
        {
            get { return _children.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _children[index];
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size infinity = new Size(double.PositiveInfinity, double.PositiveInfinity);
            foreach (UIElement child in _children)
            {
                if (child != null)
                {
                    child.Measure(infinity);
                }
            }
            return new Size();
        }

        /// <summary>
        /// Every child is laid out in its own frame at 0,0; its placement transform puts it in
        /// place.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in _children)
            {
                if (child != null)
                {
                    child.Arrange(new Rect(child.DesiredSize));
                }
            }
            return finalSize;
        }

        #endregion

        /// <summary>
        /// The entity's own drawing: the background fills the outline of Geometry (a page's zone
        /// shape) stretched over the box. Entities without a Geometry paint no background here;
        /// shapes and panels paint theirs in their own outline.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            Geometry geometry = Geometry;
            if (Background == null || geometry == null || geometry.IsEmpty() || double.IsNaN(Width) || double.IsNaN(Height))
            {
                return;
            }
            GeometryGroup outline = new GeometryGroup();
            outline.Children.Add(geometry);
            Rect bounds = outline.Bounds;
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }
            Matrix matrix = Matrix.Identity;
            matrix.Translate(-bounds.X, -bounds.Y);
            matrix.Scale(Width / bounds.Width, Height / bounds.Height);
            outline.Transform = new MatrixTransform(matrix);
            dc.DrawGeometry(Background, null, outline);
        }

        #region Geometry and hit testing

        /// <summary>
        /// The outline of the entity in its parent's frame.
        /// </summary>
        public virtual Geometry VisualGeometry
        {
            get
            {
                Geometry geometry = new RectangleGeometry(new Rect(0, 0, Width, Height));
                geometry.Transform = Transform;
                return geometry;
            }
        }

        /// <summary>
        /// The outline used to lay out and align the entity, in its parent's frame.
        /// </summary>
        public virtual Geometry LogicalGeometry
        {
            get { return VisualGeometry; }
        }

        /// <summary>
        /// The outline a shadow is cast from, in the entity's own frame.
        /// </summary>
        public virtual Geometry GetShadowGeometry()
        {
            return new RectangleGeometry(new Rect(0, 0, Width, Height));
        }

        /// <summary>
        /// Whether the point, in the parent's frame, falls on the entity.
        /// </summary>
        public virtual bool HitTest(Point hitPoint)
        {
            return VisualGeometry.FillContains(hitPoint);
        }

        /// <summary>
        /// Whether the geometry, in the parent's frame, touches the entity.
        /// </summary>
        public virtual bool HitTest(Geometry hitGeometry)
        {
            return hitGeometry.FillContainsWithDetail(VisualGeometry) != IntersectionDetail.Empty;
        }

        #endregion

        #region Content

        /// <summary>
        /// All entities below this one, parents before their children.
        /// </summary>
        public Entity[] GetChildren()
        {
            List<Entity> list = new List<Entity>();
            GetChildren(list);
            return list.ToArray();
        }

        private void GetChildren(List<Entity> list)
        {
            foreach (UIElement child in Children)
            {
                Entity entity = child as Entity;
                if (entity != null)
                {
                    list.Add(entity);
                    entity.GetChildren(list);
                }
            }
        }

        /// <summary>
        /// The entity draws itself, so it is its own visual.
        /// </summary>
        public Visual Render()
        {
            // An entity outside any visual tree is laid out here at its own size, so a brush
            // drawing it finds it laid out.
            if (VisualTreeHelper.GetParent(this) == null && !double.IsNaN(Width) && !double.IsNaN(Height))
            {
                Measure(new Size(Width, Height));
                Arrange(new Rect(0, 0, Width, Height));
                UpdateLayout();
            }
            return this;
        }

        /// <summary>
        /// Brings content that depends on outside data up to date; nothing to do here.
        /// </summary>
        public virtual void UpdateContent()
        {
        }

        /// <summary>
        /// Makes the current look of the entity the default of new entities of its kind; nothing
        /// to keep here.
        /// </summary>
        public virtual void UpdateDefaultValues()
        {
        }

        private static void OnPhotoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Entity)d).OnPhotoChanged((Photo)e.OldValue, (Photo)e.NewValue);
        }

        /// <summary>
        /// A photo is shown as an image brush on the background, following the photo's image.
        /// </summary>
        protected virtual void OnPhotoChanged(Photo oldValue, Photo newValue)
        {
            if (newValue != null)
            {
                ImageBrush brush = new ImageBrush();
                brush.Stretch = Stretch.UniformToFill;
                Binding binding = new Binding("ImageSource");
                binding.Source = newValue;
                BindingOperations.SetBinding(brush, ImageBrush.ImageSourceProperty, binding);
                Background = brush;
            }
            else if (oldValue != null)
            {
                Background = null;
            }
        }

        /// <summary>
        /// A deep copy made by saving the entity and loading it into a new one of the same type.
        /// The copy is loaded with undo recording off, as a document is, so copies made for
        /// printing or pasting record nothing into the undo manager of a scene.
        /// </summary>
        public virtual Entity Clone()
        {
            Entity clone = (Entity)Activator.CreateInstance(GetType());
            WithoutUndo(() =>
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    using (Package package = Package.Open(stream, FileMode.Create))
                    {
                        XmlDocument document = new XmlDocument();
                        XmlElement element = document.CreateElement(GetType().ToString());
                        document.AppendChild(element);
                        Save(package, element);
                        clone.Load(package, element);
                    }
                }
            });
            return clone;
        }

        /// <summary>
        /// Runs the action with the current undo manager off, so the entities it builds or loads
        /// record nothing; the manager's state is put back afterwards, also on failure.
        /// </summary>
        internal static void WithoutUndo(Action action)
        {
            UndoManager undoManager = UndoManager.Current;
            bool undoEnabled = undoManager != null && undoManager.IsEnabled;
            if (undoManager != null)
            {
                undoManager.IsEnabled = false;
            }
            try
            {
                action();
            }
            finally
            {
                if (undoManager != null)
                {
                    undoManager.IsEnabled = undoEnabled;
                }
            }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Writes the placement, size, opacity and look as attributes and XAML children. A photo is
        /// copied into the package as a part, so the saved document holds its images.
        /// </summary>
        public virtual void Save(Package package, XmlElement element)
        {
            XmlDocument document = element.OwnerDocument;
            if (!String.IsNullOrEmpty(Name))
            {
                element.SetAttribute("Name", Name);
            }
            element.SetAttribute("UserName", UserName ?? "");
            element.SetAttribute("PositionX", ConverterHelper.ToString(Position.X));
            element.SetAttribute("PositionY", ConverterHelper.ToString(Position.Y));
            element.SetAttribute("Rotation", ConverterHelper.ToString(Rotation));
            element.SetAttribute("ScaleX", ConverterHelper.ToString(ScaleX));
            element.SetAttribute("ScaleY", ConverterHelper.ToString(ScaleY));
            element.SetAttribute("SkewX", ConverterHelper.ToString(SkewX));
            element.SetAttribute("SkewY", ConverterHelper.ToString(SkewY));
            element.SetAttribute("Width", ConverterHelper.ToString(Width));
            element.SetAttribute("Height", ConverterHelper.ToString(Height));
            element.SetAttribute("Opacity", ConverterHelper.ToString(EditOpacity));
            element.SetAttribute("ClipToBounds", ClipToBounds.ToString());
            if (ContainerEntity.GetIsLocked(this))
            {
                element.SetAttribute("IsLocked", "True");
            }
            if (Visibility != Visibility.Visible)
            {
                element.SetAttribute("Visibility", Visibility.ToString());
            }

            if (Photo != null)
            {
                XmlElement xmlPhoto = document.CreateElement("Entity.Photo");
                xmlPhoto.SetAttribute("Filename", Photo.Filename ?? "");
                string part = SavePhoto(package, Photo.Filename);
                if (part != null)
                {
                    xmlPhoto.SetAttribute("Part", part);
                }
                element.AppendChild(xmlPhoto);
            }
            else if (Background != null)
            {
                XmlElement xmlBackground = document.CreateElement("Entity.Background");
                xmlBackground.InnerXml = XamlWriter.Save(Background);
                element.AppendChild(xmlBackground);
            }

            if (Geometry != null)
            {
                XmlElement xmlGeometry = document.CreateElement("Entity.Geometry");
                xmlGeometry.InnerXml = XamlWriter.Save(Geometry);
                element.AppendChild(xmlGeometry);
            }
        }

        /// <summary>
        /// Reads back what Save wrote; missing attributes keep their defaults.
        /// </summary>
        public virtual void Load(Package package, XmlElement element)
        {
            if (element.HasAttribute("Name"))
            {
                Name = element.GetAttribute("Name");
            }
            if (element.HasAttribute("UserName"))
            {
                UserName = element.GetAttribute("UserName");
            }
            ReadDouble(element, "Width", WidthProperty);
            ReadDouble(element, "Height", HeightProperty);
            if (element.HasAttribute("PositionX") && element.HasAttribute("PositionY"))
            {
                Position = new Point(ConverterHelper.ParseDouble(element.GetAttribute("PositionX")), ConverterHelper.ParseDouble(element.GetAttribute("PositionY")));
            }
            ReadDouble(element, "Rotation", RotationProperty);
            ReadDouble(element, "ScaleX", ScaleXProperty);
            ReadDouble(element, "ScaleY", ScaleYProperty);
            ReadDouble(element, "SkewX", SkewXProperty);
            ReadDouble(element, "SkewY", SkewYProperty);
            ReadDouble(element, "Opacity", OpacityProperty);
            if (element.HasAttribute("ClipToBounds"))
            {
                ClipToBounds = bool.Parse(element.GetAttribute("ClipToBounds"));
            }
            if (element.HasAttribute("IsLocked"))
            {
                ContainerEntity.SetIsLocked(this, bool.Parse(element.GetAttribute("IsLocked")));
            }
            if (element.HasAttribute("Visibility"))
            {
                Visibility = (Visibility)Enum.Parse(typeof(Visibility), element.GetAttribute("Visibility"));
            }

            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child == null)
                {
                    continue;
                }
                switch (child.Name)
                {
                    case "Entity.Background":
                        Background = ParseMediaMarkup(child.InnerXml) as Brush;
                        break;
                    case "Entity.Geometry":
                        Geometry = ParseMediaMarkup(child.InnerXml) as Geometry;
                        break;
                    case "Entity.Photo":
                        Photo = LoadPhoto(package, child.GetAttribute("Filename"), child.GetAttribute("Part"));
                        break;
                }
            }
        }

        /// <summary>
        /// Parses brush or geometry markup read from a file. Markup naming anything but media
        /// types of the presentation namespace, or holding a markup extension other than
        /// {x:Null}, gives null, so a file cannot make the parser create other objects or run code.
        /// </summary>
        protected static object ParseMediaMarkup(string xaml)
        {
            const string presentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            const string xamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xaml);
            foreach (XmlElement node in doc.SelectNodes("//*"))
            {
                string typeName = node.LocalName.Split('.')[0];
                if (node.NamespaceURI != presentationNs
                    || (typeof(Brush).Assembly.GetType("System.Windows.Media." + typeName) == null
                        && typeof(Brush).Assembly.GetType("System.Windows.Media.Imaging." + typeName) == null))
                    return null;
                foreach (XmlAttribute attr in node.Attributes)
                {
                    string ns = attr.NamespaceURI;
                    if (ns.Length > 0 && ns != presentationNs && ns != xamlNs && ns != "http://www.w3.org/2000/xmlns/" && ns != "http://www.w3.org/XML/1998/namespace")
                        return null;
                    string value = attr.Value.Trim();
                    if (value.StartsWith("{") && !value.StartsWith("{}") && value != "{x:Null}")
                        return null;
                }
            }
            return XamlReader.Parse(xaml);
        }

        /// <summary>
        /// Sets the property from the attribute when the element has it.
        /// </summary>
        private void ReadDouble(XmlElement element, string name, DependencyProperty property)
        {
            if (element.HasAttribute(name))
            {
                SetValue(property, ConverterHelper.ParseDouble(element.GetAttribute(name)));
            }
        }

        /// <summary>
        /// Copies the photo's file into the package under a name of its own and returns the part
        /// name, or null when the file cannot be read. A photo read from an opened document's
        /// package keeps its part name, so that package's mount finds it again once the document
        /// is saved over its file; a part already copied is shared.
        /// </summary>
        private static string SavePhoto(Package package, string filename)
        {
            if (String.IsNullOrEmpty(filename))
            {
                return null;
            }
            try
            {
                string part = filename.StartsWith("!pkg") ? "/" + filename.Substring(filename.IndexOf("://") + 3) : "/Images/" + Guid.NewGuid().ToString("N") + System.IO.Path.GetExtension(filename);
                if (package.PartExists(new Uri(part, UriKind.Relative)))
                {
                    return part;
                }
                using (Stream source = OpenPhoto(filename))
                {
                    if (source == null)
                    {
                        return null;
                    }
                    PackagePart packagePart = package.CreatePart(new Uri(part, UriKind.Relative), "application/octet-stream", CompressionOption.NotCompressed);
                    using (Stream target = packagePart.GetStream(FileMode.Create, FileAccess.Write))
                    {
                        source.CopyTo(target);
                    }
                    return part;
                }
            }
            catch (Exception e)
            {
                e.TraceException();
                return null;
            }
        }

        private static Stream OpenPhoto(string filename)
        {
            if (filename.Contains("://") && !filename.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                return FileManager.Current.Read(filename, true);
            }
            string path = filename.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(filename).LocalPath : filename;
            return File.Exists(path) ? File.OpenRead(path) : null;
        }

        /// <summary>
        /// The "!pkg" mount of the document that Document.Load is reading; null outside a load.
        /// </summary>
        internal static string DocumentMount;

        /// <summary>
        /// The photo is read from the package of the document being opened (mounted by the document
        /// as a "!pkg" file system), or for a copy from the mount its file names, when the part is
        /// there; else from its original file.
        /// </summary>
        private static Photo LoadPhoto(Package package, string filename, string part)
        {
            if (!String.IsNullOrEmpty(part))
            {
                string inner = part.TrimStart('/');
                string mount = DocumentMount ?? (filename.StartsWith("!pkg") ? filename.Substring(0, filename.IndexOf("://")) : null);
                // Exists answers false for a package without the part's folder, where Find throws.
                if (mount != null && FileManager.Current.Exists(mount + "://" + inner))
                {
                    return new Photo(mount + "://" + inner);
                }
                if (String.IsNullOrEmpty(filename) || !File.Exists(filename))
                {
                    Uri uri = new Uri(part, UriKind.Relative);
                    if (package.PartExists(uri))
                    {
                        string temp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetFileName(part));
                        using (Stream source = package.GetPart(uri).GetStream(FileMode.Open, FileAccess.Read))
                        using (FileStream target = File.Create(temp))
                        {
                            source.CopyTo(target);
                        }
                        return new Photo(temp);
                    }
                }
            }
            string alternate;
            if (ContentManager.Singleton != null && ContentManager.Singleton.SelectAlternate(filename, out alternate))
            {
                filename = alternate;
            }
            return String.IsNullOrEmpty(filename) ? null : new Photo(filename);
        }

        /// <summary>
        /// Saves the entity alone into a package file.
        /// </summary>
        public void Save(string filename)
        {
            using (Package package = Package.Open(filename, FileMode.Create))
            {
                Uri uri = PackUriHelper.CreatePartUri(new Uri("/Entity.xml", UriKind.Relative));
                PackagePart part = package.CreatePart(uri, System.Net.Mime.MediaTypeNames.Text.Xml, CompressionOption.Maximum);
                XmlDocument document = new XmlDocument();
                XmlElement element = document.CreateElement(GetType().ToString());
                document.AppendChild(element);
                Save(package, element);
                using (Stream stream = part.GetStream(FileMode.Create, FileAccess.Write))
                {
                    document.Save(stream);
                }
            }
        }

        /// <summary>
        /// Loads the entity from a package file that Save(string) wrote.
        /// </summary>
        public void Load(string filename)
        {
            using (Package package = Package.Open(filename, FileMode.Open, FileAccess.Read))
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                using (Stream stream = package.GetPart(PackUriHelper.CreatePartUri(new Uri("/Entity.xml", UriKind.Relative))).GetStream(FileMode.Open, FileAccess.Read))
                {
                    document.Load(stream);
                }
                Load(package, document.DocumentElement);
            }
        }

        #endregion
    }
}
