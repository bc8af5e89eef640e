/*
 * Shades an adorned element while leaving one clip shape uncovered and outlined in black. When the
 * element is a ContainerEntity with a geometry, a copy of that geometry is fitted to the element's
 * size and turned a quarter for landscape documents. The copy is then cut out of a large rectangle
 * built from the main window through the designer's zoom presenter. Otherwise the whole element is
 * shaded.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Documents;

using PelbeTro.Controls;
using PelbeTro.Design;

using PelbeTro.Print.Core;

namespace PelbeTro.Print.Adorners
{
    /// <summary>
    /// Represents the ClipAdorner element
    /// </summary>
    public class ClipAdorner : Adorner
    {
        /// <summary>
        /// Initializes a new instance of the ClipAdorner class
        /// </summary>
        /// <param name="adornedElement"></param>
        public ClipAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            // Hit testing is off so mouse input reaches the element beneath rather than this
            // overlay.
            IsHitTestVisible = false;
        }

        /// <summary>
        /// The brush used to shade the area outside the clip
        /// </summary>
        private static Brush s_brush = new SolidColorBrush(Color.FromArgb(102, 97, 191, 202));

        /// <summary>
        /// This method is called when the adorner must be rendered
        /// </summary>
        /// <param name="dc"></param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (AdornedElement is ContainerEntity && (AdornedElement as ContainerEntity).Geometry != null)
            {
                // Cloned so that setting Transform below leaves the entity's own geometry
                // untouched.
                Geometry clipgeom = (AdornedElement as ContainerEntity).Geometry.Clone();

                TransformGroup group = new TransformGroup();
                // Moves the bounding box's top-left to the origin so the scales below stretch from
                // (0,0).
                group.Children.Add(new TranslateTransform(-clipgeom.Bounds.X, -clipgeom.Bounds.Y));

                if (PrintDocument.Current.IsLandscape)
                {
                    // Rotating 90 degrees swaps width and height, hence the crossed ratios; bounds
                    // 200x100 on a 50x100 element end at x -100..0, scale 0.5 gives -50..0, and
                    // the shift by Width brings it to 0..50.
                    group.Children.Add(new System.Windows.Media.RotateTransform(90.0));
                    group.Children.Add(new System.Windows.Media.ScaleTransform((AdornedElement as ContainerEntity).Width / clipgeom.Bounds.Height,
                                                                   (AdornedElement as ContainerEntity).Height / clipgeom.Bounds.Width));

                    group.Children.Add(new System.Windows.Media.TranslateTransform((AdornedElement as ContainerEntity).Width, 0.0));
                }
                else
                {
                    // Bounds 400x200 on a 100x50 element give a factor of 0.25 both ways.
                    group.Children.Add(new System.Windows.Media.ScaleTransform((AdornedElement as ContainerEntity).Width / clipgeom.Bounds.Width,
                                                                               (AdornedElement as ContainerEntity).Height / clipgeom.Bounds.Height));
                }

                clipgeom.Transform = group;

                // Points are mapped from the zoom presenter into element space so the mask lines
                // up with the clip outline.
                GeneralTransform transform = Designer.CurrentDesigner.ZoomContentPresenter.TransformToVisual(AdornedElement);
                Point ptTopLeft = transform.Transform(Designer.CurrentDesigner.ZoomContentPresenter.PointFromScreen(Application.Current.MainWindow.PointToScreen(new Point())));
                // The far corner is the window's size read as a presenter point, mapped the same
                // way.
                Point ptBottomRight = transform.Transform(new Point(Application.Current.MainWindow.ActualWidth, Application.Current.MainWindow.ActualHeight));

                RectangleGeometry invert = new RectangleGeometry(new Rect(ptTopLeft, ptBottomRight));

                Pen pen = new Pen(Brushes.Black, 1);
                pen.LineJoin = PenLineJoin.Round;

                dc.DrawGeometry(null, pen, clipgeom);

                // Excluding the clip from the large rectangle leaves a hole, so only the area
                // outside the clip is shaded.
                Geometry final = Geometry.Combine(invert, clipgeom, GeometryCombineMode.Exclude, null);
                dc.DrawGeometry(s_brush, null, final);
            }
            else
            {
                // With no clip shape the element's whole render area is shaded.
                dc.DrawRectangle(s_brush, null, new Rect(RenderSize));
            }
        }
    }
}
