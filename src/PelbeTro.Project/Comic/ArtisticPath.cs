/*
 * A WPF shape that draws its Data geometry either through the normal Shape rendering or, once an
 * internal stroke object has been set, as a filled outline built by a skeletal stroke.
 * SmoothingAngle and StrokeThickness feed that outline, and changes to SmoothingAngle or Data
 * trigger a new render through their registered metadata.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PelbeTro.Graphics.Media;


namespace PelbeTro.Comic
 {
	public class ArtisticPath : System.Windows.Shapes.Shape
	{
        /// <summary>
        /// Set from inside the assembly. When it is non-null, OnRender skips the default Shape
        /// drawing and builds the skeletal outline instead. It must be a SkeletalStroke, or the
        /// cast in OnRender throws.
        /// </summary>
        internal Stroke _stroke;

        public static readonly DependencyProperty SmoothingAngleProperty =
        DependencyProperty.Register(
        "SmoothingAngle",
        typeof(double),
        typeof(ArtisticPath),
        new FrameworkPropertyMetadata(89.5, FrameworkPropertyMetadataOptions.AffectsRender));

        public double SmoothingAngle
        {
            get { return (double)GetValue(SmoothingAngleProperty); }
            set { SetValue(SmoothingAngleProperty, value); }
        }

        public static readonly DependencyProperty DataProperty =
           DependencyProperty.Register(
               "Data",
               typeof(Geometry),
               typeof(ArtisticPath),
               new FrameworkPropertyMetadata(
                   null,
                   FrameworkPropertyMetadataOptions.AffectsMeasure |
                       FrameworkPropertyMetadataOptions.AffectsRender),
               null
               );
   

        public Geometry Data
        {
            get { return (Geometry)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                Geometry returnValue = Data;
                if (returnValue == null)
                {
                    // prevent MeasureOverride crash with empty geometry
                    returnValue = Geometry.Empty;
                }
                return returnValue;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (_stroke != null)
            {
			    SkeletalStroke skel = (SkeletalStroke)_stroke;

                // The width is copied from StrokeThickness on every render, so the stroke object
                // follows the property without a separate change handler.
                skel.Width = this.StrokeThickness;

                PathGeometry geom;

                // The outline is built from RenderedGeometry, the geometry the Shape derives from
                // DefiningGeometry (that is, Data). It is filled in solid black with no pen, so
                // Fill and Stroke brushes have no effect on this path.
                geom = skel.CreateStreamGeometry(this.RenderedGeometry, this.StrokeThickness, this.SmoothingAngle);

            
                drawingContext.DrawGeometry(Brushes.Black, null, geom);
            }
            else
            {
                base.OnRender(drawingContext);
            }

        }      
	}
}
