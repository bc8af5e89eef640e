/*
 * Writes faint labels such as face numbers, recto, verso or inside over empty containers of the
 * current scene, on top of a ZoomContentPresenter. A matrix built from the presenter's scale,
 * rotation, offset and viewport places the labels over the zoomed content. Three counters kept
 * while walking Scene.Current.Children pair each container with a zone of
 * PrintDocument.Current.Paper and a face within it, using that zone's fold count. Each label is
 * sized to two thirds of its container. Exceptions during rendering are swallowed.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Documents;

using PelbeTro.Design;
using PelbeTro.Controls;
using PelbeTro.Print.Core;

using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Print.Adorners
{
    /// <summary>
    /// Represents the Zone Adorner element
    /// </summary>
    public class ZoneAdorner : Adorner
    {
        /// <summary>
        /// Initializes a new instance of the ZoneAdorner class
        /// </summary>
        /// <param name="adornedElement"></param>
        public ZoneAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            // Hit testing is off so the labels never block clicks on the content underneath.
            IsHitTestVisible = false;
        }

        /// <summary>
        /// This method is called when the adorner can be rendred
        /// </summary>
        /// <param name="dc"></param>
        protected override void OnRender(DrawingContext dc)
        {
            // call inherited method
            base.OnRender(dc);

            // Any failure, such as a wrong adorned type or an empty zone list, ends the pass
            // silently.
            try
            {
                // get the zoomer
                ZoomContentPresenter zoom = AdornedElement as ZoomContentPresenter;

                // get the content element
                FrameworkElement child = (zoom as ContentPresenter).Content as FrameworkElement;

                // test validity
                if (zoom != null && child != null && Scene.Current != null)
                {
                    // Scale, then rotation, then offset, then half the viewport. With Scale 2,
                    // Offset (100,50) and an 800x600 viewport, scene point (50,25) becomes
                    // (100,50), then (0,0), then lands at the centre (400,300).
                    Matrix scale;
                    scale = new Matrix();
                    scale.Scale(zoom.Scale, zoom.Scale);
                    scale.Rotate(zoom.Rotation);
                    scale.Translate(-zoom.Offset.X, -zoom.Offset.Y);
                    scale.Translate(zoom.Viewport.Width * 0.5, zoom.Viewport.Height * 0.5);

                    // push transform
                    dc.PushTransform(new MatrixTransform(scale));

                    // Visible area
                    Rect visiblearea = new Rect(zoom.Extent);
 
                    // The extent's top-left is passed as the text origin inside the per-label
                    // transforms.
                    Point ptTopLeft = visiblearea.TopLeft;

                    // zoneIndex picks the paper zone, contractIndex the face within it, and
                    // entityIndex the position in the scene.
                    int zoneIndex = 0;
                    int contractIndex = 0;
                    int entityIndex = 0;

                    foreach (PrintContainerEntity child1 in Scene.Current.Children)
                    {
                        Geometry geom = child1.Geometry;
                        // In recto-verso the backs follow all the fronts, one per zone in zone
                        // order, so past the last zone the index wraps round to the back's zone.
                        int zoneCount = PrintDocument.Current.Paper.Zones.Count;
                        int folds = PrintDocument.Current.Paper.Zones[zoneIndex % zoneCount].Element.Folds.Count;
                        // Only empty containers are labelled, so filled ones are never covered by
                        // text.
                        if (child1.Children.Count == 0)
                        {
                            string text = "";
                            if (folds > 0)
                            {
                                // Face numbers are 1-based: contractIndex 0 reads as face 1.
                                text = string.Format("{0} {1}", StringTableHelper.GetString(typeof(Designer), "face"), (contractIndex + 1).ToString());
                            }

                            // In recto-verso the last container is labelled inside when folded and
                            // verso otherwise, overriding any face label. Others without a label
                            // become recto.
                            if (PrintDocument.Current.RectoVerso)
                            {
                                if (entityIndex == Scene.Current.Children.Count - 1)
                                {
                                    if (folds > 0)
                                    {
                                        text = StringTableHelper.GetString(typeof(Designer), "inside");
                                    }
                                    else
                                    {
                                        text = StringTableHelper.GetString(typeof(Designer), "verso");
                                    }
                                }
                                else if (text.Length == 0)
                                {
                                    text = StringTableHelper.GetString(typeof(Designer), "recto");
                                }
                            }

                            // test
                            if (text.Length > 0)
                            {
                                // Drawn at 12 units in a half-transparent grey, then scaled to
                                // fit.
                                FormattedText format = new FormattedText(text,
                                    System.Globalization.CultureInfo.CurrentCulture,
                                    FlowDirection,
                                    new Typeface("Arial"),
                                    12,
                                    new SolidColorBrush(Color.FromArgb(128, 128, 128, 128)));

                                Point position = new Point(ptTopLeft.X, ptTopLeft.Y);

                                // The smaller ratio keeps the text within two thirds of the
                                // container both ways. A 300x90 container with 100x15 text gives
                                // min(2, 4) = 2, so the text draws 200x30.
                                double factor = System.Math.Min(child1.Width * 2 / 3.0 / format.Width, child1.Height * 2 / 3.0 / format.Height);
                                // Applied innermost first: the text is centred on its origin,
                                // scaled by factor, then moved to the container's position.
                                dc.PushTransform(new TranslateTransform(child1.Position.X, child1.Position.Y));
                                dc.PushTransform(new ScaleTransform(factor, factor));
                                dc.PushTransform(new TranslateTransform(-format.Width / 2, -format.Height / 2));
                                dc.DrawText(format, position);
                                // Three pops match the three pushes, leaving only the zoom matrix
                                // for the next container.
                                dc.Pop();
                                dc.Pop();
                                dc.Pop();
                            }
                        }

                        // With N folds a zone has N + 1 faces; the counter moves on to the next
                        // zone once it has reached N. Each back is a zone of its own.
                        if (zoneIndex >= zoneCount || folds <= contractIndex)
                        {
                            contractIndex = 0;
                            zoneIndex++;
                        }
                        else
                        {
                            contractIndex++;
                        }
                        // Compared with the child count above to find the last container.
                        entityIndex++;
                    }

                    // pop
                    dc.Pop();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
