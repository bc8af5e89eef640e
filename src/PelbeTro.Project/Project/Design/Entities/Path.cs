using System;
using System.IO;
using System.IO.Packaging;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Xml;
using PelbeTro.Graphics.Media;
using PelbeTro.Photos;
using PelbeTro.Plugin;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;
using Brushes=System.Windows.Media.Brushes;
using PelbeTro.Project.Design.UndoActions;

namespace PelbeTro.Project.Design.Entities
{
    /// <summary>
    /// Represents an arbitrary Path entity
    /// </summary>
    public class Path : Shape
    {
		#region Static Source

		#region Static Fields

        /// <summary>
        /// Identify the <see cref="PathGeometry"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PathGeometryProperty =
            DependencyProperty.Register("PathGeometry", typeof(PathGeometry), typeof(Path),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

		#endregion
        #endregion

		#region Instance Fields

		/// <summary>
		/// Viewport3d used to render the path if stroke is BitMap
		/// </summary>
		private Viewport3D _vp;

		/// <summary>
		/// Used to calculate the layout positions of the _vp
		/// </summary>
		private Rect _vpRect = Rect.Empty;

        /// <summary>
        /// BitmapStroke used for rendering
        /// </summary>
        private BitmapStroke bmstroke;
		#endregion

		#region Instance Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Path"/> class.
		/// </summary>
		public Path()
		{
			bool flag = true;
			if(UndoManager.Current != null)
			{
				flag = UndoManager.Current.IsEnabled;
				UndoManager.Current.IsEnabled = false;
			}
			UserName = StringTableHelper.GetString(typeof(Path), "path");
			RectangleGeometry rg = new RectangleGeometry(new Rect(0, 0, 100, 100));
			PathGeometry = rg.GetFlattenedPathGeometry();
			IsEditable = true;
			_vp = new Viewport3D();
			AddVisualChild(_vp);

			if(UndoManager.Current != null)
			{
				UndoManager.Current.IsEnabled = flag;
			}
		}

		#endregion

		#region Public Properties

		#region _non-animatable_
		/// <summary>
		/// Gets or sets the <see cref="PathGeometry"/> for the <see cref="Path"/> object.
		/// </summary>
		public PathGeometry PathGeometry
		{
			get { return (PathGeometry) GetValue(PathGeometryProperty); }
			set { SetValue(PathGeometryProperty, value); }
		}

		#endregion
		#endregion

		#region Protected Properties

		/// <summary>
		/// Gets the number of visual child elements within this element.
		/// </summary>
		protected override int VisualChildrenCount
		{
			get
			{
				return base.VisualChildrenCount + 1;
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Returns the child at the specified index.
		/// </summary>
		/// <param name="index">Zero-based index of child.</param>
		protected override Visual GetVisualChild(int index)
		{

			if (index >= this._children.Count)
			{
				return _vp;
			}
			return base.GetVisualChild(index);
		}
		
		/// <summary>
		/// Provides the behavior for the Measure pass of layout.
		/// </summary>
		/// <param name="constraint">The available size that parent object can give to the child objects.</param>
		/// <returns>The size that this object determine.</returns>
		protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
		{
			if (!this._vpRect.IsEmpty)
			{
                _vp.Measure(this._vpRect.Size);
			}
			return base.MeasureOverride(constraint);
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
		protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
		{
			if(!this._vpRect.IsEmpty)
            {
                _vp.Arrange(this._vpRect);
			}
			return base.ArrangeOverride(finalSize);
		}
		#endregion
		
		#region _non-animatable_

		internal override Geometry GetGeometry()
		{
			return PathGeometry;
		}

		#endregion

		#region public Methods

		/// <summary>
		/// Called when this entity is rendered on the visual system.
		/// This method is called when invalidated
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
		}

		/// <summary>
		/// Updates the <see cref="PathGeometry"/> object to align to the <see cref="Entity.Width"/> and <see cref="Entity.Height"/> properties.
		/// </summary>
		public void UpdateGeometry()
		{
			Matrix matrix				= new Matrix();
			PathGeometry p				= PathGeometry;
			matrix.Translate(-p.Bounds.X, -PathGeometry.Bounds.Y);
			matrix.Scale(Width / PathGeometry.Bounds.Width, Height / PathGeometry.Bounds.Height);
			p							= p.Clone();
			p.Transform					= new MatrixTransform(matrix);
			PathGeometry				= new PathGeometry();
			PathGeometry.AddGeometry(p);
		}

		/// <summary>
		/// Prepares this object to count any applied translations as the last applied
		/// </summary>
		public void Prepare()
		{
			PathGeometry = PathGeometryHelper.UnPoly(PathGeometry);
			PathGeometry.Transform = Transform.Identity;
			UpdateGeometry();
			PathGeometry.Transform = System.Windows.Media.Transform.Identity;
			UpdateGeometry();
		}

		/// <summary>
		/// Rotates the geometry so that when hit Testing it does not take account of the applied <see cref="Entity.Rotation"/> property
		/// </summary>
		public void RotateGeometry()
		{
			Matrix matrix				= new Matrix();
			
			//Remove Rotation
			matrix.Rotate(-Rotation);
			PathGeometry p                 = PathGeometry;
			matrix.Translate(-p.Bounds.X, -PathGeometry.Bounds.Y);
			matrix.Scale(Width / PathGeometry.Bounds.Width, Height / PathGeometry.Bounds.Height);
			p                              = p.Clone();
			p.Transform                    = new MatrixTransform(matrix);
			PathGeometry                   = new PathGeometry();
			PathGeometry.AddGeometry(p);

		}
		#endregion

        #region Serialization

        /// <summary>
        /// Serializes the current <see cref="Entity"/> to an <see cref="XmlElement"/>.
        /// </summary>
        /// <param name="package">A <see cref="Package"/> used to store blob references in the <see cref="XmlElement"/>.</param>
        /// <param name="element">The <see cref="XmlElement"/> to serialize.</param>
        public override void Save(Package package, XmlElement element)
        {
            base.Save(package, element);
			XmlDocument doc         = element.OwnerDocument;
			XmlElement xmlMask      = doc.CreateElement("Entity.Path");
			xmlMask.InnerXml        = XamlWriter.Save(PathGeometry);
			element.AppendChild(xmlMask);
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
			PathGeometry pg;
			foreach(XmlElement xmlObject in element.ChildNodes)
			{
				if(xmlObject.Name == "Entity.Path")
				{
					pg = null;
					try
					{
						pg = ParseMediaMarkup(xmlObject.InnerXml) as PathGeometry;
					}
					catch(Exception)
					{
						pg = ParseMediaMarkup(xmlObject.InnerText) as PathGeometry;
					}
					PathGeometry = pg;
				}
			}
        }
        #endregion

    }
}
