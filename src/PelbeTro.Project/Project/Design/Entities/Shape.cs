using System;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Xml;
using PelbeTro.Design;
using PelbeTro.Graphics.Media;
using PelbeTro.Photos;
using PelbeTro.Plugin;
using PelbeTro.Project.Design.UndoActions;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;
using Brushes=System.Windows.Media.Brushes;

namespace PelbeTro.Project.Design.Entities
{
	/// <summary>
	/// Represents a shape entity.
	/// </summary>
	public class Shape : Entity
	{
		#region Static Source

		#region Static Fields

		/// <summary>
		/// Identify the <see cref="StrokeBrush"/> dependency property.
		/// </summary>
		[Argument(Name="name_StrokeColor", Category = "category_Stroke", ControlType="BrushBox", IsLarge=true)]
		public static readonly DependencyProperty StrokeBrushProperty =
			DependencyProperty.Register("StrokeBrush", typeof(Brush), typeof(Shape), 
				new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 0, 0, 0)),FrameworkPropertyMetadataOptions.AffectsRender,
				new PropertyChangedCallback(OnStrokeBrushChanged)));

		/// <summary>
		/// Identify the <see cref="Stroke"/> dependency property.
		/// </summary>
		[Argument(Name="name_Stroke", ControlType="StrokeComboBox", Category="category_Stroke")]
		public static readonly DependencyProperty StrokeProperty =
			DependencyProperty.Register("Stroke", typeof(Stroke), typeof(Shape), 
				new FrameworkPropertyMetadata(null, 
					FrameworkPropertyMetadataOptions.AffectsRender,
					new PropertyChangedCallback(OnStrokeChanged)));

		/// <summary>
		/// Identify the <see cref="StrokeColor"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty StrokeColorProperty =
			DependencyProperty.Register("StrokeColor", typeof(Color), typeof(Shape), 
				new FrameworkPropertyMetadata(Colors.Black,
				FrameworkPropertyMetadataOptions.AffectsRender, 
				new PropertyChangedCallback(OnStrokeColorChanged)));

		/// <summary>
		/// Identify the <see cref="SmoothingAngle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty SmoothingAngleProperty =
			DependencyProperty.Register("SmoothingAngle", typeof(double), typeof(Shape), new UIPropertyMetadata(30d, new PropertyChangedCallback(OnSmoothingAngleChanged)));

		/// <summary>
		/// Identify the <see cref="StrokeThickness"/> dependency property.
		/// </summary>
		[Argument(Name="name_StrokeThickness", Category = "category_Stroke", ControlType="NumericUpDown", Minimum=0, Maximum=100, DefaultWidth=50)]
		public static readonly DependencyProperty StrokeThicknessProperty =
			DependencyProperty.Register("StrokeThickness", typeof(double), typeof(Shape), 
				new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsRender,
				new PropertyChangedCallback(OnStrokeThicknessChanged)));

		/// <summary>
		/// Identify the <see cref="Stretch"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty StretchProperty =
			DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Shape), 
				new FrameworkPropertyMetadata(Stretch.Fill, FrameworkPropertyMetadataOptions.AffectsRender,
				new PropertyChangedCallback(OnStretchChanged)));

		/// <summary>
		/// Identify the <see cref="BreakAtJoints"/> dependency property.
		/// </summary>
        [Argument(Name = "name_BreakAtJoints", ControlType = "CheckBox", Category = "category_Stroke")]
		public static readonly DependencyProperty BreakAtJointsProperty =
			DependencyProperty.Register("BreakAtJoints", typeof(bool), typeof(Shape), 
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender,
				new PropertyChangedCallback(OnBreakAtJointsChanged)));

		/// <summary>
		/// Identify the <see cref="BreakAtJointsChanged"/> routed event.
		/// </summary>
		public static readonly RoutedEvent BreakAtJointsChangedEvent = EventManager.RegisterRoutedEvent(
			"BreakAtJointsChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(Shape));

		/// <summary>
		/// Identify the <see cref="SmoothingAngleChanged"/> routed event.
		/// </summary>
		public static readonly RoutedEvent SmoothingAngleChangedEvent = EventManager.RegisterRoutedEvent(
			"SmoothingAngleChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(Shape));

		/// <summary>
		/// Identify the <see cref="StrokeThicknessChanged"/> routed
		/// event.
		/// </summary>
		public static readonly RoutedEvent StrokeThicknessChangedEvent = EventManager.RegisterRoutedEvent(
			"StrokeThicknessChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(Shape));

		/// <summary>
		/// Identify the <see cref="StretchChanged"/> routed event.
		/// </summary>
		public static readonly RoutedEvent StretchChangedEvent = EventManager.RegisterRoutedEvent(
			"StretchChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Stretch>), typeof(Shape));

		/// <summary>
		/// Identify the <see cref="StrokeColorChanged"/> routed event.
		/// </summary>
		public static readonly RoutedEvent StrokeColorChangedEvent = EventManager.RegisterRoutedEvent(
			"StrokeColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(Shape));

		/// <summary>
		/// Identify the <see cref="StrokeChanged"/> routed event.
		/// </summary>
		public static readonly RoutedEvent StrokeChangedEvent = EventManager.RegisterRoutedEvent(
			"StrokeChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Stroke>), typeof(Shape));

		/// <summary>
		/// Identify the <see cref="StrokeBrushChanged"/> routed event.
		/// </summary>
		public static readonly RoutedEvent StrokeBrushChangedEvent = EventManager.RegisterRoutedEvent(
			"StrokeBrushChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Brush>), typeof(Shape));


		#endregion

		#region Static Properties
		/// <summary>
		/// Gets the original default background of a new <see cref="Shape"/>.
		/// </summary>
		public static Brush OriginalBackground{get;private set;}
		/// <summary>
		/// Gets the default background to use when creating a new <see cref="Shape"/>.
		/// </summary>
		public static Brush DefaultBackground{get;set;}
		/// <summary>
		/// Gets the default <see cref="Stroke"/> object to use when creating a new <see cref="Shape"/>. Default is loaded from the default stroke file.
		/// </summary>
		public static Stroke DefaultStroke{get;set;}
		/// <summary>
		/// Gets the default <see cref="Brush"/> to use when creating a new <see cref="Shape"/>.
		/// </summary>
		public static Brush DefaultStrokeBrush{get;set;}
		/// <summary>
		/// Gets the default StrokeThickness to use when creating a new <see cref="Shape"/>. Default becomes 0.
		/// </summary>
		public static double DefaultStrokeThickness{get;set;}
		/// <summary>
		/// Gets the default BreakAtJoints value to use when creating a new <see cref="Shape"/>. Default becomes <see langword="false"/>.
		/// </summary>
		public static bool DefaultBreakAtJoints{get;set;}
		/// <summary>
		/// Gets the default Opacity to use when creating a new <see cref="Shape"/>. Default becomes 1.
		/// </summary>
		public static double DefaultOpacity{get;set;}
		#endregion

		#region Static Methods

		/// <summary>
		/// Resets all the default values to their initial settings.
		/// </summary>
		public static void ResetDefaultValues()
		{
			DefaultBackground          = OriginalBackground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 221, 0));
			try
			{
				string strokePath = System.IO.Path.Combine(Environment.CurrentDirectory, @"Data\Strokes\Default.sks");
				DefaultStroke = Stroke.Load(strokePath);
			}
			catch(Exception)
			{
				DefaultStroke = null;
			}
			DefaultStrokeBrush = System.Windows.Media.Brushes.Black;
			DefaultStrokeThickness	   = 0d;
			DefaultBreakAtJoints       = false;
			DefaultOpacity             = 1d;
		}
		#endregion

		/// <summary>
		/// Initializes the static members of the <see cref="Shape"/> class.
		/// </summary>
		static Shape()
		{
			ResetDefaultValues();
		}
		#endregion


		/// <summary>
		/// Updates the default values to the current settings.
		/// </summary>
		public override void UpdateDefaultValues()
		{
			if(Photo == null)
			{
				DefaultBackground          = Background != null ? Background.CloneCurrentValue() : null;
				DefaultStroke              = Stroke != null ? Stroke : null;
				DefaultStrokeBrush         = StrokeBrush != null ? StrokeBrush.CloneCurrentValue() : null;
				DefaultStrokeThickness     = StrokeThickness;			
				DefaultBreakAtJoints       = BreakAtJoints;
				DefaultOpacity             = Opacity;
			}
		}

		#region Instance Source

		#region Instance Fields

		/// <summary>
		/// Visual child used to hold the 3D Strokes
		/// </summary>
		protected Viewport3D _vp3D = null;

		#endregion

		#region Instance Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Shape"/> class.
		/// </summary>
		public Shape()
		{
			bool flag = true;
			if(UndoManager.Current != null)
			{
				flag = UndoManager.Current.IsEnabled;
				UndoManager.Current.IsEnabled = false;
			}
			DefaultSize				   = new Size(100,100);
			Background                 = DefaultBackground != null ? DefaultBackground.CloneCurrentValue() : null;
			StrokeBrush                = DefaultStrokeBrush != null ? DefaultStrokeBrush.CloneCurrentValue() : null;
			StrokeThickness			   = DefaultStrokeThickness;
			Opacity                    = DefaultOpacity;
			BreakAtJoints              = DefaultBreakAtJoints;
			Stroke                     = DefaultStroke;
			UserName                   = StringTableHelper.GetString(typeof(Shape), "shape");
			if(UndoManager.Current != null)
			{
				UndoManager.Current.IsEnabled = flag;
			}
		}

		#endregion


		#region Public Properties

		#region _non-animatable_

		/// <summary>
		/// Gets or set a value indicating the Brush to draw the stroke.
		/// </summary>
		public Brush StrokeBrush
		{
			get { return (Brush)GetValue(StrokeBrushProperty); }
			set { SetValue(StrokeBrushProperty, value); }
		}

		/// <summary>
		/// Occurs when the <see cref="StrokeBrush"/> property changes.
		/// </summary>
		public event RoutedPropertyChangedEventHandler<Brush> StrokeBrushChanged
		{
			add { AddHandler(StrokeBrushChangedEvent, value); }
			remove { RemoveHandler(StrokeBrushChangedEvent, value); }
		}

		private static void OnStrokeBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Shape)d).OnStrokeBrushChanged((Brush)e.OldValue, (Brush)e.NewValue);
		}

		/// <summary>
		/// Called when the <see cref="StrokeBrush"/> property changes.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		protected virtual void OnStrokeBrushChanged(Brush oldValue, Brush newValue)
		{
			DependencyPropertyAction.Register(oldValue, StrokeBrushProperty, oldValue == newValue);
			RaiseEvent(new RoutedPropertyChangedEventArgs<Brush>(oldValue, newValue, StrokeBrushChangedEvent));
		}

		/// <summary>
		/// Gets or sets a value indicating whether the geometry will exhibit no smoothing in the joints.
		/// </summary>
		public bool BreakAtJoints
		{
			get { return (bool) GetValue(BreakAtJointsProperty); }
			set { SetValue(BreakAtJointsProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating the angle used to smooth the joints.
		/// </summary>
		public double SmoothingAngle
		{
			get { return (double) GetValue(SmoothingAngleProperty); }
			set { SetValue(SmoothingAngleProperty, value); }
		}

		/// <summary>
		/// Gets or set a value indicating the thickness of the stroke.
		/// </summary>
		public double StrokeThickness
		{
			get { return (double) GetValue(StrokeThicknessProperty); }
			set { SetValue(StrokeThicknessProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating how the shape should stretch to fill the allocated layout space.
		/// </summary>
		public Stretch Stretch
		{
			get { return (Stretch) GetValue(StretchProperty); }
			set { SetValue(StretchProperty, value); }
		}

		/// <summary>
		/// Gets or sets the stroke color.
		/// </summary>
		/// <value>The color of the stroke.</value>
		public Color StrokeColor
		{
			get { return (Color)GetValue(StrokeColorProperty); }
			set { SetValue(StrokeColorProperty, value); }
		}

		/// <summary>
		/// Gets or sets the stroke object.
		/// </summary>
		/// <value>The stroke object.</value>
		public Stroke Stroke
		{
			get { return (Stroke)GetValue(StrokeProperty); }
			set { SetValue(StrokeProperty, value); }
		}

		#endregion
		#endregion

		#region Events

		#region _non-animatable_

		/// <summary>
		/// Occurs when the <see cref="BreakAtJoints"/> property changes.
		/// </summary>
		public event RoutedPropertyChangedEventHandler<bool> BreakAtJointsChanged
		{
			add { AddHandler(BreakAtJointsChangedEvent, value); }
			remove { RemoveHandler(BreakAtJointsChangedEvent, value); }
		}
		/// <summary>
		/// Occurs when the <see cref="SmoothingAngle"/> property changes.
		/// </summary>
		public event RoutedPropertyChangedEventHandler<double> SmoothingAngleChanged
		{
			add { AddHandler(SmoothingAngleChangedEvent, value); }
			remove { RemoveHandler(SmoothingAngleChangedEvent, value); }
		}
		/// <summary>
		/// Occurs when the <see cref="StrokeThickness"/> property changes.
		/// </summary>
		public event RoutedPropertyChangedEventHandler<double> StrokeThicknessChanged
		{
			add { AddHandler(StrokeThicknessChangedEvent, value); }
			remove { RemoveHandler(StrokeThicknessChangedEvent, value); }
		}
		/// <summary>
		/// Occurs when the <see cref="Stretch"/> property changes.
		/// </summary>
		public event RoutedPropertyChangedEventHandler<Stretch> StretchChanged
		{
			add { AddHandler(StretchChangedEvent, value); }
			remove { RemoveHandler(StretchChangedEvent, value); }
		}
	
		/// <summary>
		/// Occurs when the <see cref="StrokeColor"/> property changes.
		/// </summary>
		public event RoutedPropertyChangedEventHandler<Color> StrokeColorChanged
		{
			add { AddHandler(StrokeColorChangedEvent, value); }
			remove { RemoveHandler(StrokeColorChangedEvent, value); }
		}

		/// <summary>
		/// Occurs when the <see cref="Stroke"/> property changes.
		/// </summary>
		public event RoutedPropertyChangedEventHandler<Stroke> StrokeChanged
		{
			add { AddHandler(StrokeChangedEvent, value); }
			remove { RemoveHandler(StrokeChangedEvent, value); }
		}

		#endregion
		#endregion

		#region Event Handlers

		#region _non-animatable_

		private static void OnBreakAtJointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Shape)d).OnBreakAtJointsChanged((bool)e.OldValue, (bool)e.NewValue);
		}

		/// <summary>
		/// Called when the <see cref="BreakAtJoints"/> property changes.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		protected virtual void OnBreakAtJointsChanged(bool oldValue, bool newValue)
		{
			DependencyPropertyAction.Register(oldValue, BreakAtJointsProperty);
			RaiseEvent(new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, BreakAtJointsChangedEvent));
		}

		private static void OnSmoothingAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Shape)d).OnSmoothingAngleChanged((double)e.OldValue, (double)e.NewValue);
		}

		/// <summary>
		/// Called when the <see cref="SmoothingAngle"/> property changes.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		protected virtual void OnSmoothingAngleChanged(double oldValue, double newValue)
		{
			if(BreakAtJoints)
				InvalidateVisual();

			DependencyPropertyAction.Register(oldValue,SmoothingAngleProperty);
			RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, SmoothingAngleChangedEvent));
		}

		private static void OnStrokeThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Shape)d).OnStrokeThicknessChanged((double)e.OldValue, (double)e.NewValue);
		}

		/// <summary>
		/// Called when the <see cref="StrokeThickness"/> property changes.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		protected virtual void OnStrokeThicknessChanged(double oldValue, double newValue)
		{
			DependencyPropertyAction.Register(oldValue,StrokeThicknessProperty);
			RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, StrokeThicknessChangedEvent));
		}

		private static void OnStretchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Shape)d).OnStretchChanged((Stretch)e.OldValue, (Stretch)e.NewValue);
		}

		/// <summary>
		/// Called when the <see cref="Stretch"/> property changes.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		protected virtual void OnStretchChanged(Stretch oldValue, Stretch newValue)
		{
			DependencyPropertyAction.Register(oldValue, StretchProperty);
			RaiseEvent(new RoutedPropertyChangedEventArgs<Stretch>(oldValue, newValue, StretchChangedEvent));
		}
		
		private static void OnStrokeColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Shape)d).OnStrokeColorChanged((Color)e.OldValue, (Color)e.NewValue);
		}

		/// <summary>
		/// Called when the <see cref="StrokeColor"/> property changes.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		protected virtual void OnStrokeColorChanged(Color oldValue, Color newValue)
		{
			DependencyPropertyAction.Register(oldValue, StrokeColorProperty);
			RaiseEvent(new RoutedPropertyChangedEventArgs<Color>(oldValue, newValue, StrokeColorChangedEvent));
		}

		private static void OnStrokeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Shape)d).OnStrokeChanged((Stroke)e.OldValue, (Stroke)e.NewValue);
		}

		/// <summary>
		/// Called when the <see cref="Stroke"/> property changes.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		protected virtual void OnStrokeChanged(Stroke oldValue, Stroke newValue)
		{
			if(oldValue is BitmapStroke && !(newValue is BitmapStroke))
			{
				RemoveVisualChild(_vp3D);
				_vp3D = null;
			}
			else if(!(oldValue is BitmapStroke) && newValue is BitmapStroke)
			{
				_vp3D = new Viewport3D();
				AddVisualChild(_vp3D);
			}
			DependencyPropertyAction.Register(oldValue, StrokeProperty);
			RaiseEvent(new RoutedPropertyChangedEventArgs<Stroke>(oldValue, newValue, StrokeChangedEvent));
		}

		#endregion
		#endregion
 
		/// <summary>
		/// Determines whether the <see cref="StrokeProperty"/> dependency property serialized.
		/// </summary>
		/// <returns><see langword="true"/> if the <see cref="StrokeProperty"/> dependency property needs serialization; otherwise <see langword="false"/>.</returns>
		public bool ShouldSerializeStroke()
		{
			return Stroke != null;
		}
		
		#region _non-animatable_

		internal virtual Geometry GetGeometry()
		{
			return null;
		}

		/// <summary>
		/// Returns the rendered geometry of this Shape.
		/// </summary>
		public override Geometry GetShadowGeometry()
		{
			return RenderedGeometry;
		}

		/// <summary>
		/// Returns a vector graphics representation of the <see cref="Entity"/>.
		/// </summary>
		public override Geometry VisualGeometry
		{
			get
			{
				Geometry geometry = RenderedGeometry.GetOutlinedPathGeometry();
				geometry.Transform = Transform;
				return geometry;
			}
		}

		/// <summary>
		/// Returns a vector graphics representation of the <see cref="Entity"/>.
		/// </summary>
		public override Geometry LogicalGeometry
		{
			get
			{
				return VisualGeometry;
			}
		}
	
		private Geometry _renderedGeometry;

		/// <summary>
		/// Gets the rendered geometry.
		/// </summary>
		/// <value>The rendered geometry.</value>
		public virtual Geometry RenderedGeometry
		{
			get
			{
				EnsureRenderedGeometry();
				Geometry clone = _renderedGeometry.CloneCurrentValue();
				if(clone == null || clone == Geometry.Empty)
				{
					return Geometry.Empty;
				}
				if (object.ReferenceEquals(clone, _renderedGeometry))
				{
					clone = clone.Clone();
					clone.Freeze();
				}
				return clone;
			}
		}

		/// <summary>
		/// When overridden in a derived class, positions child objects and determines a size for a
		/// <see cref="System.Windows.FrameworkElement"/>-derived class.
		/// </summary>
		/// <param name="finalSize">The final area within the parent that this object should use to
		/// arrange itself and its children.</param>
		/// <returns>
		/// The actual size that is used after the element is arranged in layout.
		/// </returns>
		protected override Size ArrangeOverride(Size finalSize)
		{
			Size s = base.ArrangeOverride(finalSize);
			_renderedGeometry = null;
			return s;
		}

		/// <summary>
		/// Ensures that the rendered geometry has been created.
		/// </summary>
		public void EnsureRenderedGeometry()
		{
			if(_renderedGeometry == null)
			{
				_renderedGeometry = GetGeometry();
				Geometry clone    = _renderedGeometry.CloneCurrentValue();
				if(object.ReferenceEquals(_renderedGeometry, clone))
				{
					_renderedGeometry = clone.Clone();
				}
				else
				{
					_renderedGeometry = clone;
				}
				if(!clone.IsEmpty())
				{
					Rect bounds       = clone.Bounds;
					Matrix matrix     = new Matrix();
					matrix.Translate(-bounds.X,-bounds.Y); 
					matrix.Scale(Width/bounds.Width, Height/bounds.Height);

					Transform t       = _renderedGeometry.Transform;
					if(t == null || t.Value.IsIdentity)
					{
						_renderedGeometry.Transform = new MatrixTransform(matrix);
					}
					else
					{
						_renderedGeometry.Transform = new MatrixTransform(t.Value*matrix);
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Called when the <see cref="Entity.Photo"/> property changes.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		protected override void OnPhotoChanged(Photo oldValue, Photo newValue)
		{
			base.OnPhotoChanged(oldValue, newValue);
			BindingHelper.SetBinding(TileBrush.StretchProperty, Background as ImageBrush,
				  this, StretchProperty, BindingMode.TwoWay);
		}

		/// <summary>
		/// Renders the background and the stroke of this shape.
		/// </summary>
		/// <param name="drawingContext">The drawing context to render to.</param>
		protected override void OnRender(DrawingContext drawingContext)
		{
			
			base.OnRender (drawingContext);
			EnsureRenderedGeometry();

			Pen strokePen     = (StrokeThickness > 0 && StrokeBrush != null) ? new Pen(StrokeBrush, StrokeThickness) : null;
			if (!_renderedGeometry.IsEmpty())
			{
				if (Stroke == null)
				{
					if (Background != null || strokePen != null)
					{
						drawingContext.DrawGeometry(Background, strokePen, _renderedGeometry);
					}
				}
				else
				{
					if (Background != null)
					{
						drawingContext.DrawGeometry(Background, null, _renderedGeometry);
					}
					if (StrokeThickness>0d && StrokeBrush != null)
					{
						if(Stroke is SkeletalStroke)
						{
							SkeletalStroke strk = (SkeletalStroke)Stroke;
							PathGeometry v3dC = strk.CreateStreamGeometry(_renderedGeometry, StrokeThickness, BreakAtJoints? SmoothingAngle: 180);
							//Draw on 2D plane
							drawingContext.DrawGeometry(StrokeBrush, null, v3dC);
						}
					}


				}
			}
			
		}

		#region Serialization

		/// <summary>
		/// Serializes the current <see cref="XmlElement"/> object based on a specified <see cref="Package"/>.
		/// </summary>
		/// <param name="package">The <see cref="Package"/> object to use when serializing.</param>
		/// <param name="element">The <see cref="XmlElement"/> object to use when serializing.</param>
		public override void Save(Package package, XmlElement element)
		{
			base.Save(package, element);
			
			if(Stroke != null)
			{
				element.SetAttribute("Stroke", System.IO.Path.GetFileName(Stroke.FileName).ToString());
			}
			element.SetAttribute("StrokeColor", StrokeColor.ToString());
			if(StrokeBrush != null)
			{
				XmlElement xmlStroke = element.OwnerDocument.CreateElement("Entity.StrokeBrush");
				xmlStroke.InnerXml = XamlWriter.Save(StrokeBrush);
				element.AppendChild(xmlStroke);
			}

			if(StrokeThickness > 0)
				element.SetAttribute("StrokeThickness", StrokeThickness.ToString());

			if(BreakAtJoints)
				element.SetAttribute("BreakAtJoints", "True");
		}

		/// <summary>
		/// Loads the state of the current <see cref="Entity"/> with the
		/// information stored in the provides <see cref="XmlElement"/> object.
		/// </summary>
		/// <param name="package">The <see cref="Package"/> object to use when deserializing.</param>
		/// <param name="element">The <see cref="XmlElement"/> object to use when deserializing.</param>
		/// <exception cref="XmlException">if a problem arises when loading the state of the object.</exception>
		public override void Load(Package package, XmlElement element)
		{
			base.Load(package, element);
			
			if(element.HasAttribute("Stroke"))
			{
				Stroke = Stroke.Load(System.IO.Path.Combine(System.IO.Path.Combine(Environment.CurrentDirectory,@"Data\Strokes"),element.GetAttribute("Stroke")));
			}

			bool flag = false;
			StrokeBrush = null;
			foreach(XmlElement xmlObject in element.ChildNodes)
			{
				if(xmlObject.Name == "Entity.StrokeBrush")
				{
					Brush tmp = null;
					try
					{
						tmp = ParseMediaMarkup(xmlObject.InnerXml) as Brush;
					}
					catch(Exception)
					{
						tmp = ParseMediaMarkup(xmlObject.InnerText) as Brush;
					}
					StrokeBrush = tmp;
					flag = true;
				}
			}
			if(!flag)
			{
				StrokeColor = Color.FromArgb(255,0,0,0);
				if(element.HasAttribute("StrokeColor"))
				{
					StrokeColor			 = (Color)ColorConverter.ConvertFromString(element.Attributes["StrokeColor"].Value);
				}
			}
			StrokeThickness              = 0;
			if(element.HasAttribute("StrokeThickness"))
			{
				StrokeThickness          = ConverterHelper.ParseDouble(element.GetAttribute("StrokeThickness"));
			}
			BreakAtJoints                = false;
			if(element.HasAttribute("BreakAtJoints"))
			{
				BreakAtJoints = Boolean.Parse(element.GetAttribute("BreakAtJoints"));
			}
		}

		#endregion

		#endregion
	}
}
