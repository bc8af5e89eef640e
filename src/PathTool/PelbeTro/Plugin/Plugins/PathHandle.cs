/*
 * Wraps one PointHandle with its neighbours in the path and with the link relations used while
 * editing. LinkHandles makes a Classic anchor the LinkSource of the adjacent control handles and
 * stores them in its Links. Moving, changing or rotating then spreads through those two
 * references: an anchor drags its controls, and a control mirrors or rotates its sibling controls
 * around the anchor. Draw paints the line from a control to its anchor, thicker and green when
 * IsColinearOpposite finds a sibling on the opposite side. Prev and Next must be set, as
 * Handles.ComputeList does, before LinkHandles runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Plugin.Plugins
{
    /// <summary>
    /// That class will link the points. That will help to make a cross handle
    /// </summary>
    public class PathHandle
    {
        #region Fields
        private bool _tanMode;

        /// <summary>
        /// Neighbours in list order; null at the ends of an open path.
        /// </summary>
        private PathHandle _prev;
        private PathHandle _next;
        
        private PointHandle _current;

        /// <summary>
        /// Handles driven by this one; filled by LinkHandles and, for an anchor, holding its
        /// adjacent control handles.
        /// </summary>
        private List<PathHandle> _attached = new List<PathHandle>();
        /// <summary>
        /// The anchor whose Links contain this handle; stays null for handles that LinkHandles
        /// never attached.
        /// </summary>
        private PathHandle _caller;
        #endregion

        #region Properties
        /// <summary>
        /// Angle tolerance in degrees passed by Draw to IsColinearOpposite; shared by every
        /// instance.
        /// </summary>
        public static double MirroringTolerance
        {
            get { return _mirrorTolerance; }
            set { _mirrorTolerance = value; }
        }

        public bool TangenteMode
        {
            get { return this._tanMode; }
            set { _tanMode = value; }
        }

        #region Links
        public PathHandle Prev
        {
            get { return _prev; }
            set { _prev = value; }
        }

        public PathHandle Next
        {
            get { return _next; }
            set { _next = value; }
        }
        #endregion

        public PointHandle Handle
        {
            get { return _current; }
            set { _current = value; }
        }

        public List<PathHandle> Links
        {
            get { return _attached; }
            set { _attached = value; }
        }

        public PathHandle LinkSource
        {
            get { return _caller; }
            set { _caller = value; }
        }
        #endregion

        #region Ctor
        public PathHandle(PointHandle current)
        {
            this.Handle = current;
            this.Prev = null;
            this.Next = null;
            this.TangenteMode = false;
            
        }
        #endregion

        /// <summary>
        /// Update The Linked handles. For example, we move the end of a line
        /// That move in order to update the linked handle
        /// But we must update center because the drawing use pathhandle.handle.center
        /// WARNING : if you move a control handle, you must update the parameter of the specific
        ///             Segment. That point that the PointHandle class
        /// </summary>
        protected void UpdateCenter()
        {
            // Neighbouring handles may read their centers from the same segment object as this
            // one, such as the end and control points of one BezierSegment, so they are refreshed
            // as well.
            if (Prev != null)
                Prev.Handle.UpdateCenter();
            if (Next != null)
                Next.Handle.UpdateCenter();
            this.Handle.UpdateCenter();
        }

        public void Draw(DrawingContext dc)
        {
            // The link line is drawn only for handles attached to an anchor, and not while
            // ForceDrawingControls is on.
            if (LinkSource != null && Handle != null && !Handle.ForceDrawingControls)
            {
                Pen edgepen = PointHandle.thinBlack;
                if (IsColinearOpposite(PathHandle.MirroringTolerance))
                {
                    // The base pen is 0.8 thick, so this line is 2.4 thick.
                    edgepen = new Pen(Brushes.Green, PointHandle.thinBlack.Thickness * 3.0);
                }
                dc.DrawLine(edgepen, this.Handle.Center, LinkSource.Handle.Center);
            }
            if (Handle != null)
            {
                Handle.Draw(dc);
            }
            // Linked handles are drawn through this same method, so the recursion follows Links
            // only while this handle is unselected or forced to show its controls.
            if (!Handle.IsSelected || Handle.ForceDrawingControls)
            {
                foreach (PathHandle ph in Links)
                {
                    ph.Draw(dc);
                }
            }
        }

        public bool Hit(Point pt)
        {
            return this.Handle.Hit(pt);
        }

        #region Manipulations
        /// <summary>
        /// The point itself moves first; MoveAttached then shifts linked or sibling handles by the
        /// same offset.
        /// </summary>
        public void MovePoint(double dx, double dy)
        {
            Handle.MovePoint(dx, dy);
            MoveAttached(dx, dy);
        }

        public void ChangePoint(Point newPoint, bool normalizeColinear)
        {
            Handle.ChangePoint(newPoint);
            // Each sibling control is placed at the point that PointHelper.Symetric computes from
            // newPoint and the anchor center, keeping the pair opposite each other.
            if (normalizeColinear && LinkSource != null)
            {
                for (int i = 0; i < LinkSource.Links.Count; i++)
                {
                    PathHandle ph = LinkSource.Links[i];
                    if (ph != this)
                        ph.Handle.ChangePoint(PointHelper.Symetric(newPoint, this.LinkSource.Handle.Center));
                }
            }
        }
        #endregion

        #region Links
        /// <summary>
        /// Link handles to them. so when point is updated, other are linked
        /// </summary>
        public virtual void LinkHandles()
        {
            // Clearing first keeps repeated calls from adding duplicates; LinkSource on previously
            // linked handles is left as is, which ResetLinks handles.
            this.Links.Clear();

            LineSegment nextLine = Next != null ? Next.Handle.Segment as LineSegment : null;
            ArcSegment nextArc = Next != null ? Next.Handle.Segment as ArcSegment : null;

            // If the next handle ends a line or arc segment, nothing is linked and Links stays
            // empty.
            if (nextLine != null || nextArc != null)
                return;

            // detect controles =  no segment or control point
            bool prevIsControl = (Prev != null && Prev.Handle.IsControl);
            bool nextIsControl = (Next != null && Next.Handle.IsControl);

            // When Next is the start point of this same figure and is followed by a control
            // handle, that control is linked too, so it follows this anchor across the figure's
            // start.
            bool nextIsClosingFigure = (this.Next != null && this.Next.Handle.TypeOfHandle == PointHandle.HandleType.StartFigurePoint);
            PathHandle nextPathClosingFigure = null;
            if (nextIsClosingFigure && this.Next.Next != null && this.Next.Handle.Figure == this.Handle.Figure && this.Next.Next.Handle.IsControl)
                nextPathClosingFigure = this.Next.Next;

            // non control handle must have a link with previous and next to modify according to their position
            switch (Handle.TypeOfHandle)
            {
                // Only Classic anchors gain links; start points and control handles end with empty
                // Links.
                case PointHandle.HandleType.Classic:
                    if (prevIsControl)
                    {
                        this.Links.Add(Prev);
                        Prev.LinkSource = this;
                    }

                    if (nextIsControl)
                    {
                        this.Links.Add(Next);
                        Next.LinkSource = this;
                    }

                    if (nextPathClosingFigure != null)
                    {
                        this.Links.Add(nextPathClosingFigure);
                        nextPathClosingFigure.LinkSource = this;
                    }
                    break;
            }
            // Selecting an anchor also marks its controls selected, so they move and draw as part
            // of it.
            if (Handle.IsSelected)
            {
                for (int i = 0; i < Links.Count; i++)
                {
                    Links[i].Handle.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// The sibling to compare with is the first own link if any, otherwise the first other
        /// handle in the anchor's Links; if none exists the candidate stays at (0,0).
        /// Vector.AngleBetween gives degrees in -180..180, so the absolute value lies in 0..180;
        /// with epsilon 0.5 any angle above 179.5 counts as opposite.
        /// </summary>
        public bool IsColinearOpposite(double epsilon)
        {
            if (!Handle.IsControl || LinkSource == null) return false;
            Point candidate = new Point();
            if (this.Links.Count > 0)
            {
                candidate = this.Links[0].Handle.Center;
            }
            else
            {
                for (int i = 0; i < LinkSource.Links.Count; i++)
                {
                    PathHandle ph = LinkSource.Links[i];
                    if (ph == this) continue;
                    candidate = ph.Handle.Center;
                    break;
                }
            }
            Vector v1 = Handle.Center - LinkSource.Handle.Center;
            Vector v2 = candidate - LinkSource.Handle.Center;
            double angle = System.Math.Abs(Vector.AngleBetween(v1, v2));
            if (angle > 180.0 - epsilon && angle < 180.0 + epsilon)
                return true;
            return false;
        }

        /// <summary>
        /// Anchor case: linked controls move by the same offset. Control case: sibling controls
        /// move by the opposite offset, so a control moved by (3, -2) moves its sibling by (-3, 2)
        /// and the pair stays mirrored about the unmoved anchor.
        /// </summary>
        protected void MoveAttached(double dx, double dy)
        {
            for (int i = 0; i < Links.Count; i++)
            {
                PointHandle ph = Links[i].Handle;
                ph.MovePoint(dx, dy);
            }

            if (LinkSource != null && Handle.IsControl)
            {
                for (int i = 0; i < LinkSource.Links.Count; i++)
                {
                    PathHandle ph = LinkSource.Links[i];
                    if (ph.Handle != this.Handle)
                        ph.Handle.MovePoint(-dx, -dy);
                }
            }
        }

        /// <summary>
        /// Rotates sibling controls by the angle this handle swept around its anchor. Vectors are
        /// captured before ChangePoint so their indexes match LinkSource.Links. Example, relative
        /// to the anchor: the handle goes from (10,0) to (0,10) and the sibling sits at (-10,0);
        /// the original angle is 180, the new angle is 90, so the sibling turns 90 degrees to
        /// (0,-10), staying opposite.
        /// </summary>
        public void CalcAndRotatePoint(Point newPos, bool moveAttached)
        {
            // Handles with no anchor, such as the anchors themselves, are not moved at all.
            if (LinkSource == null) return;
            Point center = this.LinkSource.Handle.Center;
            Point handlePoint = Handle.Center;
            Vector originalVector = handlePoint - center;
            var linkVectors = new List<Vector>();
            if (moveAttached)
            {
                for (int i = 0; i < LinkSource.Links.Count; i++)
                {
                    linkVectors.Add(LinkSource.Links[i].Handle.Center - center);
                }
            }

            Handle.ChangePoint(newPos);

            if (moveAttached)
            {
                for (int i = 0; i < LinkSource.Links.Count; i++)
                {
                    if (LinkSource.Links[i].Handle != this.Handle)
                    {
                        Vector newVector = newPos - center;
                        double originalAngle = Vector.AngleBetween(originalVector, linkVectors[i]);
                        double newAngle = Vector.AngleBetween(newVector, linkVectors[i]);
                        double angle = originalAngle - newAngle;
                        LinkSource.Links[i].Handle.RotatePoint(angle, center);
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// Default tolerance is half a degree.
        /// </summary>
        private static double _mirrorTolerance = 0.5;
    }
}
