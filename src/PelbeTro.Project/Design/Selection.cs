/*
 * Puts an editing frame around a list of Entity items and turns handle drags and touch gestures
 * into moves, rotations and resizes of those items. RecalcLayout fits the frame's own Position,
 * Rotation, Width and Height to the union of the items' geometry. Translate, Rotate and ScaleAt
 * then change the frame and every item by the same amount, so the frame stays fitted without a
 * refit. A drag starts in OnMouseLeftButtonDown, which picks ActiveThumb, registers an undo
 * action, records start and captures the mouse. OnMouseMove applies one step per event and passes
 * it through SnapRotation, SnapPoint or SnapPosition. OnMouseLeftButtonUp clears the thumb.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Linq;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using PelbeTro;
using PelbeTro.Utilities.Extensions;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Controls;

using Windows7.Multitouch;

using GestureEventArgs = Windows7.Multitouch.GestureEventArgs;
using PelbeTro.Utilities;

namespace PelbeTro.Design
{
    /// <summary>
    /// The frame's Position, Rotation, Width and Height are its own state in parent coordinates.
    /// They are kept in step with the items only because each transform method applies the same
    /// change to both.
    /// </summary>
    public class Selection : Entity
    {
        /// <summary>
        /// When true, the corner handles scale uniformly unless Shift is held. The edge handles
        /// ignore it, and Shift on an edge always forces uniform scaling.
        /// </summary>
        public bool KeepAspect;

        double _unitCoeff = 1.0;
        /// <summary>
        /// Divisor for the dimension labels drawn in RenderValue; a width of 300 with UnitCoeff 3
        /// is labelled as 100.
        /// </summary>
        public double UnitCoeff
        {
            get { return _unitCoeff; }
            set { _unitCoeff = value; }
        }
        /// <summary>
        /// Raw angle built up during a rotate drag. OnMouseLeftButtonDown seeds it from Rotation,
        /// and SnapRotation snaps this total rather than the snapped Rotation, so the frame lets go
        /// of a snap angle once the raw angle moves past the threshold.
        /// </summary>
        double _unsnappedRotation;

        /// <summary>
        /// Raw center that follows the pointer during a move drag, seeded from Position when the
        /// center handle is pressed. SnapPosition measures snap targets against it instead of the
        /// snapped Position, so a snapped frame breaks free once the pointer has travelled past the
        /// threshold.
        /// </summary>
        public Point _unsnappedPosition;

        List<Entity> _selectedItems;

        /// <summary>
        /// Assigning the list refits the frame through RecalcLayout. Adding or removing items in
        /// the list already assigned does not refit, so RecalcLayout must be called afterwards.
        /// Translate, Rotate, ScaleAt and the undo registrations all enumerate this list.
        /// </summary>
        public List<Entity> SelectedItems
        {
            get
            {
                return _selectedItems;
            }
            set
            {
                _selectedItems = value;
                RecalcLayout();
            }
        }

        /// <summary>
        /// With an unbounded constraint it defers to the base measure; otherwise it claims the
        /// whole offered size.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            if (double.IsInfinity(constraint.Width) || double.IsInfinity(constraint.Height))
                return base.MeasureOverride(constraint);

            return constraint;
        }

        /// <summary>
        /// Takes the full final size as it is, without calling the base arrange.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }

        /// <summary>
        /// Local-to-parent matrix of the frame. WPF Matrix operations append, so a point is shifted
        /// by minus the pivot, then scaled, skewed and rotated, and finally moved to Position.
        /// Contains and OnMouseMove invert it to get local coordinates, and ScaleAt wraps a local
        /// scale between it and its inverse.
        /// </summary>
        public Matrix Model
        {
            get
            {
                Matrix matrix = Matrix.Identity;
                matrix.Translate(-PivotX, -PivotY);
                matrix.Scale(ScaleX, ScaleY);
                matrix.Skew(SkewX, SkewY);
                matrix.Rotate(Rotation);
                matrix.Translate(Position.X, Position.Y);
                return matrix;
            }
        }

        public bool RotationOnly { get; set; }
        public bool CanRotate { get; set; }

        /// <summary>
        /// Refits the frame to the current items. It does nothing for a null or empty list, so the
        /// previous frame values stay in place.
        /// </summary>
        public virtual void RecalcLayout()
        {
            if (SelectedItems != null && SelectedItems.Count > 0)
            {
                // The first item's angle is kept only if every other item matches it within 1e-6.
                double rotation = SelectedItems[0].Rotation;

                RotationOnly = false;
                CanRotate = true;
                if (SelectedItems[0].RotateOnly == true)
                {
                    RotationOnly = true;
                }
                if (SelectedItems[0].CanRotate == false)
                {
                    CanRotate = false;
                }

                // Starts at 1 because item 0 already seeded the flags. Any rotate-only item makes
                // the whole selection rotate-only, and any item that cannot rotate turns rotation
                // off for the whole selection.
                for (int i = 1; i < SelectedItems.Count; i++)
                {
                    if (SelectedItems[i].RotateOnly == true)
                    {
                        RotationOnly = true;
                    }

                    if (SelectedItems[i].CanRotate == false)
                    {
                        CanRotate = false;
                    }

                    // When the angles differ, the frame becomes axis-aligned at 0 degrees and is
                    // limited to moving and rotating through RotationOnly.
                    if (System.Math.Abs(SelectedItems[i].Rotation - SelectedItems[0].Rotation) > 0.000001)
                    {
                        rotation = 0.0f;
                        RotationOnly = true;
                        // Once rotations differ only CanRotate can still change, so the rest of
                        // the items are skipped once it is false.
                        if (CanRotate == false)
                        {
                            break;
                        }
                    }
                }

                // Scale and skew are reset so that Model carries only rotation and position; the
                // size is held in Width and Height.
                ScaleX = 1.0f;
                ScaleY = 1.0f;
                SkewX = 0.0f;
                SkewY = 0.0f;
                // C# remainder keeps the sign, so 370 becomes 10, -30 stays -30 and 720 becomes 0.
                Rotation = rotation % 360;

                Geometry geometry = Geometry.Empty;

                foreach (Entity item in SelectedItems)
                {
                    Geometry itemGeometry = item.VisualGeometry;

                    if (itemGeometry is RectangleGeometry)
                    {
                        var bounds = (itemGeometry as RectangleGeometry).Rect;
                        RectangleGeometry rect = (itemGeometry as RectangleGeometry);

                        // A zero-width or zero-height rectangle is widened to 0.001 so the union
                        // keeps some extent, and the widened rect is written back into the item's
                        // RectangleGeometry.
                        if (rect.Rect.Width < 0.000001) // avoid completely diminishing label
                        {
                            bounds.Width = 0.001;
                        }

                        if (rect.Rect.Height < 0.000001) // avoid completely diminishing label
                        {
                            bounds.Height = 0.001;
                        }

                        (itemGeometry as RectangleGeometry).Rect = bounds;
                    }

                    // Combining with Geometry.Empty on the first pass leaves just that first
                    // item's outline.
                    geometry = Geometry.Combine(geometry, itemGeometry, GeometryCombineMode.Union, Transform.Identity);
                }

                // Axis-aligned case: the union's bounds give the size and center directly.
                if (System.Math.Abs(Rotation) < 0.000001)
                {
                    // If reading the bounds throws, a size of 1 is used instead.
                    try
                    {
                        Width = geometry.Bounds.Width;
                    }
                    catch (Exception)
                    {
                        Width = 1.0f;
                    }
                    try
                    {
                        Height = geometry.Bounds.Height;
                    }
                    catch (Exception)
                    {
                        Height = 1.0f;
                    }
                    Position = geometry.Bounds.Center();
                }
                else
                {
                    // Rotated case: the union is turned by -Rotation about its own center, so its
                    // Bounds measure the size in the frame's orientation. A single 100x20 item at
                    // 30 degrees then gives 100x20 instead of its larger axis-aligned box.
                    Point pivot = geometry.Bounds.Center();
                    geometry.Transform = new RotateTransform(-Rotation, pivot.X, pivot.Y);
                    try
                    {
                        Width = geometry.Bounds.Width;
                    }
                    catch (Exception)
                    {
                        Width = 1.0f;
                    }
                    try
                    {
                        Height = geometry.Bounds.Height;
                    }
                    catch (Exception)
                    {
                        Height = 1.0f;
                    }

                    // The bounds corners lie in the unrotated space, so mapping them back through
                    // the inverse rotation gives parent-space corners whose midpoint becomes
                    // Position.
                    Point topLeft = geometry.Transform.Inverse.Transform(geometry.Bounds.TopLeft);
                    Point bottomRight = geometry.Transform.Inverse.Transform(geometry.Bounds.BottomRight);
                    Position = PointHelper.Center(topLeft, bottomRight);
                }
            }
        }

        /// <summary>
        /// The ticks of the ruler's RulersAdorner act as guide lines. Snapping skips a ruler that
        /// is null or whose adorner is not Visible.
        /// </summary>
        Ruler _horizontalRuler;
        public Ruler HorizontalRuler
        {
            get { return _horizontalRuler; }
            set { _horizontalRuler = value; }
        }

        Ruler _verticalRuler;
        public Ruler VerticalRuler
        {
            get { return _verticalRuler; }
            set { _verticalRuler = value; }
        }

        /// <summary>
        /// Inset from the scene edges that SnapPoint and SnapPosition use as snap lines; the
        /// constructor sets it to zero on every side.
        /// </summary>
        public Thickness Margins { get; set; }

        /// <summary>
        /// Step in degrees for rotation snapping. With a step of 15 and a threshold of 2, a raw
        /// angle of 44 snaps to 45 but a raw angle of 42 stays as it is.
        /// </summary>
        double _snapAngle = 15.0f;
        public double SnapAngle
        {
            get { return _snapAngle; }
            set { _snapAngle = value; }
        }
        double _snapAngleThreshold = 2.0f;
        public double SnapAngleThreshold
        {
            get { return _snapAngleThreshold; }
            set { _snapAngleThreshold = value; }
        }

        /// <summary>
        /// Also switches rotation snapping in SnapRotation on and off.
        /// </summary>
        bool _snapToGrid = true;
        public bool SnapToGrid
        {
            get { return _snapToGrid; }
            set { _snapToGrid = value; }
        }

        bool _snapToGuides = true;
        public bool SnapToGuides
        {
            get { return _snapToGuides; }
            set { _snapToGuides = value; }
        }

        bool _snapToMargins = true;
        public bool SnapToMargins
        {
            get { return _snapToMargins; }
            set { _snapToMargins = value; }
        }

        bool _snapToDocumentBounds = true;
        public bool SnapToDocumentBounds
        {
            get { return _snapToDocumentBounds; }
            set { _snapToDocumentBounds = value; }
        }

        /// <summary>
        /// Grid spacing used by both SnapPoint and SnapPosition.
        /// </summary>
        double _gridSnap = 1;
        public double GridSnap
        {
            get { return _gridSnap; }
            set { _gridSnap = value; }
        }
        double _gridSnapThreshold = 3; // should be scaled when using it
        public double GridSnapThreshold
        {
            get { return _gridSnapThreshold; }
            set { _gridSnapThreshold = value; }
        }

        /// <summary>
        /// Returns the increment to add to Rotation, not an absolute angle. Example: Rotation 30,
        /// raw 30, step 15, threshold 2; a drag of 14 raises the raw angle to 44; if the snap value
        /// is 45, the gap of 1 is under 2, so 15 is returned. A later drag of 3 takes the raw angle
        /// to 47; the gap of 2 is not under 2, so 47 - 45 = 2 is returned.
        /// </summary>
        double SnapRotation(double angle)
        {
            if (SnapToGrid == false)
            {
                return angle;
            }

            _unsnappedRotation += angle;

            double snap = PelbeTro.Math.MathHelper.NearestMultiple(_unsnappedRotation, SnapAngle);
            double difference = snap - _unsnappedRotation;
            if (System.Math.Abs(difference) < SnapAngleThreshold)
            {
                angle = snap - Rotation;
            }
            else
            {
                angle = _unsnappedRotation - Rotation;
            }
            return angle;
        }

        /// <summary>
        /// Finds the tick nearest to either the left or the right edge. If it is within 10*scale,
        /// it writes into offset the shift that puts that edge on the tick and attaches every
        /// selected element to the tick. It returns false and leaves offset alone when there are no
        /// ticks or none is close enough.
        /// </summary>
        bool SnapToRulerTicks(List<Tick> ticks, double scale, double left, double right, double width, double position, ref double offset)
        {
            if (ticks.Count > 0)
            {
                Tick tick = ticks[0];
                // Seeded with the first tick's distance to the left edge, so an empty-looking
                // start cannot win.
                double distance = System.Math.Abs(ticks[0].Position - left);
                bool isLeft = true;

                foreach (Tick item in ticks)
                {
                    if (System.Math.Abs(item.Position - left) < distance)
                    {
                        distance = System.Math.Abs(item.Position - left);
                        tick = item;
                        isLeft = true;
                    }

                    // The right edge must be strictly closer to replace the current pick, so on a
                    // tie the left edge and the earlier tick win.
                    if (System.Math.Abs(item.Position - right) < distance)
                    {
                        distance = System.Math.Abs(item.Position - right);
                        tick = item;
                        isLeft = false;
                    }
                }

                // This pass uses a fixed 10*scale threshold, not GridSnapThreshold.
                if (distance < 10 * scale)
                {
                    // Example: width 40 with the left edge nearest a tick at 100 gives a center of
                    // 120; with Position.X 115 the offset is 5.
                    double position2 = width * 0.5;
                    if (isLeft == true)
                    {
                        position2 += tick.Position;
                    }
                    else
                    {
                        position2 = tick.Position - position2;
                    }
                    offset = position2 - position;
                    // AttachedElements gets each selected element once; elements already attached
                    // are not added again.
                    foreach (UIElement element in this.SelectedItems)
                    {
                        if (tick.AttachedElements.Contains(element) == false)
                        {
                            tick.AttachedElements.Add(element);
                        }
                    }
                    return true;
                }
            }

            return false;
        }

        public Size SnapSize(Size size)
        {
            return size;
        }

        /// <summary>
        /// Needs at least one entry because it reads guides[0]; SnapPoint checks Count first. When
        /// two guides are equally close, the earlier one is kept.
        /// </summary>
        public double GetNearestGuide(List<Tick> guides, double x)
        {
            Tick guide = guides[0];
            double distance = System.Math.Abs(guide.Position - x);

            for (int index = 1; index < guides.Count; index++)
            {
                double distance2 = System.Math.Abs(guides[index].Position - x);
                if (distance2 < distance)
                {
                    guide = guides[index];
                    distance = distance2;
                }
            }

            return guide.Position;
        }

        /// <summary>
        /// Snaps a single point, such as a dragged edge handle, with priority guides, then margins,
        /// then document bounds, then grid. Each axis snaps at most once, and every distance is
        /// measured from the original point, not from an earlier snapped value.
        /// </summary>
        public Point SnapPoint(Point point)
        {
            // Threshold in document units, scaled by GetScale; for example 3 with a scale of 2
            // gives 6.
            double threshold = GridSnapThreshold * GetScale();

            bool snappedX = false;
            bool snappedY = false;

            Point point2 = point;

            if (SnapToGuides == true)
            {
                if (snappedX == false)
                {
                    if (HorizontalRuler != null && HorizontalRuler.RulersAdorner.Visibility == Visibility.Visible && HorizontalRuler.RulersAdorner.Ticks.Count > 0)
                    {
                        double position = GetNearestGuide(HorizontalRuler.RulersAdorner.Ticks, point.X);
                        double distance = System.Math.Abs(position - point.X);

                        if (distance < threshold)
                        {
                            point2.X = position;
                            snappedX = true;
                        }
                    }
                }

                if (snappedY == false)
                {
                    if (VerticalRuler != null && VerticalRuler.RulersAdorner.Visibility == Visibility.Visible && VerticalRuler.RulersAdorner.Ticks.Count > 0)
                    {
                        double position = GetNearestGuide(VerticalRuler.RulersAdorner.Ticks, point.Y);
                        double distance = System.Math.Abs(position - point.Y);

                        if (distance < threshold)
                        {
                            point2.Y = position;
                            snappedY = true;
                        }
                    }
                }
            }

            // Both margin lines on each axis are tested and the closer one wins. With zero
            // margins, a scene width of 100, a point.X of 98 and a threshold of 3, X becomes 100.
            if (SnapToMargins == true)
            {
                if (snappedX == false)
                {
                    double position1 = Margins.Left;
                    double position2 = Scene.Current.Width - Margins.Right;
                    double distance1 = System.Math.Abs(position1 - point.X);
                    double distance2 = System.Math.Abs(position2 - point.X);
                    if (distance1 < threshold || distance2 < threshold)
                    {
                        point2.X = distance1 < distance2 ? position1 : position2;
                        snappedX = true;
                    }
                }

                if (snappedY == false)
                {
                    double position1 = Margins.Top;
                    double position2 = Scene.Current.Height - Margins.Bottom;
                    double distance1 = System.Math.Abs(position1 - point.Y);
                    double distance2 = System.Math.Abs(position2 - point.Y);
                    if (distance1 < threshold || distance2 < threshold)
                    {
                        point2.Y = distance1 < distance2 ? position1 : position2;
                        snappedY = true;
                    }
                }
            }

            // Same test as the margins, with the lines at 0 and at the scene's width or height.
            if (SnapToDocumentBounds == true)
            {
                if (snappedX == false)
                {
                    double position1 = 0.0;
                    double position2 = Scene.Current.Width;
                    double distance1 = System.Math.Abs(position1 - point.X);
                    double distance2 = System.Math.Abs(position2 - point.X);
                    if (distance1 < threshold || distance2 < threshold)
                    {
                        point2.X = distance1 < distance2 ? position1 : position2;
                        snappedX = true;
                    }
                }

                if (snappedY == false)
                {
                    double position1 = 0.0;
                    double position2 = Scene.Current.Height;
                    double distance1 = System.Math.Abs(position1 - point.Y);
                    double distance2 = System.Math.Abs(position2 - point.Y);
                    if (distance1 < threshold || distance2 < threshold)
                    {
                        point2.Y = distance1 < distance2 ? position1 : position2;
                        snappedY = true;
                    }
                }
            }

            // Only an axis not yet snapped by an earlier pass can snap to the nearest grid line.
            if (SnapToGrid == true)
            {
                if (snappedX == false)
                {
                    double position = PelbeTro.Math.MathHelper.NearestMultiple(point.X, GridSnap);
                    double distance = System.Math.Abs(position - point.X);

                    if (distance < threshold)
                    {
                        point2.X = position;
                        snappedX = true;
                    }
                }

                if (snappedY == false)
                {
                    double position = PelbeTro.Math.MathHelper.NearestMultiple(point.Y, GridSnap);
                    double distance = System.Math.Abs(position - point.Y);

                    if (distance < threshold)
                    {
                        point2.Y = position;
                        snappedY = true;
                    }
                }
            }

            return point2;
        }

        /// <summary>
        /// Takes a raw move delta and returns the delta that brings the current Position to the
        /// snapped center. The frame's rotated axis-aligned box is placed at the accumulated raw
        /// position and its edges are tested against guides, margins, document bounds and grid.
        /// </summary>
        public Vector SnapPosition(Vector offset)
        {
            double scale = GetScale();

            // A box of width by height centered on the origin, rotated by Rotation; Rect.Transform
            // makes it the bounding box, so a 100x20 frame at 90 degrees spans 20 across and 100
            // down.
            double width = VisualGeometry.Bounds.Width;
            double height = VisualGeometry.Bounds.Height;
            Rect rect = new Rect(-width * 0.5, -height * 0.5, width, height);
            Matrix transform = new Matrix();
            transform.Rotate(this.Rotation);
            rect.Transform(transform);

            // The raw position always takes the full delta, whatever snapping does below.
            _unsnappedPosition += offset;

            double left = _unsnappedPosition.X + rect.Left;
            double right = _unsnappedPosition.X + rect.Right;
            double top = _unsnappedPosition.Y + rect.Top;
            double bottom = _unsnappedPosition.Y + rect.Bottom;

            bool snappedX = false;
            bool snappedY = false;

            // The edges come from the raw position, but Position is passed as the current center,
            // so the offset written back moves the frame from where it is now.
            if (SnapToGuides == true)
            {
                if (HorizontalRuler != null && HorizontalRuler.RulersAdorner.Visibility == Visibility.Visible)
                {
                    double o = offset.X;
                    snappedX = SnapToRulerTicks(HorizontalRuler.RulersAdorner.Ticks, scale, left, right, rect.Width, Position.X, ref o);
                    offset.X = o;
                }
                if (VerticalRuler != null && VerticalRuler.RulersAdorner.Visibility == Visibility.Visible)
                {
                    double o = offset.Y;
                    snappedY = SnapToRulerTicks(VerticalRuler.RulersAdorner.Ticks, scale, top, bottom, rect.Height, Position.Y, ref o);
                    offset.Y = o;
                }
            }

            // These checks are not limited by snappedX or snappedY, so each match overwrites the
            // offset, and a later matching target replaces a guide snap or an earlier one. Targets
            // are centers, placed half the size in from each line.
            if (SnapToMargins == true)
            {
                double position = Margins.Left + width * 0.5;
                if (System.Math.Abs(position - _unsnappedPosition.X) < GridSnapThreshold * scale)
                {
                    offset.X = (position - Position.X);
                    snappedX = true;
                }
                position = Scene.Current.Width - Margins.Right - width * 0.5;
                if (System.Math.Abs(position - _unsnappedPosition.X) < GridSnapThreshold * scale)
                {
                    offset.X = (position - Position.X);
                    snappedX = true;
                }
                position = Margins.Top + height * 0.5;
                if (System.Math.Abs(position - _unsnappedPosition.Y) < GridSnapThreshold * scale)
                {
                    offset.Y = (position - Position.Y);
                    snappedY = true;
                }
                position = Scene.Current.Height - Margins.Bottom - height * 0.5;
                if (System.Math.Abs(position - _unsnappedPosition.Y) < GridSnapThreshold * scale)
                {
                    offset.Y = (position - Position.Y);
                    snappedY = true;
                }
            }

            // Same center-based test against the scene edges, run after the margins, so a match
            // here replaces a margin match.
            if (SnapToDocumentBounds == true)
            {
                double position = width * 0.5;
                if (System.Math.Abs(position - _unsnappedPosition.X) < GridSnapThreshold * scale)
                {
                    offset.X = (position - Position.X);
                    snappedX = true;
                }
                position = height * 0.5;
                if (System.Math.Abs(position - _unsnappedPosition.Y) < GridSnapThreshold * scale)
                {
                    offset.Y = (position - Position.Y);
                    snappedY = true;
                }
                position = Scene.Current.Width - width * 0.5;
                if (System.Math.Abs(position - _unsnappedPosition.X) < GridSnapThreshold * scale)
                {
                    offset.X = (position - Position.X);
                    snappedX = true;
                }
                position = Scene.Current.Height - height * 0.5;
                if (System.Math.Abs(position - _unsnappedPosition.Y) < GridSnapThreshold * scale)
                {
                    offset.Y = (position - Position.Y);
                    snappedY = true;
                }
            }

            // Only axes left unsnapped reach the grid. Whichever edge is closer to its grid line
            // decides where the center goes.
            if (SnapToGrid == true)
            {
                if (snappedX == false)
                {
                    // Example: width 8, left 3.2, right 11.2, GridSnap 5; if the snaps come out as
                    // 5 and 10, the right edge's gap of 1.2 is smaller than 1.8, so the center is
                    // placed at 10 - 4 = 6.
                    double snap1 = PelbeTro.Math.MathHelper.NearestMultiple(left, GridSnap);
                    double snap2 = PelbeTro.Math.MathHelper.NearestMultiple(right, GridSnap);

                    double position = width * 0.5;
                    if (System.Math.Abs(snap1 - left) < System.Math.Abs(snap2 - right))
                    {
                        position += snap1;
                    }
                    else
                    {
                        position = snap2 - position;
                    }

                    if (System.Math.Abs(position - _unsnappedPosition.X) < GridSnapThreshold * scale)
                    {
                        offset.X = (position - Position.X);
                        snappedX = true;
                    }
                }

                if (snappedY == false)
                {
                    double snap1 = PelbeTro.Math.MathHelper.NearestMultiple(top, GridSnap);
                    double snap2 = PelbeTro.Math.MathHelper.NearestMultiple(bottom, GridSnap);

                    double position = height * 0.5;
                    if (System.Math.Abs(snap1 - top) < System.Math.Abs(snap2 - bottom))
                    {
                        position += snap1;
                    }
                    else
                    {
                        position = snap2 - position;
                    }

                    if (System.Math.Abs(position - _unsnappedPosition.Y) < GridSnapThreshold * scale)
                    {
                        offset.Y = (position - Position.Y);
                        snappedY = true;
                    }
                }
            }

            // An unsnapped axis takes the frame to the raw position, which also makes up any lag
            // left from an earlier snap.
            if (snappedX == false)
            {
                offset.X = (_unsnappedPosition.X - Position.X);
            }
            if (snappedY == false)
            {
                offset.Y = (_unsnappedPosition.Y - Position.Y);
            }

            return offset;
        }

        /// <summary>
        /// Bubbling routed events, raised after the frame and every item have changed.
        /// </summary>
        public static readonly RoutedEvent PositionChangedEvent = EventManager.RegisterRoutedEvent("PositionChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Point>), typeof(Selection));
        public event RoutedPropertyChangedEventHandler<Point> PositionChanged
        {
            add { AddHandler(PositionChangedEvent, value); }
            remove { RemoveHandler(PositionChangedEvent, value); }
        }

        public static readonly RoutedEvent RotationChangedEvent = EventManager.RegisterRoutedEvent("RotationChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(Selection));
        public event RoutedPropertyChangedEventHandler<double> RotationChanged
        {
            add { AddHandler(RotationChangedEvent, value); }
            remove { RemoveHandler(RotationChangedEvent, value); }
        }

        public static readonly RoutedEvent ScaleChangedEvent = EventManager.RegisterRoutedEvent("ScaleChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(Selection));
        public event RoutedPropertyChangedEventHandler<double> ScaleChanged
        {
            add { AddHandler(ScaleChangedEvent, value); }
            remove { RemoveHandler(ScaleChangedEvent, value); }
        }

        /// <summary>
        /// Moves the frame and every item by the same vector, then raises PositionChanged with the
        /// old and new frame positions.
        /// </summary>
        public virtual void Translate(Vector offset)
        {
            Point lastPosition = Position;
            Position += offset;
            foreach (Entity item in SelectedItems)
            {
                item.Position += offset;
            }

            RaiseEvent(new RoutedPropertyChangedEventArgs<Point>(lastPosition, Position, PositionChangedEvent));
        }

        /// <summary>
        /// Rotates every item about the frame's Position, changing both its angle and its position.
        /// With WPF's y-down axes, an item 10 units right of the center ends up 10 units below it
        /// after 90 degrees.
        /// </summary>
        public virtual void Rotate(double angle)
        {
            double lastRotation = Rotation;
            Rotation += angle;

            Matrix matrix = new Matrix();

            matrix.RotateAt(angle, Position.X, Position.Y);

            foreach (Entity item in SelectedItems)
            {
                item.Rotation += angle;
                item.Position = matrix.Transform(item.Position);
            }

            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(lastRotation, Rotation, RotationChangedEvent));
        }

        /// <summary>
        /// Scales about a point given in the frame's local coordinates. The matrix inverse-Model,
        /// then local ScaleAt, then Model turns that into a parent-space transform applied to the
        /// frame and to each item position, so items keep their places inside the frame.
        /// </summary>
        public virtual void ScaleAt(double scaleX, double scaleY, double centerX, double centerY)
        {
            // Model is read before Width or Position change, so the inverse describes the frame as
            // it was before this step.
            Matrix matrixA = Model;
            Matrix matrix = matrixA;

            matrix.Invert();
            matrix.ScaleAt(scaleX, scaleY, centerX, centerY);
            matrix.Append(matrixA);

            // Sizes use the factor's magnitude and never drop below 1; a width of 10 scaled by
            // 0.05 ends at 1, not 0.5.
            Width *= System.Math.Abs(scaleX);
            Height *= System.Math.Abs(scaleY);
            if (Width < 1.0)
            {
                Width = 1.0;
            }
            if (Height < 1.0)
            {
                Height = 1.0;
            }
            // A negative factor mirrors the frame by flipping the sign of ScaleX or ScaleY, while
            // the size stays positive.
            if (scaleX < 0)
            {
                ScaleX = -ScaleX;
            }
            if (scaleY < 0)
            {
                ScaleY = -ScaleY;
            }
            Position = matrix.Transform(Position);

            foreach (Entity child in SelectedItems)
            {
                child.Width *= System.Math.Abs(scaleX);
                child.Height *= System.Math.Abs(scaleY);
                if (child.Width < 1.0)
                {
                    child.Width = 1.0;
                }
                if (child.Height < 1.0)
                {
                    child.Height = 1.0;
                }

                if (scaleX < 0)
                {
                    child.ScaleX = -child.ScaleX;
                }
                if (scaleY < 0)
                {
                    child.ScaleY = -child.ScaleY;
                }
                child.Position = matrix.Transform(child.Position);
            }

            // The event carries 0 for both values; handlers only learn that a scale happened.
            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(0.0f, 0.0f, ScaleChangedEvent));
        }

        /// <summary>
        /// Factor applied to thumb sizes, pen widths, fonts and snap thresholds. It falls back to 1
        /// when VisualHelper.ScaleToScreen throws.
        /// </summary>
        double GetScale()
        {
            double scale = 1.0;

            try
            {
                scale = VisualHelper.ScaleToScreen(this);
            }
            catch (Exception)
            {
                scale = 1.0;
            }

            return scale;
        }

        /// <summary>
        /// Builds a matrix whose rows are basisX and basisY, with its offset set to offset plus the
        /// point that Multiply and Add build from the two bases and lengths.
        /// </summary>
        private Matrix CreateMatrix(Point basisX, Point basisY, Point offset, double length1, double length2)
        {
            Matrix result = new Matrix();

            result.M11 = basisX.X;
            result.M12 = basisX.Y;

            result.M21 = basisY.X;
            result.M22 = basisY.Y;

            Point point = basisX.Multiply(length1).Add(basisY.Multiply(length2));
            result.OffsetX = offset.X + point.X;
            result.OffsetY = offset.Y + point.Y;

            return result;
        }

        /// <summary>
        /// Same placement as the offset in CreateMatrix, returned as a point.
        /// </summary>
        private Point CreatePoint(Point basisX, Point basisY, Point offset, double length1, double length2)
        {
            Point result = basisX.Multiply(length1).Add(basisY.Multiply(length2));

            offset.X += result.X;
            offset.Y += result.Y;

            return offset;
        }

        /// <summary>
        /// Picks which thumb the press hits, using local coordinates. Thumbs use a keypad layout: 7
        /// 8 9 along the top, 4 and 6 at the middle of the sides, 1 2 3 along the bottom, 5 at the
        /// center for moving and 10 for the rotate circle.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            double scale = GetScale();

            Point position = e.GetPosition(this);
            // The threshold is squared so it can be compared with DistanceSquared;
            // LogicalThumbSize 7 at scale 1 gives 49, which is a hit radius of 7.
            double threshold = LogicalThumbSize * scale;
            threshold *= threshold;

            double diff = VisualThumbSize * scale;
            // The rotate circle sits three thumb sizes past the right edge. When ScaleX is
            // negative, Width minus that X moves it to -3 thumb sizes, left of the frame, which
            // matches where OnRender draws it.
            Point rotateThumb = new Point(Width + diff * 3.0, Height * 0.5);
            if (ScaleX < 0)
            {
                rotateThumb.X = Width - rotateThumb.X;
            }
            // The rotate circle is tested first, so it wins over any handle it overlaps.
            if (CanRotate && PointHelper.DistanceSquared(position, rotateThumb) < threshold)
            {
                RegisterRotateAction();
                // Seeds the raw angle that SnapRotation builds on during this drag.
                _unsnappedRotation = Rotation;
                ActiveThumb = 10;
            }
            else
                if (RotationOnly == false)
                {
                    // Bottom-right is tested first, then the others in a fixed order; the first
                    // hit wins.
                    if (PointHelper.DistanceSquared(position, new Point(Width, Height)) < threshold)
                    {
                        ActiveThumb = 3;
                    }
                    else
                    {
                        if (PointHelper.DistanceSquared(position, new Point(0, 0)) < threshold)
                        {
                            ActiveThumb = 7;
                        }
                        else if (PointHelper.DistanceSquared(position, new Point(Width * 0.5, 0)) < threshold)
                        {
                            ActiveThumb = 8;
                        }
                        else if (PointHelper.DistanceSquared(position, new Point(Width, 0)) < threshold)
                        {
                            ActiveThumb = 9;
                        }
                        else if (PointHelper.DistanceSquared(position, new Point(0, Height * 0.5)) < threshold)
                        {
                            ActiveThumb = 4;
                        }
                        else if (PointHelper.DistanceSquared(position, new Point(Width, Height * 0.5)) < threshold)
                        {
                            ActiveThumb = 6;
                        }
                        else if (PointHelper.DistanceSquared(position, new Point(0, Height)) < threshold)
                        {
                            ActiveThumb = 1;
                        }
                        else if (PointHelper.DistanceSquared(position, new Point(Width * 0.5, Height)) < threshold)
                        {
                            ActiveThumb = 2;
                        }
                    }

                    // The undo action is registered before anything changes, so it records the
                    // state from before the drag.
                    if (ActiveThumb != -1)
                    {
                        RegisterScaleAction();
                    }
                }
                else
                {
                    // In rotate-only mode, the center is the only handle apart from rotation, and
                    // it moves the selection.
                    if (PointHelper.DistanceSquared(position, new Point(Width * 0.5, Height * 0.5)) < threshold)
                    {
                        RegisterMoveAction();
                        // Seeds the raw center that SnapPosition builds on.
                        _unsnappedPosition = Position;
                        ActiveThumb = 5;
                    }
                }

            if (ActiveThumb != -1)
            {
                // start is in parent coordinates because the frame itself moves under the pointer.
                // Capturing the mouse keeps move events coming when the pointer leaves the frame.
                start = e.GetPosition(Parent as IInputElement);
                CaptureMouse();

                hasMoved = false;

                e.Handled = true;
            }
        }

        /// <summary>
        /// Last and current pointer positions in parent coordinates; OnMouseMove copies end into
        /// start after every step, so each step is incremental.
        /// </summary>
        Point start;
        Point end;

        /// <summary>
        /// Stays false until the pointer moves away from where it was pressed, so a plain click
        /// changes nothing.
        /// </summary>
        bool hasMoved;

        /// <summary>
        /// Pending move action between BeginRegisterMoveAction and EndRegisterMoveAction.
        /// </summary>
        Project.Design.UndoActions.MoveAction _moveAction;


        /// <summary>
        /// Captures the items' state now; EndRegisterMoveAction registers it unless cancelled and
        /// clears it either way.
        /// </summary>
        internal virtual void BeginRegisterMoveAction()
        {
            _moveAction = new Project.Design.UndoActions.MoveAction(SelectedItems.ToArray());
        }

        internal virtual void EndRegisterMoveAction(bool cancel)
        {
            if (cancel == false)
            {
                Scene.Current.UndoManager.Register(_moveAction);
            }
            _moveAction = null;
        }

        /// <summary>
        /// Unlike the Begin/End pair, these register at once, with a copy of the current item list.
        /// </summary>
        internal virtual void RegisterMoveAction()
        {
            Scene.Current.UndoManager.Register(new Project.Design.UndoActions.MoveAction(SelectedItems.ToArray()));
        }

        internal virtual void RegisterRotateAction()
        {
            Scene.Current.UndoManager.Register(new Project.Design.UndoActions.RotateAction(SelectedItems.ToArray()));
        }

        internal virtual void RegisterScaleAction()
        {
            Scene.Current.UndoManager.Register(new Project.Design.UndoActions.ScaleAction(SelectedItems.ToArray()));
        }

        /// <summary>
        /// Ends a drag only when one is active, and marks the event handled.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (ActiveThumb != -1)
            {
                ActiveThumb = -1;

                ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Position of a handle in the same keypad numbering, converted into relativeTo's
        /// coordinates. An index outside 1 to 10 gives the local origin.
        /// </summary>
        public Point GetHandlePosition(int index, Visual relativeTo)
        {
            Point result = new Point();

            double scale = 0.0;
            switch (index)
            {
                case 1: result = new Point(0, Height); break;
                case 2: result = new Point(Width * 0.5, Height); break;
                case 3: result = new Point(Width, Height); break;
                case 4: result = new Point(0, Height * 0.5); break;
                case 5: result = new Point(Width * 0.5, Height * 0.5);  break;
                case 6: result = new Point(Width, Height * 0.5); break;
                case 7: result = new Point(0, 0); break;
                case 8: result = new Point(Width * 0.5, 0); break;
                case 9: result = new Point(Width, 0); break;
                case 10:
                    scale = GetScale() * 3.0;
                    result = new Point(Width + VisualThumbSize * scale, Height * 0.5);
                    if (ScaleX < 0)
                    {
                        result.X = Width - result.X;
                    }
                    break;
            }

            if (relativeTo != this)
            {
                result = TransformToVisual(relativeTo).Transform(result);
            }

            return result;
        }

        /// <summary>
        /// Applies one step of the active drag. It returns early until the pointer has moved from
        /// where it was pressed.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            end = e.GetPosition(Parent as IInputElement);
            if (end != start)
            {
                hasMoved = true;
            }

            if (hasMoved == false)
            {
                return;
            }

            if (ActiveThumb != -1)
            {
                // Edge handles snap only when Rotation is a multiple of 90 within 1e-6, because
                // only then does an edge run along the axes SnapPoint tests.
                if (ActiveThumb == 2 || ActiveThumb == 4 || ActiveThumb == 6 || ActiveThumb == 8)
                {
                    double rotation = System.Math.Abs(PelbeTro.Math.MathHelper.NearestMultiple(Rotation, 90.0) - Rotation);
                    if (rotation < 0.000001)
                    {
                        // The pointer is shifted onto the handle, snapped, and shifted back. A
                        // press 2 units off a handle therefore keeps that 2-unit gap while the
                        // handle itself snaps.
                        Point thumb = GetHandlePosition(ActiveThumb, Parent as Visual);
                        Vector offset = start - thumb;
                        end = end - offset;
                        if (Scene.Current.ActiveContainer is PelbeTro.Comic.PanelEntity == false)
                        {
                            end = SnapPoint(end);
                        }
                        end = end + offset;
                    }
                }

                // The inverse Model turns the drag into the frame's own axes; transforming a
                // Vector ignores translation, so only rotation, scale and skew apply.
                Matrix matrix = Model;
                matrix.Invert();
                Vector temp = matrix.Transform(end - start);

                Rect rect = new Rect(0, 0, Width, Height);
                Point point = new Point();

                double scaleX = 1.0;
                double scaleY = 1.0;

                double rotate = 0.0;

                double x = 0.0;
                double y = 0.0;

                double scaleFactor = 1.0;
                // Alt doubles the change and, further down, anchors the scale at the center, so
                // both sides move together.
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    scaleFactor = 2.0;
                }
                // Each handle scales about the opposite side or corner. Example: Width 100 and a
                // local drag of +10 on handle 6 gives scaleX 1.1 anchored at the middle of the
                // left side; with Alt it gives 1.2 about the center, 10 more on each side.
                switch (ActiveThumb)
                {
                    case 1:
                        scaleX = (Width - temp.X * scaleFactor) / Width;
                        scaleY = (Height + temp.Y * scaleFactor) / Height;
                        point = rect.TopRight;
                        break;
                    case 2:
                        scaleY = (Height + temp.Y * scaleFactor) / Height;
                        point = rect.TopCenter();
                        break;
                    case 3:
                        scaleX = (Width + temp.X * scaleFactor) / Width;
                        scaleY = (Height + temp.Y * scaleFactor) / Height;
                        point = rect.TopLeft;
                        break;
                    case 4:
                        scaleX = (Width - temp.X * scaleFactor) / Width;
                        point = rect.MiddleRight();
                        break;
                    case 6:
                        scaleX = (Width + temp.X * scaleFactor) / Width;
                        point = rect.MiddleLeft();
                        break;
                    case 7:
                        scaleX = (Width - temp.X * scaleFactor) / Width;
                        scaleY = (Height - temp.Y * scaleFactor) / Height;
                        point = rect.BottomRight;
                        break;
                    case 8:
                        scaleY = (Height - temp.Y * scaleFactor) / Height;
                        point = rect.BottomCenter();
                        break;
                    case 9:
                        scaleX = (Width + temp.X * scaleFactor) / Width;
                        scaleY = (Height - temp.Y * scaleFactor) / Height;
                        point = rect.BottomLeft;
                        break;
                    case 5:
                        // Moving uses the raw parent-space delta, not the local one.
                        x = (end - start).X;
                        y = (end - start).Y;
                        break;
                    case 10:
                        // Signed angle in degrees between the start and end directions, both
                        // measured from the frame's Position.
                        rotate = Vector.AngleBetween(start - this.Position, end - this.Position);
                        break;
                }

                // Scaling takes priority, then rotation, then moving; only one is applied per
                // event.
                if (scaleX != 1.0 || scaleY != 1.0)
                {
                    if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                    {
                        point = rect.Center();
                    }
                    // KeepAspect swaps what Shift means for the corners only. In every case,
                    // uniform scaling copies whichever factor changed into the other.
                    if (KeepAspect == true)
                    {
                        if (ActiveThumb == 2 || ActiveThumb == 4 || ActiveThumb == 6 || ActiveThumb == 8)
                        {
                            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                            {
                                if (scaleX != 1)
                                {
                                    scaleY = scaleX;
                                }
                                else
                                {
                                    scaleX = scaleY;
                                }
                            }
                        }
                        else
                        {
                            if (Keyboard.IsKeyDown(Key.LeftShift) == false && Keyboard.IsKeyDown(Key.RightShift) == false)
                            {
                                if (scaleX != 1)
                                {
                                    scaleY = scaleX;
                                }
                                else
                                {
                                    scaleX = scaleY;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                        {
                            if (scaleX != 1)
                            {
                                scaleY = scaleX;
                            }
                            else
                            {
                                scaleX = scaleY;
                            }
                        }
                    }

                    // point is in local frame coordinates, which is what ScaleAt expects.
                    ScaleAt(scaleX, scaleY, point.X, point.Y);
                }
                else if (rotate != 0.0)
                {
                    Rotate(SnapRotation(rotate));
                }
                else if (x != 0.0 || y != 0.0)
                {
                    // Inside a PanelEntity container, moves are applied without snapping.
                    if (Scene.Current.ActiveContainer is PelbeTro.Comic.PanelEntity)
                    {
                        Translate(new Vector(x, y));
                    }
                    else
                    {
                        Translate(SnapPosition(new Vector(x, y)));
                    }
                }
                // The next step is measured from here; without this, each event would apply the
                // whole drag again.
                start = end;
            }
        }

        /// <summary>
        /// The gesture angle is in radians; it is turned into degrees and negated before rotating.
        /// </summary>
        private void ProcessRotate(object sender, GestureEventArgs args)
        {
            Rotate(-args.RotateAngle * 180 / System.Math.PI);
        }

        /// <summary>
        /// Zooms about the local center of the frame by the gesture's factor on both axes.
        /// </summary>
        private void ProcessZoom(object sender, GestureEventArgs args)
        {
            Point center = new Rect(0, 0, Width, Height).Center();

            ScaleAt(args.ZoomFactor, args.ZoomFactor, center.X, center.Y);
        }

        /// <summary>
        /// Maps a direction to a resize cursor in 45-degree sectors measured from straight up.
        /// Opposite directions share a cursor; (1,0) is at 90 degrees and gives SizeWE. Angles from
        /// 337.5 up reach the final SizeNS return.
        /// </summary>
        private Cursor GetCursor(Vector vector)
        {
            double angle = Vector.AngleBetween(new Vector(0, -1), vector);

            // AngleBetween returns values from -180 to 180, so one pass brings the angle into the
            // range 0 to 360.
            while (angle < 0)
            {
                angle += 360;
            }

            if (angle >= -22.5 && angle < 22.5)
            {
                return Cursors.SizeNS;
            }
            else if (angle >= 22.5 && angle < 67.5)
            {
                return Cursors.SizeNESW;
            }
            else if (angle >= 67.5 && angle < 112.5)
            {
                return Cursors.SizeWE;
            }
            else if (angle >= 112.5 && angle < 157.5)
            {
                return Cursors.SizeNWSE;
            }
            else if (angle >= 157.5 && angle < 202.5)
            {
                return Cursors.SizeNS;
            }
            else if (angle >= 202.5 && angle < 247.5)
            {
                return Cursors.SizeNESW;
            }
            else if (angle >= 247.5 && angle < 292.5)
            {
                return Cursors.SizeWE;
            }
            else if (angle >= 292.5 && angle < 337.5)
            {
                return Cursors.SizeNWSE;
            }

            return Cursors.SizeNS;
        }

        /// <summary>
        /// Maps the point into local coordinates with the inverse Model and tests it against the
        /// frame rectangle, edges included.
        /// </summary>
        public bool Contains(Point hitPoint)
        {
            Matrix matrix = Model;
            matrix.Invert();

            hitPoint = matrix.Transform(hitPoint);

            return hitPoint.X >= 0 && hitPoint.Y >= 0 && hitPoint.X <= Width && hitPoint.Y <= Height;
        }

        /// <summary>
        /// Drawn half-size of the handles; a change redraws the frame.
        /// </summary>
        public static readonly DependencyProperty VisualThumbSizeProperty = DependencyProperty.Register("VisualThumbSize", typeof(double), typeof(Selection), new FrameworkPropertyMetadata(5.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Hit radius of the handles in OnMouseLeftButtonDown; it is larger than the drawn size by
        /// default.
        /// </summary>
        public static readonly DependencyProperty LogicalThumbSizeProperty = DependencyProperty.Register("LogicalThumbSize", typeof(double), typeof(Selection), new UIPropertyMetadata(7.0));

        /// <summary>
        /// -1 means no drag is active. A change triggers a redraw so the active handle is shown in
        /// red.
        /// </summary>
        int _activeThumb = -1;
        public int ActiveThumb
        {
            get { return _activeThumb; }
            set
            {
                if (_activeThumb != value)
                {
                    InvalidateVisual();
                }
                _activeThumb = value;
            }
        }

        public double VisualThumbSize
        {
            get { return ((double)GetValue(VisualThumbSizeProperty)); }
            set { SetValue(VisualThumbSizeProperty, value); }
        }

        public double LogicalThumbSize
        {
            get { return ((double)GetValue(LogicalThumbSizeProperty)); }
            set { SetValue(LogicalThumbSizeProperty, value); }
        }

        /// <summary>
        /// Line widths and handle sizes are multiplied by GetScale. The frame outline is always
        /// drawn, the handles only when resizing is allowed, and the rotate circle on the mirrored
        /// side when ScaleX is negative.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            double scale = GetScale();

            Pen pen = new Pen(Brushes.LightBlue, scale);

            double height = scale * VisualThumbSize;

            Rect rect = new Rect(0, 0, Width, Height);
            dc.DrawRectangle(null, pen, rect);

            if (RotationOnly == false)
            {
                dc.DrawRectangle(ActiveThumb == 7 ? Brushes.Red : Brushes.Black, pen, RectHelper.FromCenterRadius(rect.TopLeft, height));
                dc.DrawRectangle(ActiveThumb == 8 ? Brushes.Red : Brushes.Black, pen, RectHelper.FromCenterRadius(rect.TopCenter(), height));
                dc.DrawRectangle(ActiveThumb == 9 ? Brushes.Red : Brushes.Black, pen, RectHelper.FromCenterRadius(rect.TopRight, height));

                dc.DrawRectangle(ActiveThumb == 4 ? Brushes.Red : Brushes.Black, pen, RectHelper.FromCenterRadius(rect.MiddleLeft(), height));
                dc.DrawRectangle(ActiveThumb == 6 ? Brushes.Red : Brushes.Black, pen, RectHelper.FromCenterRadius(rect.MiddleRight(), height));

                dc.DrawRectangle(ActiveThumb == 1 ? Brushes.Red : Brushes.Black, pen, RectHelper.FromCenterRadius(rect.BottomLeft, height));
                dc.DrawRectangle(ActiveThumb == 2 ? Brushes.Red : Brushes.Black, pen, RectHelper.FromCenterRadius(rect.BottomCenter(), height));
                dc.DrawRectangle(ActiveThumb == 3 ? Brushes.Red : Brushes.Black, pen, RectHelper.FromCenterRadius(rect.BottomRight, height));
            }

            if (CanRotate)
            {
                if (ScaleX < 0)
                {
                    dc.DrawEllipse(ActiveThumb == 10 ? Brushes.Red : Brushes.Black, pen, new Point(-height * 3.0, Height * 0.5), height, height);
                }
                else
                {
                    dc.DrawEllipse(ActiveThumb == 10 ? Brushes.Red : Brushes.Black, pen, new Point(Width + height * 3.0, Height * 0.5), height, height);
                }
            }

            // Dimension labels appear only while resizing, not while moving (5) or rotating (10).
            // Width is labelled below the frame and height on the right, turned by -90 degrees.
            if (ActiveThumb != -1 && ActiveThumb != 5 && ActiveThumb != 10)
            {
                dc.PushTransform(new TranslateTransform(0.0, Height + scale * 5.0));
                RenderValue(dc, Width, ScaleX, ScaleY);
                dc.Pop();

                dc.PushTransform(new TranslateTransform(Width + scale * (ScaleX > 0 ? 25 : 5), Height));
                dc.PushTransform(new RotateTransform(-90));
                RenderValue(dc, Height, ScaleY, ScaleX);
                dc.Pop();
                dc.Pop();
            }
        }

        /// <summary>
        /// Draws a dimension line across width with the value centered in a gap. The text is scaled
        /// by the given factors about its own center on a white backing.
        /// </summary>
        void RenderValue(DrawingContext dc, double width, double scaleX, double scaleY)
        {
            double scale = GetScale();

            double fontSize = scale * 10.0f;
            Typeface typeface = new Typeface("Arial");
            FormattedText formattedText = new FormattedText((width / UnitCoeff).ToString("N"), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, Brushes.Black);

            // Centers the text; a label wider than the line gives a negative x.
            double x = (width - formattedText.Width) * 0.5;
            double endX = x + formattedText.Width;

            endX = System.Math.Min(endX + scale * 3, width);

            Point point = new Point(x, 0);

            dc.PushTransform(new ScaleTransform(scaleX, scaleY, point.X + formattedText.Width / 2, point.Y + formattedText.Height / 2));
            dc.DrawRectangle(Brushes.White, null, new Rect(point.X - 1, point.Y - 1, formattedText.Width + 2, formattedText.Height + 2));
            dc.DrawText(formattedText, point);
            dc.Pop();

            // Leaves a gap of 3*scale on each side of the text, clamped to the line's ends.
            x = System.Math.Max(x - scale * 3, 0);

            Pen darkPen = new Pen(Brushes.Black, scale);
            Pen lightPen = new Pen(Brushes.White, scale);

            // Each line is drawn black, then white one unit off, so it stays visible on both light
            // and dark artwork.
            dc.DrawLine(darkPen, new Point(0, 0), new Point(0, scale * 15));
            dc.DrawLine(lightPen, new Point(1, 0), new Point(1, scale * 15));

            dc.DrawLine(darkPen, new Point(width, 0), new Point(width, scale * 15));
            dc.DrawLine(lightPen, new Point(width - 1, 0), new Point(width - 1, scale * 15));

            dc.DrawLine(darkPen, new Point(2, 10 * scale), new Point(x, 10 * scale));
            dc.DrawLine(lightPen, new Point(2, 10 * scale + 1), new Point(x, 10 * scale + 1));

            dc.DrawLine(darkPen, new Point(endX, 10 * scale), new Point(width - 2, 10 * scale));
            dc.DrawLine(lightPen, new Point(endX, 10 * scale + 1), new Point(width - 2, 10 * scale + 1));
        }

        /// <summary>
        /// Margins is set here, so the snap code can read it before anything else assigns it.
        /// </summary>
        public Selection()
        {
            Name = "Selection";
            Margins = new Thickness();
        }

        /// <summary>
        /// Hooks up only when a gesture handler exists and the digitizer reports multi-touch. The
        /// Begin and End events go to the same handlers, so they apply their angle or factor too.
        /// </summary>
        public void AddGestureHandler()
        {
            if (Scene.GestureHandler != null)
            {
                if (Handler.DigitizerCapabilities.IsMultiTouchReady)
                {
                    Scene.GestureHandler.Rotate += new EventHandler<GestureEventArgs>(ProcessRotate);
                    Scene.GestureHandler.RotateBegin += new EventHandler<GestureEventArgs>(ProcessRotate);
                    Scene.GestureHandler.RotateEnd += new EventHandler<GestureEventArgs>(ProcessRotate);

                    Scene.GestureHandler.Zoom += new EventHandler<GestureEventArgs>(ProcessZoom);
                    Scene.GestureHandler.ZoomBegin += new EventHandler<GestureEventArgs>(ProcessZoom);
                    Scene.GestureHandler.ZoomEnd += new EventHandler<GestureEventArgs>(ProcessZoom);
                }
            }
        }

        /// <summary>
        /// Delegates compare equal by target and method, so these new instances remove the ones
        /// AddGestureHandler attached.
        /// </summary>
        public void RemoveGestureHandler()
        {
            if (Scene.GestureHandler != null)
            {
                if (Handler.DigitizerCapabilities.IsMultiTouchReady)
                {
                    Scene.GestureHandler.Rotate -= new EventHandler<GestureEventArgs>(ProcessRotate);
                    Scene.GestureHandler.RotateBegin -= new EventHandler<GestureEventArgs>(ProcessRotate);
                    Scene.GestureHandler.RotateEnd -= new EventHandler<GestureEventArgs>(ProcessRotate);

                    Scene.GestureHandler.Zoom -= new EventHandler<GestureEventArgs>(ProcessZoom);
                    Scene.GestureHandler.ZoomBegin -= new EventHandler<GestureEventArgs>(ProcessZoom);
                    Scene.GestureHandler.ZoomEnd -= new EventHandler<GestureEventArgs>(ProcessZoom);
                }
            }
        }

        private enum TransformType
        {
            None,
            Move,
            Rotate,
            Size,
            Skew,
        }
    }
}
