/*
 * Represents one editable point of a WPF PathFigure: the figure start point, or one point of a
 * line, arc, quadratic or cubic Bezier segment chosen by HandleType. The position is not stored on
 * its own. MovePoint, ChangePoint and RotatePoint write into the segment or Figure.StartPoint,
 * then UpdateCenter copies the value back into Center, which Draw and Hit read. UpdateCenter also
 * sets IsControl, so it has to run, as the constructor ensures, before IsControl is meaningful.
 * Anchors draw as squares and controls as yellow ellipses.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using PelbeTro.Utilities.Helpers;
using System.Windows.Shapes;

namespace PelbeTro.Plugin.Plugins
{
    /// <summary>
    /// Point class, use for drawing and interface
    /// </summary>
    public class PointHandle
    {
        #region Fields and Enums

        /// <summary>
        /// Shared by every handle; PathHandle also reads its thickness for link lines.
        /// </summary>
        public static Pen thinBlack = new Pen(Brushes.Black, 0.8);
        public static double _squareSize = 6.0;
        /// <summary>
        /// This square is used both to draw anchors and to hit test every handle, controls
        /// included.
        /// </summary>
        public static Size PointRectSize = new Size(8, 8);
        /// <summary>
        /// DrawEllipse takes these values as radii, so a control is drawn 8 units across.
        /// </summary>
        public static Size ControlRectSize = new Size(4, 4);

        private bool _forcedrawingcontrols = false;
        private bool _isselected = false;
        private bool _clickable;

        /// <summary>
        /// Owning figure; required by the constructor and written to when this handle is the start
        /// point.
        /// </summary>
        protected PathFigure _pf;

        /// <summary>
        /// Null means this handle stands for the figure's start point.
        /// </summary>
        protected PathSegment _seg;

        // Center of Handle
        protected Point _center;
        /// <summary>
        /// Written only by UpdateCenter: true for the three control types, false for Classic and
        /// StartFigurePoint.
        /// </summary>
        private bool _iscontrol;

        private HandleType _HandleType;
        public enum HandleType
        {
            Classic,
            QuadraticControl,
            BezierControl1,
            BezierControl2,
            StartFigurePoint
        }

        public Point LastClickedSegmentStartPoint { get; set; }
        /// <summary>
        /// Force Draw of bezier control and segment edge
        /// change to false in setter Isselected
        /// </summary>
        public bool ForceDrawingControls
        {
            get { return _forcedrawingcontrols; }
            set { _forcedrawingcontrols = value; }
        }

        public bool IsSelected
        {
            get { return this._isselected; }
            // Any change of selection, on or off, also turns forced drawing off.
            set { _isselected = value; _forcedrawingcontrols = false; }
        }

        public bool Clickable
        {
            get { return _clickable; }
            set { _clickable = value; }
        }

        public PathFigure Figure
        {
            get { return _pf; }
            set { _pf = value; }
        }

        public PathSegment Segment
        {
            get { return _seg; }
            set { _seg = value; }
        }

        public Point Center
        {
            get { return _center; }
            set { _center = value; }
        }

        public bool IsControl
        {
            get { return _iscontrol; }
        }

        public HandleType TypeOfHandle
        {
            get { return _HandleType; }
            // IsControl still holds its previous value here, since only UpdateCenter refreshes it.
            set { _HandleType = value; Clickable = !IsControl; }
        }
        #endregion

        #region Ctor

        /// <summary>
        /// Construct a specific Point, based on the segment and the type (start,classic,controls)
        /// </summary>
        public PointHandle(PathFigure pf, PathSegment ps, HandleType type)
        {
            // A null segment is allowed, but a null figure is rejected.
            if (pf == null)
                throw new ArgumentException("There is no figure !!!!!");

            this.Segment = ps;
            this.Figure = pf;
            this.TypeOfHandle = type;
            // Clickable is set again from the type because the setter above ran before IsControl
            // was computed.
            this.Clickable = type == HandleType.Classic || type == HandleType.StartFigurePoint;

            // Computes Center and IsControl; throws ArgumentException when a control type does not
            // match the segment, for example BezierControl1 on a LineSegment.
            this.UpdateCenter();

            IsSelected = false;
        }

        #endregion

        #region Standard Draw/Hit/Move methods

        /// <summary>
        /// Draw the point. If controls point, will draw ellipse, if not rectangle
        /// Color depend to the kind of Handle
        /// </summary>
        public virtual void Draw(DrawingContext dc)
        {
            Clickable = true;
            // Selected anchors are pale green with a black outline; unselected start points are
            // blue and other anchors red, without outline.
            if (!this._iscontrol)
            {
                if (IsSelected)
                    dc.DrawRectangle(Brushes.PaleGreen, thinBlack, RectHelper.FromCenterSize(Center, PointRectSize));
                else
                {
                    dc.DrawRectangle(this.TypeOfHandle == HandleType.StartFigurePoint ? Brushes.Blue : Brushes.Red, null, RectHelper.FromCenterSize(Center, PointRectSize));
                }
            }
            else
            {
                dc.DrawEllipse(Brushes.Yellow, thinBlack, Center, ControlRectSize.Width, ControlRectSize.Height);
            }
        }

        /// <summary>
        /// Draws only the outline, with the caller's pen, using the same shapes and sizes as Draw.
        /// </summary>
        public virtual void DrawOnlyEdge(DrawingContext dc, Pen edgePen)
        {
            if (!this._iscontrol)
            {
                dc.DrawRectangle(null, edgePen, RectHelper.FromCenterSize(Center, PointRectSize));
            }
            else
            {
                dc.DrawEllipse(null, edgePen, Center, ControlRectSize.Width, ControlRectSize.Height);
            }
        }

        public bool Hit(Point pt)
        {
            // The same PointRectSize box is used for anchors and controls alike.
            return RectHelper.FromCenterSize(Center, PointRectSize).Contains(pt);
        }

        /// <summary>
        /// Move the Handle
        /// </summary>
        public void MovePoint(double dx, double dy)
        {
            // Without a figure the call does nothing.
            if (this.Figure == null)
                return;

            // A handle without a segment stands for the start point, so the figure's StartPoint is
            // shifted.
            if (this.Segment == null && Figure != null)
            {
                this.Figure.StartPoint = new Point(this.Figure.StartPoint.X + dx, this.Figure.StartPoint.Y + dy);
                this.UpdateCenter();
                return;
            }

            // At most one cast succeeds, and the matching branch returns right after updating
            // Center.
            LineSegment ls = this.Segment as LineSegment;
            BezierSegment bs = this.Segment as BezierSegment;
            QuadraticBezierSegment qs = this.Segment as QuadraticBezierSegment;
            ArcSegment arcs = this.Segment as ArcSegment;
            if (ls != null)
            {
                ls.Point = new Point(ls.Point.X + dx, ls.Point.Y + dy);
                this.UpdateCenter();
                return;
            }

            // The handle type picks which Bezier point moves: Point1 and Point2 are the controls,
            // Point3 the end point.
            if (bs != null)
            {
                switch (TypeOfHandle)
                {
                    case HandleType.BezierControl1:
                        bs.Point1 = new Point(bs.Point1.X + dx, bs.Point1.Y + dy);
                        this.UpdateCenter();
                        return;

                    case HandleType.BezierControl2:
                        bs.Point2 = new Point(bs.Point2.X + dx, bs.Point2.Y + dy);
                        this.UpdateCenter();
                        return;
                    // A Classic handle on a Bezier segment moves its end point, Point3.
                    case HandleType.Classic:
                        bs.Point3 = new Point(bs.Point3.X + dx, bs.Point3.Y + dy);
                        this.UpdateCenter();
                        return;
                }
            }

            // For a quadratic segment Point1 is the control and Point2 the end point; a type not
            // listed in a switch leaves the segment unchanged.
            if (qs != null)
            {
                switch (TypeOfHandle)
                {
                    case HandleType.QuadraticControl:
                        qs.Point1 = new Point(qs.Point1.X + dx, qs.Point1.Y + dy);
                        this.UpdateCenter();
                        return;
                    case HandleType.Classic:
                        qs.Point2 = new Point(qs.Point2.X + dx, qs.Point2.Y + dy);
                        this.UpdateCenter();
                        return;
                }
            }

            // Only the arc end point moves; size, rotation and sweep are kept.
            if (arcs != null)
            {
                arcs.Point = new Point(arcs.Point.X + dx, arcs.Point.Y + dy);
                this.UpdateCenter();
                return;
            }
        }

        #endregion

        #region Global Points manips

        /// <summary>
        /// Change the position of a pathsegment
        /// </summary>
        /// <param name="newPoint"></param>
        public void ChangePoint(Point newPoint)
        {
            // Same dispatch as MovePoint, but the point is set to an absolute position instead of
            // offset.
            if (this.Figure == null)
                return;

            if (this.Segment == null && Figure != null)
            {
                // With no segment this handle is the start point, so the figure's StartPoint takes
                // the new value.
                this.Figure.StartPoint = newPoint;
                this.UpdateCenter();
                return;
            }

            LineSegment ls = this.Segment as LineSegment;
            BezierSegment bs = this.Segment as BezierSegment;
            QuadraticBezierSegment qs = this.Segment as QuadraticBezierSegment;
            ArcSegment arcs = this.Segment as ArcSegment;
            if (ls != null)
            {
                ls.Point = newPoint;
                this.UpdateCenter();
                return;
            }
            if (bs != null)
            {
                switch (TypeOfHandle)
                {
                    case HandleType.BezierControl1:
                        bs.Point1 = newPoint;
                        this.UpdateCenter();
                        return;

                    case HandleType.BezierControl2:
                        bs.Point2 = newPoint;
                        this.UpdateCenter();
                        return;
                    case HandleType.Classic:
                        bs.Point3 = newPoint;
                        this.UpdateCenter();
                        return;
                }
            }

            if (qs != null)
            {
                switch (TypeOfHandle)
                {
                    case HandleType.QuadraticControl:
                        qs.Point1 = newPoint;
                        this.UpdateCenter();
                        return;
                    case HandleType.Classic:
                        qs.Point2 = newPoint;
                        this.UpdateCenter();
                        return;
                }
            }

            if (arcs != null)
            {
                arcs.Point = newPoint;
                this.UpdateCenter();
                return;
            }
        }

        /// <summary>
        /// Start point handles have no segment and are not rotated. The angle is in degrees around
        /// center: 90 about (0,0) maps (10,0) to (0,10).
        /// </summary>
        public void RotatePoint(double angle, Point center)
        {
            if (this.Figure == null || this.Segment == null)
                return;

            LineSegment ls = this.Segment as LineSegment;
            BezierSegment bs = this.Segment as BezierSegment;
            QuadraticBezierSegment qs = this.Segment as QuadraticBezierSegment;
            ArcSegment arcs = this.Segment as ArcSegment;
            // One transform is built and applied to whichever point the handle type selects.
            Transform t = new RotateTransform(angle, center.X, center.Y);

            if (ls != null)
            {
                ls.Point = t.Transform(ls.Point);
                this.UpdateCenter();
                return;
            }

            if (bs != null)
            {
                switch (TypeOfHandle)
                {
                    case HandleType.BezierControl1:
                        bs.Point1 = t.Transform(bs.Point1);
                        this.UpdateCenter();
                        return;

                    case HandleType.BezierControl2:
                        bs.Point2 = t.Transform(bs.Point2);
                        this.UpdateCenter();
                        return;
                    case HandleType.Classic:
                        bs.Point3 = t.Transform(bs.Point3);
                        this.UpdateCenter();
                        return;
                }
            }

            if (qs != null)
            {
                switch (TypeOfHandle)
                {
                    case HandleType.QuadraticControl:
                        qs.Point1 = t.Transform(qs.Point1);
                        this.UpdateCenter();
                        return;
                    case HandleType.Classic:
                        qs.Point2 = t.Transform(qs.Point2);
                        this.UpdateCenter();
                        return;
                }
            }

            // Only the arc end point turns; the arc's own rotation angle is kept.
            if (arcs != null)
            {
                arcs.Point = t.Transform(arcs.Point);
                this.UpdateCenter();
                return;
            }
        }

        /// <summary>
        /// Update the center of the Rectangle
        /// </summary>
        public void UpdateCenter()
        {
            // Each case checks that the segment type fits; the control cases throw when it does
            // not.
            LineSegment ls = this.Segment as LineSegment;
            BezierSegment bs = this.Segment as BezierSegment;
            QuadraticBezierSegment qs = this.Segment as QuadraticBezierSegment;
            ArcSegment arcs = this.Segment as ArcSegment;

            switch (this.TypeOfHandle)
            {
                case HandleType.BezierControl1:
                    if (bs == null)
                        throw new ArgumentException("HandleType doesn't correspond to the PathSegment type");
                    this.Center = bs.Point1;
                    this._iscontrol = true;
                    break;

                case HandleType.BezierControl2:
                    if (bs == null)
                        throw new ArgumentException("HandleType doesn't correspond to the PathSegment type");
                    this.Center = bs.Point2;
                    this._iscontrol = true;
                    break;

                case HandleType.QuadraticControl:
                    if (qs == null)
                        throw new ArgumentException("HandleType doesn't correspond to the PathSegment type");
                    this.Center = qs.Point1;
                    this._iscontrol = true;
                    break;

                // For Classic, the end point of whichever segment type matches is used; with no
                // matching segment Center keeps its old value.
                case HandleType.Classic:
                    if (ls != null)
                        this.Center = ls.Point;
                    if (bs != null)
                        this.Center = bs.Point3;
                    if (qs != null)
                        this.Center = qs.Point2;
                    if (arcs != null)
                        this.Center = arcs.Point;
                    this._iscontrol = false;
                    break;

                // Start points read the figure directly, so the segment may be null here.
                case HandleType.StartFigurePoint:
                    this.Center = this.Figure.StartPoint;
                    this._iscontrol = false;
                    break;
            }
        }
        #endregion
    }
}
