/*
 * A comic panel entity whose outline is a path geometry drawn by a Path child, and whose child
 * entities live in a ClipContainer that is cut to that outline's rendered geometry on every
 * arrange. Each stroke property and the outline are dependency properties whose change handlers
 * register an undo action, raise a bubbling routed event, and then push the new value to the Path
 * with the undo manager switched off. Static default values seed every new panel and can be reset
 * or captured from an existing panel. Save and Load keep the stroke settings and the outline as
 * attributes and XAML in an XmlElement, and a second Save writes only the outline to a stream and
 * renders a 172x172 thumbnail.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;
using System.Xml;
using System.Windows.Data;
using System.IO;
using System.Windows.Media.Imaging;
using System.IO.Packaging;
using System.Collections.Specialized;
using System.Windows.Controls;

using PelbeTro.Design;
using PelbeTro.Project.Design.Entities;
using PelbeTro.Utilities;
using PelbeTro.Graphics.Media;

using PelbeTro.Plugin;
using PelbeTro.Project.Design.UndoActions;
using PelbeTro.Utilities.Helpers;
using Path = PelbeTro.Project.Design.Entities.Path;

namespace PelbeTro.Comic
{
    public class PanelEntity : ContainerEntity
    {
        /// <summary>
        /// Holds the child entities (Children returns its collection) and is visual child 0, so
        /// everything in the panel is drawn under the outline and clipped by ArrangeOverride.
        /// </summary>
        ClipContainer _clip;

        /// <summary>
        /// AffectsArrange makes an outline change re-run ArrangeOverride, which refreshes the clip
        /// on the child container.
        /// </summary>
        public static readonly DependencyProperty PathGeometryProperty =
            DependencyProperty.Register("PathGeometry", typeof(PathGeometry), typeof(PanelEntity), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange, OnPathGeometryChanged));

        public static readonly RoutedEvent PathGeometryChangedEvent =
            EventManager.RegisterRoutedEvent("PathGeometryChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<PathGeometry>), typeof(PanelEntity));

        /// <summary>
        /// Visual child 1, drawn on top of the clipped children; it receives every stroke value and
        /// the outline from the change handlers below.
        /// </summary>
        Path _shape;

        /// <summary>
        /// The metadata default is a black brush, but the constructor replaces it with a clone of
        /// DefaultStrokeBrush, which may be null.
        /// </summary>
        [ArgumentAttribute(Name = "name_StrokeColor", Category = "category_Stroke", ControlType = "BrushBox", IsLarge = true)]
        public static readonly DependencyProperty StrokeBrushProperty =
            DependencyProperty.Register("StrokeBrush", typeof(Brush), typeof(PanelEntity), new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 0, 0, 0)), FrameworkPropertyMetadataOptions.AffectsRender, OnStrokeBrushChanged));

        [ArgumentAttribute(Name = "name_Stroke", Category = "category_Stroke", ControlType = "StrokeComboBox")]
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Stroke), typeof(PanelEntity), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnStrokeChanged));

        /// <summary>
        /// The metadata default of 1.0 is overwritten in the constructor by DefaultStrokeThickness,
        /// which is 5 after ResetDefaultValues.
        /// </summary>
        [ArgumentAttribute(Name = "name_StrokeThickness", Category = "category_Stroke", ControlType = "NumericUpDown", Minimum = 0, Maximum = 100, DefaultWidth = 50)]
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(PanelEntity), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender, OnStrokeThicknessChanged));

        public static readonly DependencyProperty StrokeColorProperty =
            DependencyProperty.Register("StrokeColor", typeof(Color), typeof(PanelEntity), new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.AffectsRender, OnStrokeColorChanged));

        [ArgumentAttribute(Name = "name_BreakAtJoints", Category = "category_Stroke", ControlType = "CheckBox")]
        public static readonly DependencyProperty BreakAtJointsProperty =
            DependencyProperty.Register("BreakAtJoints", typeof(bool), typeof(PanelEntity), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, OnBreakAtJointsChanged));

        public static readonly RoutedEvent BreakAtJointsChangedEvent =
            EventManager.RegisterRoutedEvent("BreakAtJointsChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(PanelEntity));

        public static readonly RoutedEvent StrokeThicknessChangedEvent =
            EventManager.RegisterRoutedEvent("StrokeThicknessChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(PanelEntity));

        public static readonly RoutedEvent StrokeColorChangedEvent =
            EventManager.RegisterRoutedEvent("StrokeColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(PanelEntity));

        public static readonly RoutedEvent StrokeChangedEvent =
            EventManager.RegisterRoutedEvent("StrokeChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Stroke>), typeof(PanelEntity));

        public static readonly RoutedEvent StrokeBrushChangedEvent =
            EventManager.RegisterRoutedEvent("StrokeBrushChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Brush>), typeof(PanelEntity));

        /// <summary>
        /// Static values shared by all panels: the constructor reads them, and ResetDefaultValues
        /// and UpdateDefaultValues write them.
        /// </summary>
        public static Brush DefaultBackground { get; set; }
        public static Stroke DefaultStroke { get; set; }
        public static Brush DefaultStrokeBrush { get; set; }
        public static double DefaultStrokeThickness { get; set; }
        public static bool DefaultBreakAtJoints { get; set; }
        public static double DefaultOpacity { get; set; }

        /// <summary>
        /// Restores the built-in defaults; if loading the default stroke file throws for any
        /// reason, DefaultStroke becomes null and new panels get no stroke style.
        /// </summary>
        public static void ResetDefaultValues()
        {
            DefaultBackground = Brushes.White;

            // Load the default stroke
            try
            {
                // The path is resolved against Environment.CurrentDirectory, so the result depends
                // on the process working directory rather than on where the program lives.
                string path = System.IO.Path.Combine(Environment.CurrentDirectory, "Data\\Strokes\\Default.sks");
                DefaultStroke = Stroke.Load(path);
            }
            catch (Exception)
            {
                DefaultStroke = null;
            }
            DefaultStrokeBrush = Brushes.Black;
            DefaultStrokeThickness = 5;
            DefaultBreakAtJoints = false;
            DefaultOpacity = 1;
        }

        /// <summary>
        /// Runs once before the first panel is created, so the constructor always finds the
        /// defaults filled in.
        /// </summary>
        static PanelEntity()
        {
            ResetDefaultValues();
        }

        /// <summary>
        /// Copies this panel's look into the static defaults so that panels created afterwards
        /// match it; a panel with a Photo leaves the defaults untouched.
        /// </summary>
        public override void UpdateDefaultValues()
		{
			if (Photo != null)
				return;

            // Brushes are cloned with CloneCurrentValue so that later edits to this panel's
            // brushes do not change the defaults.
            DefaultBackground = Background != null ? Background.CloneCurrentValue() : null;
            // Both branches yield the same reference, so the Stroke object is shared with this
            // panel rather than copied.
            DefaultStroke = Stroke != null ? Stroke : null;
            DefaultStrokeBrush = StrokeBrush != null ? StrokeBrush.CloneCurrentValue() : null;
            DefaultStrokeThickness = StrokeThickness;
            DefaultBreakAtJoints = BreakAtJoints;
            DefaultOpacity = Opacity;
		}

		/// <summary>
		/// Read only in ArrangeOverride; when false the child container is drawn without a clip.
		/// </summary>
		bool _isClippingEnabled = true;
		/// <summary>
		/// The undo manager is switched off for the whole setup so that the initial values are not
		/// recorded as undoable edits, and its earlier state is put back at the end.
		/// </summary>
		public PanelEntity()
			: base(false)
		{
			// Stays true, and is never used, when there is no current undo manager.
			bool undoAbled = true;
			if (UndoManager.Current != null)
			{
				undoAbled = UndoManager.Current.IsEnabled;
				UndoManager.Current.IsEnabled = false;
			}

			UserName = Utilities.Helpers.StringTableHelper.GetString(typeof(PanelEntity), "panel");
			// Each panel gets its own clone, so editing one panel's background does not repaint
			// the others.
			Background = DefaultBackground != null ? DefaultBackground.CloneCurrentValue() : null;

            _clip = new ClipContainer(this);


			Path shape = new Path();
			// The starting outline is a flattened 100x100 rectangle set directly on the shape; the
			// panel's own PathGeometry property is left at its null default here.
			shape.PathGeometry = new RectangleGeometry(new Rect(0, 0, 100, 100)).GetFlattenedPathGeometry();
			Shape = shape;

			AddVisualChild(_clip);

            // The three bindings make the clip container follow the panel's Width, Height and
            // Background.
            Binding b = new Binding("Width");
			b.Source = this;
			_clip.SetBinding(WidthProperty, b);

            b = new Binding("Height");
			b.Source = this;
			_clip.SetBinding(HeightProperty, b);

            b = new Binding("Background");
            b.Source = this;
            _clip.SetBinding(BackgroundProperty, b);

            // Additions and removals in the clipped collection are passed on to the scene through
            // _children_CollectionChanged.
            Children.CollectionChanged += new NotifyCollectionChangedEventHandler(_children_CollectionChanged);

			#region "set default..."
			// Each assignment goes through its change handler, which forwards the value to Shape;
			// the handlers only run when the value actually differs from the current one.
			StrokeBrush = DefaultStrokeBrush != null ? DefaultStrokeBrush.CloneCurrentValue() : null;
			StrokeThickness = DefaultStrokeThickness;
			Opacity = DefaultOpacity;
			BreakAtJoints = DefaultBreakAtJoints;
			Stroke = DefaultStroke;
			#endregion

			if (UndoManager.Current != null)
			{
				UndoManager.Current.IsEnabled = undoAbled;
			}
		}

		/// <summary>
		/// Children are stored inside the clip container, so they are laid out and clipped there
		/// rather than directly in the panel.
		/// </summary>
		public override EntityCollection Children
		{
			get
			{
				return _clip._children;
			}
		}

		#region "path geometry"
		public PathGeometry PathGeometry
		{
			get { return (PathGeometry)GetValue(PathGeometryProperty); }
            set { SetValue(PathGeometryProperty, value); }
		}

		public event RoutedPropertyChangedEventHandler<PathGeometry> PathGeometryChanged
        {
			add { AddHandler(PathGeometryChangedEvent, value); }
			remove { RemoveHandler(PathGeometryChangedEvent, value); }
		}

		static void OnPathGeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PanelEntity)d).OnPathGeometryChanged((PathGeometry)e.OldValue, (PathGeometry)e.NewValue);
		}

		/// <summary>
		/// Order: record the old value for undo, notify listeners, then update the shape with undo
		/// off so that the shape's own change is not recorded as a separate step.
		/// </summary>
		protected virtual void OnPathGeometryChanged(PathGeometry oldValue, PathGeometry newValue)
		{
			// Undo action...
			DependencyPropertyAction.Register(oldValue, PathGeometryProperty);

			RaiseEvent(new RoutedPropertyChangedEventArgs<PathGeometry>(oldValue, newValue, PathGeometryChangedEvent));

			if (UndoManager.Current != null)
			{
				bool enabled = UndoManager.Current.IsEnabled;
				UndoManager.Current.IsEnabled = false;
				Shape.PathGeometry = newValue;
				UndoManager.Current.IsEnabled = enabled;
			}
			else
				Shape.PathGeometry = newValue;
		}
		#endregion

        /// <summary>
        /// The setter detaches any previous shape (visual link and bindings) before adopting the
        /// new one. The value must not be null, because its Background is set immediately.
        /// </summary>
        public Path Shape
        {
			get { return _shape; }
            private set
            {
				if (_shape != null)
				{
					RemoveVisualChild(_shape);
					BindingOperations.ClearAllBindings(_shape);
				}

				_shape = value;
				// The shape's background is cleared because the clip container, bound to the
				// panel's Background, paints the fill.
				_shape.Background = null;
				AddVisualChild(_shape);

				Binding b = new Binding("Width");
				b.Source = this;
				_shape.SetBinding(WidthProperty, b);

				b = new Binding("Height");
				b.Source = this;
				_shape.SetBinding(HeightProperty, b);
            }
        }

		/// <summary>
		/// Setting this forces a new arrange, which adds or removes the clip on the child
		/// container.
		/// </summary>
		public bool IsClippingEnabled
		{
			set
			{
				_isClippingEnabled = value;
				InvalidateArrange();
			}
		}

		/// <summary>
		/// Forwarded only when the panel belongs to a scene; otherwise the change is ignored.
		/// </summary>
		void _children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Scene scene = Scene.GetScene(this);
			if (scene != null)
			{
				scene.OnChildrenChanged(this, e);
			}
		}

		/// <summary>
		/// Clones the shape's geometry, moves its bounds to the origin, scales it to Width x Height
		/// and then applies the entity Transform. For example, bounds (10,20,50,25) with a 100x50
		/// panel translate by (-10,-20) and scale by (2,2). The clone keeps the shape's own
		/// geometry untransformed.
		/// </summary>
		public override Geometry VisualGeometry
		{
			get
			{
				Geometry result = Shape.GetGeometry();
				result = result.CloneCurrentValue();
				Rect bounds = result.Bounds;
				Matrix matrix = new Matrix();
				matrix.Translate(-bounds.X, -bounds.Y);
				matrix.Scale(Width / bounds.Width, Height / bounds.Height);

				TransformGroup tg = new TransformGroup();
				tg.Children.Add(new MatrixTransform(matrix));
				tg.Children.Add(Transform);
				result.Transform = tg;

				return result;
			}
		}

		/// <summary>
		/// Computed exactly like VisualGeometry: the normalized, size-fitted outline followed by
		/// the entity Transform.
		/// </summary>
		public override Geometry LogicalGeometry
		{
			get
			{
				Geometry result = Shape.GetGeometry();
				result = result.CloneCurrentValue();
				Rect bounds = result.Bounds;
				Matrix matrix = new Matrix();
				matrix.Translate(-bounds.X, -bounds.Y);
				matrix.Scale(Width / bounds.Width, Height / bounds.Height);

				TransformGroup tg = new TransformGroup();
				tg.Children.Add(new MatrixTransform(matrix));
				tg.Children.Add(Transform);
				result.Transform = tg;

				return result;
			}
		}

		/// <summary>
		/// Fixed at two: the clip container at index 0 and the shape at every other index.
		/// </summary>
		protected override int VisualChildrenCount
		{
			get
			{
				return 2;
			}
		}

		protected override Visual GetVisualChild(int index)
		{
			switch (index)
			{
				case 0:
					return _clip;

				default:
					return Shape;
			}
		}

		/// <summary>
		/// Returns the base size but also measures both private visuals, which the base class does
		/// not know about.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			Size result = base.MeasureOverride(availableSize);

			_clip.Measure(availableSize);
			Shape.Measure(availableSize);

			return result;
		}

		/// <summary>
		/// Both visuals are arranged to the base result, and the clip is then taken from
		/// Shape.RenderedGeometry. That geometry is read after Shape.Arrange so that it matches the
		/// new size.
		/// </summary>
		protected override Size ArrangeOverride(Size finalSize)
		{
			Size result = base.ArrangeOverride(finalSize);

			_clip.Arrange(new Rect(result));
			Shape.Arrange(new Rect(result));

			_clip.Clip = _isClippingEnabled ? Shape.RenderedGeometry : null;

			return result;
		}

		#region "stroke..."
		public Brush StrokeBrush
		{
			get { return (Brush)GetValue(StrokeBrushProperty); }
			set { SetValue(StrokeBrushProperty, value); }
		}

		/// <summary> 
		/// "StrokeBrush" Occurs when the property value changes.
		/// </summary>
		public event RoutedPropertyChangedEventHandler<Brush> StrokeBrushChanged
		{
			add { AddHandler(StrokeBrushChangedEvent, value); }
			remove { RemoveHandler(StrokeBrushChangedEvent, value); }
		}

		static void OnStrokeBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PanelEntity)d).OnStrokeBrushChanged((Brush)e.OldValue, (Brush)e.NewValue);
		}

		/// <summary>
		/// OnStrokeBrushChanged
		/// </summary>
		protected virtual void OnStrokeBrushChanged(Brush oldValue, Brush newValue)
		{
			// Undo action...
			DependencyPropertyAction.Register(oldValue, StrokeBrushProperty, oldValue == newValue);

			RaiseEvent(new RoutedPropertyChangedEventArgs<Brush>(oldValue, newValue, StrokeBrushChangedEvent));
			if (UndoManager.Current != null)
			{
				bool enabled = UndoManager.Current.IsEnabled;
				UndoManager.Current.IsEnabled = false;
				Shape.StrokeBrush = newValue;
				UndoManager.Current.IsEnabled = enabled;
			}
			else
				Shape.StrokeBrush = newValue;
		}

		public bool BreakAtJoints
		{
			get { return (bool)GetValue(BreakAtJointsProperty); }
            set { SetValue(BreakAtJointsProperty, value); }
		}

        public double StrokeThickness
        {
			get { return (double)GetValue(StrokeThicknessProperty); }
			set { SetValue(StrokeThicknessProperty, value); }
        }

        /// <summary>
        /// Forwarded to Shape.StrokeColor; Load only sets it when the element has no
        /// Entity.StrokeBrush child.
        /// </summary>
        public Color StrokeColor
        {
			get { return (Color)GetValue(StrokeColorProperty); }
            set { SetValue(StrokeColorProperty, value); }
        }

		public Stroke Stroke
		{
			get { return (Stroke)GetValue(StrokeProperty); }
			set { SetValue(StrokeProperty, value); }
		}

		/// <summary>
		/// BreakAtJoints
		/// </summary>
		public event RoutedPropertyChangedEventHandler<bool> BreakAtJointsChanged
		{
			add { AddHandler(BreakAtJointsChangedEvent, value); }
			remove { RemoveHandler(BreakAtJointsChangedEvent, value); }
		}

		/// <summary>
		/// StrokeThickness
		/// </summary>
		public event RoutedPropertyChangedEventHandler<double> StrokeThicknessChanged
		{
			add { AddHandler(StrokeThicknessChangedEvent, value); }
			remove { RemoveHandler(StrokeThicknessChangedEvent, value); }
		}

		/// <summary>
		/// StrokeColor
		/// </summary>
		public event RoutedPropertyChangedEventHandler<Color> StrokeColorChanged
		{
			add { AddHandler(StrokeColorChangedEvent, value); }
			remove { RemoveHandler(StrokeColorChangedEvent, value); }
		}

		/// <summary>
		/// Occurs when the property value changes.
		/// </summary>
		public event RoutedPropertyChangedEventHandler<Stroke> StrokeChanged
		{
			add { AddHandler(StrokeChangedEvent, value); }
			remove { RemoveHandler(StrokeChangedEvent, value); }
		}

		/// <summary> "BreakAtJoints" Occurs when the property value changes. </summary>
		static void OnBreakAtJointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PanelEntity)d).OnBreakAtJointsChanged((bool)e.OldValue, (bool)e.NewValue);
		}
		/// <summary> OnBreakAtJointsChanged</summary>
		protected virtual void OnBreakAtJointsChanged(bool oldValue, bool newValue)
		{
			// The same sequence as the other handlers: register undo with the old value, raise the
			// event, then set the shape with undo off.
			DependencyPropertyAction.Register(oldValue, BreakAtJointsProperty);

			RaiseEvent(new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, BreakAtJointsChangedEvent));
			if (UndoManager.Current != null)
			{
				bool enabled = UndoManager.Current.IsEnabled;
				UndoManager.Current.IsEnabled = false;
				Shape.BreakAtJoints = newValue;
				UndoManager.Current.IsEnabled = enabled;
			}
			else
				Shape.BreakAtJoints = newValue;
		}

		/// <summary> "StrokeThickness" Occurs when the property value changes. </summary>
		static void OnStrokeThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PanelEntity)d).OnStrokeThicknessChanged((double)e.OldValue, (double)e.NewValue);
		}
		/// <summary> OnStrokeThicknessChanged</summary>
		protected virtual void OnStrokeThicknessChanged(double oldValue, double newValue)
		{
			// The thickness reaches the shape unchanged; a value of 0 is what Load uses when no
			// attribute is present.
			DependencyPropertyAction.Register(oldValue, StrokeThicknessProperty);

			RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, StrokeThicknessChangedEvent));
			if (UndoManager.Current != null)
			{
				bool enabled = UndoManager.Current.IsEnabled;
				UndoManager.Current.IsEnabled = false;
				Shape.StrokeThickness = newValue;
				UndoManager.Current.IsEnabled = enabled;
			}
			else
				Shape.StrokeThickness = newValue;
		}

		/// <summary> "StrokeColor" Occurs when the property value changes. </summary>
		static void OnStrokeColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PanelEntity)d).OnStrokeColorChanged((Color)e.OldValue, (Color)e.NewValue);
		}
		/// <summary> OnStrokeColorChanged</summary>
		protected virtual void OnStrokeColorChanged(Color oldValue, Color newValue)
		{
			DependencyPropertyAction.Register(oldValue, StrokeColorProperty);

			RaiseEvent(new RoutedPropertyChangedEventArgs<Color>(oldValue, newValue, StrokeColorChangedEvent));
			if (UndoManager.Current != null)
			{
				bool enabled = UndoManager.Current.IsEnabled;
				UndoManager.Current.IsEnabled = false;
				Shape.StrokeColor = newValue;
				UndoManager.Current.IsEnabled = enabled;
			}
			else
				Shape.StrokeColor = newValue;
		}

		/// <summary> "Stroke" Occurs when the property value changes. </summary>
		static void OnStrokeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PanelEntity)d).OnStrokeChanged((Stroke)e.OldValue, (Stroke)e.NewValue);
		}
		/// <summary> OnStrokeChanged</summary>
		protected virtual void OnStrokeChanged(Stroke oldValue, Stroke newValue)
		{
			// Stroke objects are passed by reference to the shape; Save keeps only the file name
			// of the stroke.
			DependencyPropertyAction.Register(oldValue, StrokeProperty);

			RaiseEvent(new RoutedPropertyChangedEventArgs<Stroke>(oldValue, newValue, StrokeChangedEvent));
			if (UndoManager.Current != null)
			{
				bool enabled = UndoManager.Current.IsEnabled;
				UndoManager.Current.IsEnabled = false;
				Shape.Stroke = newValue;
				UndoManager.Current.IsEnabled = enabled;
			}
			else
				Shape.Stroke = newValue;
		}
		#endregion

		#region "Save/Load"
		/// <summary>
		/// Saves the panel to the specified XmlElement.
		/// </summary>
		/// <remarks>
		/// The element will be filled with the state of this entity.
		/// </remarks>
		/// <param name="package">The package the method creates the underlying file system in.</param>
		/// <param name="element">
		/// A panel is actually a XmlElement containing all the relevant informations about the state of the entity.
		/// </param>
		public override void Save(Package package, XmlElement element)
		{
			// The base state is written first, then the stroke attributes and the brush and
			// outline child elements. StrokeThickness is written only when positive and
			// BreakAtJoints only when true; Load treats a missing value as 0 or false.
			base.Save(package, element);

			// Stroke
			if (Stroke != null)
			{
				// Only the file name is stored, so Load looks for the stroke under Data\Strokes in
				// the current directory.
				element.SetAttribute("Stroke", System.IO.Path.GetFileName(Stroke.FileName).ToString());
			}

			// StrokeColor
			element.SetAttribute("StrokeColor", StrokeColor.ToString());

			// StrokeBrush
			if (StrokeBrush != null)
			{
				// The brush is stored as XAML markup inside an Entity.StrokeBrush child element;
				// Load parses it back from InnerXml, or from InnerText if that fails.
				System.Xml.XmlElement fill = element.OwnerDocument.CreateElement("Entity.StrokeBrush");
				fill.InnerXml = XamlWriter.Save(StrokeBrush);
				element.AppendChild(fill);
			}

			// StrokeThickness
			if (StrokeThickness > 0)
			{
				element.SetAttribute("StrokeThickness", StrokeThickness.ToString());
			}

			// BreakAtJoints
			if (BreakAtJoints == true)
			{
				element.SetAttribute("BreakAtJoints", "True");
			}

			// The outline is stored as XAML inside an Entity.Shape child element.
			PathGeometry geometry = PathGeometry;
			// Save PathGeometry separately
			System.Xml.XmlElement shape = element.OwnerDocument.CreateElement("Entity.Shape");
			shape.InnerXml = XamlWriter.Save(geometry);
			element.AppendChild(shape);
		}

		/// <summary>
		/// Loads the panel from the specified XmlElement.
		/// </summary>
		/// <remarks>
		/// The panel is filled with the state provided by the element.
		/// </remarks>
		/// <param name="package">The package the method loads the panel from. Normally the method doesn't have to open any more file systems than the one specified in the package.</param>
		/// <param name="element">An XmlElement containing the state of a panel.</param>
		public override void Load(Package package, XmlElement element)
		{
			// Each stroke setting is reset before it is read, so missing data gives known values
			// (no brush, thickness 0, no joint breaks). Stroke is the exception: without the
			// attribute it keeps its current value.
			base.Load(package, element);

			//
			// Element parameters
			//
			// Stroke
			if (element.HasAttribute("Stroke"))
			{
				string p = System.IO.Path.Combine(Environment.CurrentDirectory, "Data\\Strokes");

				// Resolved against the working directory's Data\Strokes folder; an exception from
				// Stroke.Load is not caught here.
				Stroke = Stroke.Load(System.IO.Path.Combine(p, element.GetAttribute("Stroke")));
			}

			bool fillFound = false;
			// Cleared first so that an element without a brush child ends up with no brush; if
			// there are several brush children, the last one wins.
			StrokeBrush = null;
			foreach (System.Xml.XmlElement child in element.ChildNodes)
			{
				if (child.Name == "Entity.StrokeBrush")
				{
					Brush brush = null;
					try
					{
						// The InnerXml markup is tried first, and InnerText is parsed only if that
						// attempt throws.
						brush = ParseMediaMarkup(child.InnerXml) as Brush;
					}
					catch (Exception)
					{
						// This try catch block is a fix for a bug in the XamlWriter.Save method.
						brush = ParseMediaMarkup(child.InnerText) as Brush;
					}
					StrokeBrush = brush;
					fillFound = true;
				}
			}

			// The stored color is used only when no brush element was found, and it defaults to
			// opaque black.
			if (!fillFound)
			{
				StrokeColor = Color.FromArgb(255, 0, 0, 0);
				if (element.HasAttribute("StrokeColor"))
				{
					StrokeColor = (Color)ColorConverter.ConvertFromString(element.Attributes["StrokeColor"].Value);
				}
			}

			StrokeThickness = 0;
			if (element.HasAttribute("StrokeThickness"))
			{
				StrokeThickness = ConverterHelper.ParseDouble(element.GetAttribute("StrokeThickness"));
			}

			BreakAtJoints = false;
			if (element.HasAttribute("BreakAtJoints"))
			{
				// bool.Parse ignores case, so the "True" that Save writes reads back as true.
				BreakAtJoints = bool.Parse(element.GetAttribute("BreakAtJoints"));
			}

			//
			// Child elements
			//
			foreach (XmlElement child in element.ChildNodes)
			{
				if (child.Name == "Entity.Shape")
				{
					PathGeometry geometry = null;
					try
					{
						geometry = ParseMediaMarkup(child.InnerXml) as PathGeometry;
					}
					catch (Exception)
					{
						// This try catch block is a fix for a bug in the XamlWriter.Save method.
						geometry = ParseMediaMarkup(child.InnerText) as PathGeometry;
					}

					// Setting the property runs OnPathGeometryChanged, which registers undo and
					// passes the outline to Shape.
					PathGeometry = geometry;
				}
			}
		}

		/// <summary>
		/// Writes the outline as XAML to the stream, then renders a thumbnail in which the larger
		/// side of the outline is scaled to 162 px inside a 172x172 bitmap; the 5 px margin on each
		/// side leaves room for the stroke. The width and height outputs are the ceilings of the
		/// unscaled bounds, so 120.3 becomes 121.
		/// </summary>
		public void Save(Stream stream, out BitmapSource thumb, out int width, out int height)
		{
			XamlWriter.Save(PathGeometry, stream);

			// A new PathGeometry wraps the outline so that the thumbnail transform does not change
			// the PathGeometry property itself.
			PathGeometry geometry = new PathGeometry();
			geometry.AddGeometry(PathGeometry);

			// For example, bounds of 324x200 give a factor of 0.5, so the thumbnail outline is
			// 162x100.
			double factor = 162/System.Math.Max(PathGeometry.Bounds.Width, PathGeometry.Bounds.Height);

			// Konstruieren einer Transformation, die die Geometrie an die Sprechblase anpasst
			Matrix m = new Matrix();
			m.Translate(-PathGeometry.Bounds.X, -PathGeometry.Bounds.Y);
			m.Scale(factor, factor);

			geometry.Transform = new MatrixTransform(m);


			System.Windows.Shapes.Path authorPanelBalloon = new System.Windows.Shapes.Path();
				
			authorPanelBalloon.Data = geometry;
			// The thumbnail style is fixed: light gray fill, black 5 px stroke, round joins and
			// caps, regardless of the panel's own stroke settings.
			authorPanelBalloon.Fill = new SolidColorBrush(Color.FromRgb(240, 240, 240));
			authorPanelBalloon.Stroke = Brushes.Black;
			authorPanelBalloon.StrokeThickness = 5;
			authorPanelBalloon.StrokeLineJoin = PenLineJoin.Round;
			authorPanelBalloon.StrokeStartLineCap = PenLineCap.Round;
			authorPanelBalloon.StrokeEndLineCap = PenLineCap.Round;

			Grid grid = new Grid();
			grid.Height = 172;
			grid.Width = 172;
			authorPanelBalloon.HorizontalAlignment = HorizontalAlignment.Center;
			authorPanelBalloon.VerticalAlignment = VerticalAlignment.Center;
			grid.Children.Add(authorPanelBalloon);

			// Neu rendern
			grid.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			grid.Arrange(new Rect(grid.DesiredSize));

			// The bitmap is rendered at 96 DPI, so one pixel equals one device-independent unit.
			RenderTargetBitmap b = new RenderTargetBitmap(172, 172, 96d, 96d, PixelFormats.Default);
			b.Render(grid);
			thumb = b;

			width = (int)System.Math.Ceiling(PathGeometry.Bounds.Width);
			height = (int)System.Math.Ceiling(PathGeometry.Bounds.Height);
		}

		private void Load(Stream stream)
		{
			// If the stream holds XAML that is not a PathGeometry, the as cast sets the outline to
			// null.
			PathGeometry = XamlReader.Load(stream) as PathGeometry;
		}
		#endregion
	}
}
