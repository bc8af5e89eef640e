/*
 * Lets the user reshape one selected path element by editing a working copy of its geometry
 * through point handles. A drag can move a single handle, a group of selected handles, a whole
 * segment or a whole figure. Ctrl-click adds or removes a point, Alt-click turns a line into a
 * curve, a right-drag lasso selects handles, and Delete removes them. The mouse handlers change
 * the working geometry and the handle list directly while the button is down. On left-button-up,
 * TheBigUpdate writes the geometry back to the source element, rebuilds the handles with
 * CalcHandles and finds the clicked handle, segment and figure again by their saved indexes.
 * Handles hold references into the working geometry, so CalcHandles must run after any change that
 * adds, removes or replaces segments.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using PelbeTro.Design;
using PelbeTro.Plugin;
using PelbeTro.Project.Design.Entities;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Utilities.Extensions;
using PelbeTro.Math;

namespace PelbeTro.Plugin.Plugins
{
    [EditPlugin(Name = "pathEditToolName", Author = "Sample Author", Category = "pathEdit", Version = "1.2.0.1", ToolTip = "pathEditToolToolTip", ZIndex = 6, Icon = "pathEditIcon")]
    public class PathTool : EditTool
    {
        /// <summary>
        /// Start point of the clicked segment. It is set when a segment is re-resolved in
        /// TheBigUpdate or dragged in OnMouseMove. TheBigUpdate passes it, with a tolerance of 4,
        /// to PathSegmentHelper.ChangeToLine to decide whether the clicked handle's segment becomes
        /// a line.
        /// </summary>
        private Point lastStart = new Point();
        /// <summary>
        /// The tool is offered only when exactly one item is selected and that item exposes a
        /// "PathGeometryProperty" dependency property and is editable (a Line is not: the tool
        /// edits only paths). With no scene, or with zero or several items selected, it returns
        /// false.
        /// </summary>
        public static bool CanExecute()
        {
            if (Scene.Current != null)
            {
                if (Scene.Current.SelectedItems.Count == 1)
                {
                    if (DependencyObjectHelper.GetDependencyProperty(Scene.Current.SelectedItems[0], "PathGeometryProperty", true) != null && Scene.Current.SelectedItems[0].IsEditable)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the working copy from one of two kinds of source. A PelbeTro Path is cloned as it
        /// is. For a WPF shapes Path, an unset Canvas.Left or Canvas.Top takes the geometry's
        /// bounds offset, and Data is shifted back by the same amount. Example: Data bounds at
        /// (10,20) with Left and Top unset gives Left=10 and Top=20, and Data is translated by
        /// (-10,-20). When Left and Top are already set, v stays zero and Data is left unchanged.
        /// </summary>
        public PathTool(UIElement adornedElement)
            : base(adornedElement)
        {
            if (adornedElement is PelbeTro.Project.Design.Entities.Path)
            {
                // Source Control is a PelbeTro Path
                SourcePath = adornedElement as PelbeTro.Project.Design.Entities.Path;
                // Refreshes the entity's geometry before it is cloned, so the working copy starts
                // from the entity's current geometry.
                SourcePath.UpdateGeometry();
                // The clone keeps edits off the entity until TheBigUpdate assigns the working copy
                // back to it.
                this.PathGeometry = SourcePath.PathGeometry.Clone();
            }
            else if (adornedElement is System.Windows.Shapes.Path)
            {
                // Source Control is a System.Windows.Shapes.Path
                Vector v = new Vector();
                SourceSWSPath = adornedElement as System.Windows.Shapes.Path;
                // g is taken from Data before any shift, and its Bounds give the offset to move
                // into Canvas.Left and Canvas.Top.
                Geometry g = ((System.Windows.Shapes.Path)adornedElement).Data.Clone();
                double x = g.Bounds.X;
                // NaN means Canvas.Left was never set. Only then is the horizontal bounds offset
                // moved into Left and added to v.
                if (Double.IsNaN((double)adornedElement.GetValue(Canvas.LeftProperty)))
                {
                    v.X += x;
                    adornedElement.SetValue(Canvas.LeftProperty, x);                
                }
                double y = g.Bounds.Y;
                if (Double.IsNaN((double)adornedElement.GetValue(Canvas.TopProperty)))
                {
                    v.Y += y;
                    adornedElement.SetValue(Canvas.TopProperty, y);
                }
                // A nonzero v means at least one axis moved into Canvas.Left or Canvas.Top, so
                // Data is translated back by v to keep the drawing where it was.
                if (v.Length > 0)
                {
                    Geometry geom = ((System.Windows.Shapes.Path)adornedElement).Data.Clone();
                    geom.Transform = new TranslateTransform(-v.X, -v.Y);
                    ((System.Windows.Shapes.Path)adornedElement).Data = geom.Clone();
                }
                // The working copy is shifted as the shape's Data was, so handle positions are in
                // the shape's own coordinates.
                g.Transform = new TranslateTransform(-v.X, -v.Y);
                // AddGeometry turns any Geometry subtype into figures and segments, which the
                // handle code walks.
                this.PathGeometry = new PathGeometry();
                this.PathGeometry.AddGeometry(g);
            }
            // CalcHandles creates handles only for line, cubic Bezier, quadratic Bezier and arc
            // segments. The geometry goes through UnPoly before the first handle list is built.
            this.PathGeometry = TempFuncs.PathGeometryHelperTemp.UnPoly(this.PathGeometry);
            // Handles must be assigned before CalcHandles runs, because CalcHandles reads the old
            // list to carry selection over. A fresh empty list restores nothing.
            SelectionGeometry = null;
            this.Handles = new Handles();
            this.LastHandle = null;
            CalcHandles();
            // The tool must be focusable so that Escape and Delete reach OnKeyDown.
            this.Focusable = true;
            ClickedFigure = null;
        }

        public override bool OnActivate()
        {
            // Taking focus on activation sends keyboard input to OnKeyDown without a prior click.
            this.Focus();
            return base.OnActivate();
        }

        /// <summary>
        /// Segment and figure indexes of the closest path point. FindClosest fills them while Ctrl
        /// is held, and a Ctrl-click uses them to find the segment to split. They are -1 before any
        /// search.
        /// </summary>
        int _closestIndex = -1;
        int _closestFigureIndex = -1;
        /// <summary>
        /// Pen width and handle sizes are multiplied by the scale from VisualHelper.ScaleToScreenXY
        /// and stored in static PointHandle members shared by every handle. The drawing order is:
        /// clicked-segment highlight, path outline, handles, figure start points, Ctrl preview,
        /// hover outline, and lasso last.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Vector ScaleToScreen = VisualHelper.ScaleToScreenXY(AdornedElement);
            PointHandle.thinBlack = new Pen(Brushes.Black, 0.8 * ScaleToScreen.X);
            PointHandle.PointRectSize = new Size(8 * ScaleToScreen.X, 8 * ScaleToScreen.Y);
            PointHandle.ControlRectSize = new Size(4 * ScaleToScreen.X, 4 * ScaleToScreen.Y);
            // A clicked segment is drawn with a 5-wide blue pen and its control points. After it
            // is cleared, only the controls of LastClickedSegment stay visible.
            if (ClickedSegmentGeometry != null)
            {
                drawingContext.DrawGeometry(null, new Pen(Brushes.Blue, 5), ClickedSegmentGeometry);
                // Draws the controls of the segment in yellow
                PathSegmentHelper.DrawControls(drawingContext, ClickedSegment, PathSegmentHelper.GetStartPoint(ClickedSegmentFigure, ClickedSegment), PointHandle.thinBlack, Brushes.Yellow, PointHandle.ControlRectSize);
            }
            else if (LastClickedSegment != null)
            {
                // The start point is looked up in ClickedSegmentFigure, so this needs
                // ClickedSegmentFigure to still hold LastClickedSegment.
                PathSegmentHelper.DrawControls(drawingContext, LastClickedSegment, PathSegmentHelper.GetStartPoint(ClickedSegmentFigure, LastClickedSegment), PointHandle.thinBlack, Brushes.Yellow, PointHandle.ControlRectSize);
            }
            if (this.PathGeometry != null)
            {
                drawingContext.DrawGeometry(null, new Pen(Brushes.Blue, 1), this.PathGeometry);
            }
            Handles.DrawAll(drawingContext, LastHandle);
            // A start-point handle is drawn again for every figure after Handles.DrawAll, so these
            // points appear on top of the other handles.
            foreach (PathFigure pf in this.PathGeometry.Figures)
            {
                PointHandle p = new PointHandle(pf, null, PointHandle.HandleType.StartFigurePoint);
                p.Draw(drawingContext);
            }

            // The Ctrl preview shows what a Ctrl-click would do. A white square over the hovered
            // handle means that point would be deleted. A translucent red square at
            // ClosestPointOnPath means a point would be inserted there.
            if (_bThereIsClosest && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (HandleUnderMouse != null)
                {
                    drawingContext.DrawRectangle(Brushes.White, new Pen(Brushes.Black, ScaleToScreen.X * 1), RectHelper.FromCenterSize(HandleUnderMouse.Handle.Center, PointHandle.PointRectSize));
                }
                else
                {
                    SolidColorBrush scb = new SolidColorBrush(new Color() { A = 80, R = 255, G = 0, B = 0 });
                    Pen LightRed = new Pen(Brushes.LightSteelBlue, 1.5);
                    drawingContext.DrawRectangle(scb, LightRed, RectHelper.FromCenterSize(ClosestPointOnPath, PointHandle.PointRectSize));
                }
            }

            // Dessine le contour du handle sous la souris
            if (HandleUnderMouse != null)
            {
                // The hovered handle gets a thicker black edge. The pen width is scaled so the
                // edge looks the same at any zoom.
                HandleUnderMouse.Handle.DrawOnlyEdge(drawingContext, new Pen(Brushes.Black, 1.6 * ScaleToScreen.X));
            }

            if (SelectionGeometry != null)
            {
                // The lasso is drawn as an outline only. OnMouseRightButtonUp tests it with
                // FillContains.
                drawingContext.DrawGeometry(null, PointHandle.thinBlack, SelectionGeometry);
            }
            base.OnRender(drawingContext);
        }

        /// <summary>
        /// Positions in Handles.HandleList of the handles that belong to ClickedSegment. The
        /// ClickedSegment setter appends to this list, so callers clear it before setting a new
        /// segment. TheBigUpdate uses these positions to mark the rebuilt handles Clickable again.
        /// </summary>
        public List<Int32> ClickedSegmentHandlesIndexes
        {
            get
            {
                return _clickedSegmentHandlesIndex;
            }
            set
            {
                _clickedSegmentHandlesIndex = value;
            }
        }
        private List<Int32> _clickedSegmentHandlesIndex = new List<Int32>();

        /// <summary>
        /// IsClosed is read once, from the first figure only, when the entity is assigned. A figure
        /// added or closed later does not change it. For a shapes Path the flag stays false.
        /// </summary>
        public Project.Design.Entities.Path SourcePath
        {
            set
            {
                _path = value;
                _closed = _path.PathGeometry.Figures[0].IsClosed;
            }
            get { return _path; }
        }

        /// <summary>
        /// Set only when the adorned element is a WPF shapes Path. At most one of SourcePath and
        /// SourceSWSPath is non-null, and TheBigUpdate writes back to whichever is set.
        /// </summary>
        public System.Windows.Shapes.Path SourceSWSPath { get; set; }

        /// <summary>
        /// The geometry being edited. Handles, clicked segments and figures all point into its
        /// objects, and these references break when it is replaced.
        /// </summary>
        public PathGeometry PathGeometry
        {
            set
            {
                _geom = value;
            }
            get { return _geom; }
        }

        /// <summary>
        /// Setting a segment marks each handle whose Segment is that exact object as Clickable and
        /// records its list position. Handles must already exist. Setting null only clears the
        /// field.
        /// </summary>
        public PathSegment ClickedSegment
        {
            set
            {
                _ClickedSegment = value;
                if (_ClickedSegment != null)
                {
                    for (int i = 0; i < Handles.HandleList.Count; i++)
                    {
                        PathHandle ph = Handles.HandleList[i];
                        if (ph.Handle.Segment == _ClickedSegment)
                        {
                            ph.Handle.Clickable = true;
                            this.ClickedSegmentHandlesIndexes.Add(i);
                        }
                    }
                }
            }
            get { return _ClickedSegment; }
        }

        /// <summary>
        /// Keeps the last clicked segment after ClickedSegment is cleared, so OnRender can keep
        /// drawing its control points.
        /// </summary>
        public PathSegment LastClickedSegment
        {
            set { _lastClickedSeg = value; }
            get { return _lastClickedSeg; }
        }

        /// <summary>
        /// Highlight geometry built from the clicked segment and its start point. While a segment
        /// is dragged, only its StartPoint is shifted here.
        /// </summary>
        public PathGeometry ClickedSegmentGeometry
        {
            set { _segGeom = value; }
            get { return _segGeom; }
        }

        public Handles Handles
        {
            set { _handles = value; }
            get { return _handles; }
        }

        /// <summary>
        /// ClickedHandle is the handle being dragged, and TheBigUpdate clears it. LastHandle
        /// outlives the drag and is drawn specially by Handles.DrawAll. HandleUnderMouse is
        /// refreshed on every move.
        /// </summary>
        public PathHandle ClickedHandle { set { _clicked = value; } get { return _clicked; } }
        public PathHandle LastHandle { set { _lastH = value; } get { return _lastH; } }
        public PathHandle HandleUnderMouse { set { _ph_underMouse = value; } get { return _ph_underMouse; } }

        /// <summary>
        /// Pointer position from the previous event, in the adorned element's coordinates. Every
        /// drag delta is the current position minus this one.
        /// </summary>
        public Point LastMousePos { set { _lastmouse = value; } get { return _lastmouse; } }
        public Point ClosestPointOnPath { set { _mousePathPoint = value; } get { return _mousePathPoint; } }

        public Boolean IsClosed { get { return _closed; } }

        /// <summary>
        /// ClickedSegmentFigure holds the clicked segment. ClickedFigure is the figure found by a
        /// fill hit test, and it is moved as a whole while dragging.
        /// </summary>
        public PathFigure ClickedSegmentFigure { set; get; }
        public PathFigure ClickedFigure { set; get; }

        public PathGeometry SelectionGeometry { get; set; }

        #region Private Fields
        /// <summary>
        /// Set by an Alt-click that turned a line into a curve, and cleared by the next handle
        /// click without Alt. While set, the dragged handle is first placed by
        /// ChangePoint(mousePos, true).
        /// </summary>
        private Boolean _bCreationMode;
        private Boolean _bDeleteMode;
        private PelbeTro.Project.Design.Entities.Path _path;
        private PathGeometry _geom;

        private PathSegment _ClickedSegment;
        private PathSegment _lastClickedSeg;
        private PathGeometry _segGeom;

        Handles _handles;
        private PathHandle _clicked;
        private PathHandle _lastH;
        private PathHandle _ph_underMouse;
        private Point _lastmouse;
        private Point _mousePathPoint;

        /// <summary>
        /// True only while Ctrl is held and FindClosest found a path point within range. Any move
        /// without Ctrl, or a Bezier split, clears it.
        /// </summary>
        Boolean _bThereIsClosest;
        Boolean _closed;
        /// <summary>
        /// A right-button press sets _is_selection_started. The first right-drag move then creates
        /// SelectionGeometry and switches to _is_selecting, and later moves add points to the
        /// lasso.
        /// </summary>
        private bool _is_selecting = false, _is_selection_started = false;
        #endregion

        #region Methods
        /// <summary>
        /// Rebuilds every handle from the working geometry in figure order. Each figure gets one
        /// start handle, then per segment: a line or arc gets one endpoint handle, a cubic gets
        /// control1, control2 and endpoint, and a quadratic gets control and endpoint. Example: a
        /// figure with one line and one cubic gives 1+1+3 = 5 handles.
        /// </summary>
        public void CalcHandles()
        {
            // Snapshot of the IsSelected and ForceDrawingControls flags by list position, taken
            // before the list is cleared.
            List<bool> previouslySelected = new List<bool>();
            List<bool> mustDraw = new List<bool>();
            foreach (PathHandle ph in this.Handles.HandleList)
            {
                previouslySelected.Add(ph.Handle.IsSelected);
                mustDraw.Add(ph.Handle.ForceDrawingControls);
            }
            this.Handles.Clear();
            foreach (PathFigure pf in this.PathGeometry.Figures)
            {
                PointHandle ph = new PointHandle(pf, null, PointHandle.HandleType.StartFigurePoint);
                Handles.Add(ph);
                foreach (PathSegment pas in pf.Segments)
                {
                    LineSegment ls = pas as LineSegment;
                    BezierSegment bs = pas as BezierSegment;
                    QuadraticBezierSegment qbs = pas as QuadraticBezierSegment;
                    ArcSegment arcs = pas as ArcSegment;
                    if (ls != null)
                    {
                        ph = new PointHandle(pf, ls, PointHandle.HandleType.Classic);
                        // Handles of the current ClickedSegment are created Clickable, matching
                        // what the ClickedSegment setter does.
                        if (pas == ClickedSegment)
                            ph.Clickable = true;
                        Handles.Add(ph);
                    }
                    if (bs != null)
                    {
                        ph = new PointHandle(pf, bs, PointHandle.HandleType.BezierControl1);
                        if (pas == ClickedSegment)
                            ph.Clickable = true;
                        Handles.Add(ph);
                        ph = new PointHandle(pf, bs, PointHandle.HandleType.BezierControl2);
                        if (pas == ClickedSegment)
                            ph.Clickable = true;
                        Handles.Add(ph);
                        ph = new PointHandle(pf, bs, PointHandle.HandleType.Classic);
                        if (pas == ClickedSegment)
                            ph.Clickable = true;
                        Handles.Add(ph);
                    }
                    if (qbs != null)
                    {
                        ph = new PointHandle(pf, qbs, PointHandle.HandleType.QuadraticControl);
                        if (pas == ClickedSegment)
                            ph.Clickable = true;
                        Handles.Add(ph);
                        ph = new PointHandle(pf, qbs, PointHandle.HandleType.Classic);
                        if (pas == ClickedSegment)
                            ph.Clickable = true;
                        Handles.Add(ph);
                    }
                    if (arcs != null)
                    {
                        ph = new PointHandle(pf, arcs, PointHandle.HandleType.Classic);
                        if (pas == ClickedSegment)
                            ph.Clickable = true;
                        Handles.Add(ph);
                    }
                }
            }

            // IsClosed is set before ComputeList runs over the finished list.
            Handles.IsClosed = IsClosed;
            this.Handles.ComputeList();
            // Flags are restored by position only when the handle count is unchanged. After a
            // point is added or removed the counts differ and all selection is dropped. With an
            // equal count but a different layout, flags land on whatever handle now has that
            // position.
            if (previouslySelected.Count > 0 && previouslySelected.Count == Handles.HandleList.Count)
            {
                for (int i = 0; i < previouslySelected.Count; i++)
                {
                    Handles.HandleList[i].Handle.IsSelected = previouslySelected[i];
                    Handles.HandleList[i].Handle.ForceDrawingControls = mustDraw[i];
                }
            }
        }

        /// <summary>
        /// Commits an edit. It saves positions (handle index, segment index within the figure,
        /// figure index), because the write-back and CalcHandles replace the objects that handles
        /// and clicked fields point to. It may turn the dragged segment into a line, then writes
        /// the geometry to the source element, rebuilds the handles, and re-resolves every saved
        /// position against the new objects. It is called on left-button-up and after a delete.
        /// </summary>
        void TheBigUpdate()
        {
            #region "Variables Vitales pr resetter les Handles"
            Int32 indSegFig = -1;
            Int32 indLastClickedSeg = -1;
            Int32 indClickedSeg = -1;
            Int32 indLinkSource = -1;
            Int32 indlast = Handles.FindHandle(ClickedHandle);
            #endregion 

            // Cas ou le fond est cliqué
            PathFigure pf = ClickedSegmentFigure;
            if (pf == null)
                pf = this.PathGeometry.Figures[0];

            #region Obtention des vitales (suite)
            if (ClickedSegment != null)
            {
                indClickedSeg = PathFigureHelper.FindSegment(pf, ClickedSegment);
            }
            if (ClickedHandle != null)
                if (ClickedHandle.LinkSource != null)
                    indLinkSource = Handles.FindHandle(ClickedHandle.LinkSource);
            if (LastClickedSegment != null)
            {
                indLastClickedSeg = PathFigureHelper.FindSegment(pf, LastClickedSegment);
            }
            // The figure is found by reference and kept as an index, which is used after the
            // geometry is rebuilt.
            if (ClickedSegmentFigure != null) // Obtention de l'index de ClickedSegmentFigure pour pouvoir recalculer les objets
                for (Int32 i = 0; i < this.PathGeometry.Figures.Count; i++)
                    if (ClickedSegmentFigure == this.PathGeometry.Figures[i])
                        indSegFig = i;
            #endregion

            #region Change segment if the handle modified is a bezier segment and handle moved to the start point

            if (ClickedHandle != null)
            {
                // A non-null result replaces the segment. Every saved index is then reset so that
                // no handle, link or segment is restored against the changed layout.
                PathSegment ps = PathSegmentHelper.ChangeToLine(ClickedHandle.Handle.Segment, lastStart, 4);
                if (ps != null)
                {
                    PathFigureHelper.ChangeSegment(ClickedHandle.Handle.Figure, ClickedHandle.Handle.Segment, ps);
                    indClickedSeg = indLastClickedSeg = indLinkSource = indlast = -1;
                    LastHandle = ClickedHandle = null;
                }
            }
            #endregion

            ClickedHandle = null;
            // Update segment geometry
            if (SourcePath != null)
            {
                // The entity's Position is the centre of the new bounds, mapped from this tool's
                // coordinates into the entity's parent. Its Width and Height follow the bounds.
                // The working copy is then cloned again from the entity, so it holds whatever
                // UpdateGeometry produced.
                SourcePath.Position = TransformToVisual(SourcePath.Parent as Visual).Transform(RectHelper.Center(PathGeometry.Bounds));
                SourcePath.Width = PathGeometry.Bounds.Width;
                SourcePath.Height = PathGeometry.Bounds.Height;
                SourcePath.PathGeometry = PathGeometry;
                SourcePath.UpdateGeometry();
                PathGeometry = SourcePath.PathGeometry.Clone();
            }
            if (SourceSWSPath != null)
            {
                // An explicit Width or Height grows by the change in bounds size. Example: Width
                // 100, old Data width 80, new width 90 gives Width 110. A NaN (auto) size is left
                // alone.
                if (!Double.IsNaN(SourceSWSPath.Width))
                    SourceSWSPath.Width += PathGeometry.Bounds.Width - SourceSWSPath.Data.Bounds.Width;
                if (!Double.IsNaN(SourceSWSPath.Height))
                    SourceSWSPath.Height += PathGeometry.Bounds.Height - SourceSWSPath.Data.Bounds.Height;
                // The bounds offset moves into Canvas.Left and Top, and the geometry is translated
                // back by it so the bounds start at (0,0). Example: dragging a point 5 left of the
                // bounds gives Bounds.X=-5, so Left drops by 5 and the geometry shifts right by 5.
                SourceSWSPath.SetValue(Canvas.LeftProperty, (double)AdornedElement.GetValue(Canvas.LeftProperty) + PathGeometry.Bounds.X);
                SourceSWSPath.SetValue(Canvas.TopProperty, (double)AdornedElement.GetValue(Canvas.TopProperty) + PathGeometry.Bounds.Y);
                Geometry geom = PathGeometry.Clone();
                geom.Transform = new TranslateTransform(-PathGeometry.Bounds.X, -PathGeometry.Bounds.Y);
                PathGeometry = new PathGeometry();
                PathGeometry.AddGeometry(geom);
                // Data gets a clone, so the shape and the working copy never share the same
                // geometry object.
                SourceSWSPath.Data = PathGeometry.Clone();
            }
            // The handle list is rebuilt here. If the count matches, the selection flags carry
            // over by position.
            CalcHandles();
            // A saved index is used only if it is still inside the rebuilt list, which may be
            // shorter than the old one.
            if (indlast != -1 && indlast < Handles.HandleList.Count)
                LastHandle = Handles.HandleList[indlast];
            if (indLinkSource != -1 && indLinkSource < Handles.HandleList.Count)
                Handles.HandleList[indLinkSource].LinkHandles();
            if (LastHandle != null)
                LastHandle.LinkHandles();
            // These positions are from before the rebuild. They are applied to whatever handles
            // now have those positions, within bounds.
            foreach (Int32 i in ClickedSegmentHandlesIndexes)
            {
                if (i < Handles.HandleList.Count)
                    Handles.HandleList[i].Handle.Clickable = true;
            }
            if (indSegFig != -1)
            {
                ClickedSegmentFigure = PathGeometry.Figures[indSegFig];
            }
            // The setter appends, so the list is cleared first. The highlight geometry and
            // lastStart are then rebuilt from the re-resolved segment and its start point.
            if (indClickedSeg != -1)
            {
                ClickedSegmentHandlesIndexes.Clear();
                ClickedSegment = PathFigureHelper.FindSegment(ClickedSegmentFigure, indClickedSeg);
                Point sp = PathSegmentHelper.GetStartPoint(ClickedSegmentFigure, ClickedSegment);
                ClickedSegmentGeometry = PathSegmentHelper.CreateGeometry(ClickedSegment, sp);
                lastStart = sp;
            }
            if (indLastClickedSeg != -1 && indLastClickedSeg < Handles.HandleList.Count)
                LastClickedSegment = PathFigureHelper.FindSegment(ClickedSegmentFigure, indLastClickedSeg);
        }

        /// <summary>
        /// Searches within dist of mousePos for the nearest point on the working geometry. It sets
        /// _bThereIsClosest, the figure and segment indexes, and ClosestPointOnPath. The point is
        /// stored even when nothing was found.
        /// </summary>
        void FindClosest(Point mousePos, double dist)
        {
            Point p;
            _bThereIsClosest = PathGeometryHelper.FindClosest(PathGeometry, mousePos, dist, out p, out _closestFigureIndex, out _closestIndex, 0.01, true);
            ClosestPointOnPath = p;
        }

        /// <summary>
        /// Builds a new geometry that keeps only segments whose endpoint handle is not selected.
        /// Each kept segment is cloned and draws from the end of the previous kept one. Example:
        /// for start A and lines to B and C with only B selected, AB is dropped and the figure
        /// becomes A then a line to C. A selected figure start handle moves the figure's start to
        /// the last kept end point, or, if no segment is kept yet, to the end of the current
        /// segment when another segment follows it.
        /// </summary>
        void DeleteSelectedPoints()
        {
            PathGeometry pg = new PathGeometry();
            foreach (PathFigure pf in PathGeometry.Figures)
            {
                PathFigure pathF = new PathFigure();
                pathF.StartPoint = pf.StartPoint;
                Point? lastPointOfMainSegment = null;
                foreach (PathSegment ps in pf.Segments)
                {
                    // Handles are matched to segments by reference, so this must run while the
                    // handle list still describes the current PathGeometry.
                    foreach (PathHandle ph in Handles.HandleList)
                    {
                        if (ph.Handle.Segment == ps)
                        {
                            if (!ph.Handle.IsSelected && !ph.Handle.IsControl)
                            {
                                pathF.Segments.Add(ps.Clone());
                                lastPointOfMainSegment = ps.LastPoint();
                            }
                        }
                        else if (ph.Handle.Segment == null && ph.Handle.IsSelected && ph.Handle.Figure == pf)
                        {
                            if (lastPointOfMainSegment == null)
                            {
                                PathSegment nextSegment = PathFigureHelper.FindSegmentAfter(pf, ps);
                                if (nextSegment != null)
                                    pathF.StartPoint = ps.LastPoint();
                            }
                            else
                            {
                                pathF.StartPoint = (Point)lastPointOfMainSegment;
                            }
                        }
                    }
                }
                // Every figure is added, even one left with no segments.
                pg.Figures.Add(pathF);
            }

            // All clicked references point into the discarded geometry and are cleared. Clearing
            // Handles as well leaves CalcHandles nothing to restore, so the commit starts with no
            // selection.
            PathGeometry = pg;
            Handles.Clear();
            ClickedFigure = null;
            ClickedHandle = null;
            ClickedSegment = null;
            LastClickedSegment = null;
            LastHandle = null;
            ClickedSegmentFigure = null;
            ClickedSegmentGeometry = null;
            ClickedSegmentHandlesIndexes.Clear();
            TheBigUpdate();
        }

        #endregion

        #region Mouse and keyboard handlers

        /// <summary>
        /// The mouse is captured so the move and button-up events of the drag reach the tool even
        /// outside the element.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            CaptureMouse();
            e.Handled = true;
            _is_selection_started = false;
            ClickedFigure = null;
            ClickedSegment = null;
            ClickedHandle = null;
            Boolean figure = true;

            Focus();

            // A double click deactivates the tool through ToolManager instead of editing.
            if (e.ClickCount == 2)
            {
                ToolManager.Current.ActiveTool = null;
                return;
            }

            Point mousePos = e.GetPosition(AdornedElement);
            // Ctrl-click acts on the point FindClosest found during the last move. Over a handle
            // it deletes that point. Otherwise it splits the segment at ClosestPointOnPath: lines
            // and cubics are split, a quadratic is first turned into a cubic, and an arc is left
            // unchanged.
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                #region Ctrl Key => Add a point somewhere
                if (_bThereIsClosest && _closestIndex != -1)
                {
                    // The hovered handle becomes the only selection, together with its linked
                    // handles, and DeleteSelectedPoints removes it and commits.
                    if (HandleUnderMouse != null)
                    {
                        Handles.UnselectAll();
                        HandleUnderMouse.Handle.IsSelected = true;
                        HandleUnderMouse.LinkHandles();
                        DeleteSelectedPoints();
                        return;
                    }
                    PathSegment segment1 = PathFigureHelper.FindSegment(PathGeometry.Figures[_closestFigureIndex], _closestIndex),
                                segment2 = PathFigureHelper.FindSegmentAfter(PathGeometry.Figures[_closestFigureIndex], segment1);
                    if (segment1 != null)
                    {
                        LineSegment ls = segment1 as LineSegment;
                        BezierSegment bs = segment1 as BezierSegment;
                        QuadraticBezierSegment qbs = segment1 as QuadraticBezierSegment;
                        ArcSegment arcs = segment1 as ArcSegment;
                        // p2 and p1 hold the cubic's first and second control points and p3 the
                        // end point. For a line or arc all three are the end point, and a
                        // quadratic's control is copied to both p1 and p2.
                        Point p1 = new Point(), p2 = new Point(), p3 = new Point();
                        Point start = PathSegmentHelper.GetStartPoint(PathGeometry.Figures[_closestFigureIndex], segment1);
                        if (ls != null)
                        {
                            Point temp = ls.Point;
                            p3 = temp;
                            p2 = temp;
                            p1 = temp;
                        }
                        if (arcs != null)
                        {
                            Point temp = arcs.Point;
                            p3 = temp;
                            p2 = temp;
                            p1 = temp;
                        }
                        if (bs != null)
                        {
                            p2 = bs.Point1;
                            p1 = bs.Point2;
                            p3 = bs.Point3;
                        }
                        if (qbs != null)
                        {
                            p2 = p1 = qbs.Point1;
                            p3 = qbs.Point2;
                        }
                        // The quadratic is replaced in the figure by an equivalent cubic, so the
                        // split below only has to handle lines and cubics.
                        if (_bThereIsClosest && qbs != null)
                        {
                            double newx1, newy1, newx2, newy2, newx3, newy3;
                            MathHelper.BezierQuadraticToCubic(start.X, start.Y, qbs.Point1.X, qbs.Point1.Y, p3.X, p3.Y, out newx1, out newy1, out newx2, out newy2, out newx3, out newy3);
                            p2 = new Point(newx1, newy1);
                            p1 = new Point(newx2, newy2);
                            bs = new BezierSegment(p2, p1, p3, segment1.IsStroked);
                            PathFigureHelper.ChangeSegment(PathGeometry.Figures[_closestFigureIndex], segment1, bs);
                        }
                        // Les 2 nouveaux segments nécessaires pour la segmentation
                        // U est le pourcentage de développement d'une courbe (U = 0 veut dire u = debut, U = 1 veut dire u = fin)
                        #region "Ceux utilisés pour les bezier"
                        Double b1x1 = 0, b1y1 = 0, b1x2 = 0, b1y2 = 0, b1x3 = 0, b1y3 = 0, b2x1 = 0, b2y1 = 0, b2x2 = 0, b2y2 = 0, b2x3 = 0, b2y3 = 0;
                        #endregion
                        #region "Ceux utilisés pr coupé les lignes"
                        double U = 0;
                        #endregion

                        #region "LineSegment"
                        // The line is shortened to end at the clicked point, and a new line to its
                        // old end is inserted with ls as the reference segment. Example:
                        // (0,0)→(10,0) clicked at (4,0) becomes (0,0)→(4,0)→(10,0). Handles are
                        // rebuilt on button-up by TheBigUpdate.
                        if (ls != null)
                        {
                            Point temp = ls.Point;
                            ls.Point = new Point(ClosestPointOnPath.X, ClosestPointOnPath.Y);
                            LineSegment newSeg = new LineSegment(temp, ls.IsStroked);
                            PathFigureHelper.InsertSegment(PathGeometry.Figures[_closestFigureIndex], newSeg, ls);
                            InvalidateVisual();
                            return;
                        }
                        #endregion
                        #region "BezierSegment"
                        else if (bs != null)
                        {
                            // U is the curve parameter of the clicked point. If it cannot be
                            // found, the split is skipped and the click falls through to normal
                            // handle hit testing.
                            if (PathSegmentHelper.GetFractionAt(bs, start, ClosestPointOnPath, 1, 1E-3, out U))
                            {
                                // The left part ends at the split point, and the right part runs
                                // from there to the original end p3. The left part replaces bs,
                                // and the right part is inserted with it as the reference segment.
                                MathHelper.BezierGetLeftPart(U, start.X, start.Y, p3.X, p3.Y, p2.X, p2.Y, p1.X, p1.Y, out b1x1, out b1y1, out b1x2, out b1y2, out b1x3, out b1y3);
                                Point newEnd = new Point(b1x3,b1y3);
                                PathSegment srcSeg = new BezierSegment(new Point(b1x1, b1y1), new Point(b1x2, b1y2), newEnd, segment1.IsStroked);                                
                                MathHelper.BezierGetRightPart(U, start.X, start.Y, p3.X, p3.Y, p2.X, p2.Y, p1.X, p1.Y, out b2x1, out b2y1, out b2x2, out b2y2, out b2x3, out b2y3);                                
                                PathSegment newSeg = new BezierSegment(new Point(b2x2, b2y2), new Point(b2x1, b2y1), p3, bs.IsStroked);
                                PathFigureHelper.ChangeSegment(PathGeometry.Figures[_closestFigureIndex], bs, srcSeg);
                                PathFigureHelper.InsertSegment(PathGeometry.Figures[_closestFigureIndex], newSeg, srcSeg);
                                
                                // Clicked state is cleared because the old segment is gone.
                                // Handles follow on button-up.
                                _bThereIsClosest = false;
                                ClickedSegmentGeometry = null;
                                ClickedSegment = LastClickedSegment = null;
                                ClickedHandle = LastHandle = null;
                                InvalidateVisual();
                                return;
                            }
                        }
                        #endregion
                        else
                            return;
                    }
                }
                #endregion
            }

            // Vérifie si un Handle est cliqué
            ClickedHandle = Handles.GetClickedHandle(mousePos);

            // Clicking an unselected handle makes it the only selection and links it. Clicking an
            // already selected handle keeps the whole selection so it can be dragged as a group.
            if (ClickedHandle != null)
            {
                ClickedFigure = null;
                if (!ClickedHandle.Handle.IsSelected)
                {
                    for (int h = 0; h < Handles.HandleList.Count; h++)
                        Handles.HandleList[h].Handle.IsSelected = false;
                    ClickedHandle.Handle.IsSelected = true;
                    ClickedHandle.Handle.ForceDrawingControls = true;
                    ClickedHandle.LinkHandles();
                }
                // On a closed path, clicking a figure's start handle switches to that figure's
                // last handle in the list. Example: with handles [S0, A, B, S1, C], where the
                // first three belong to figure 0, clicking S0 moves the scan from index 0 to stop
                // at 3, so ClickedHandle becomes B.
                if (IsClosed)
                {
                    // Fin du tracé fermé
                    if (ClickedHandle.Handle.TypeOfHandle == PointHandle.HandleType.StartFigurePoint)
                    {
                        Int32 tempHandleIndex = 0;
                        // Détermine l'index dans la liste des handle du 1er handle de la figure cliquée
                        while (ClickedHandle.Handle.Figure != Handles.HandleList[tempHandleIndex].Handle.Figure)
                            tempHandleIndex++;
                        // Gère le cas ou on a un fin tracé sur la dernière figure de la géometrie
                        Int32 lowIndex = tempHandleIndex;
                        while (lowIndex < Handles.HandleList.Count && Handles.HandleList[tempHandleIndex].Handle.Figure == Handles.HandleList[lowIndex].Handle.Figure)
                            lowIndex++;
                        ClickedHandle = Handles.HandleList[lowIndex - 1];
                        ClickedFigure = ClickedHandle.Handle.Figure;
                    }
                }
                ClickedSegmentGeometry = null;
                // For a point handle, links are rebuilt. When it is selected, each selected handle
                // is linked and its linked handles are selected too, so a group drag carries them
                // along.
                if (!ClickedHandle.Handle.IsControl)
                {
                    Handles.ResetLinks();
                    ClickedHandle.LinkHandles();
                    if (ClickedHandle.Handle.IsSelected)
                    {
                        for (int j = 0; j < Handles.HandleList.Count; j++)
                        {
                            if (Handles.HandleList[j].Handle.IsSelected)
                            {
                                Handles.HandleList[j].LinkHandles();
                                for (int i = 0; i < Handles.HandleList[j].Links.Count; i++)
                                    Handles.HandleList[j].Links[i].Handle.IsSelected = true;
                            }
                        }
                    }
                    LastClickedSegment = null;
                }

                // Alt on a line's endpoint handle replaces the line with a cubic whose controls
                // start at the line's start and at the mouse. A following segment, of any type,
                // becomes a cubic from the shared point. The line's handle position becomes
                // control1, so after CalcHandles position +1 is control2 and +2 is the endpoint.
                // Example: index 3 gives control2 at 4, which becomes the dragged handle, and
                // endpoint 5 is put in tangent mode.
                if (Keyboard.IsKeyDown(Key.LeftAlt))
                {
                    if (ClickedHandle != null)
                    {
                        PathFigure pf = ClickedHandle.Handle.Figure;
                        LineSegment ls = ClickedHandle.Handle.Segment as LineSegment;
                        if (ls != null)
                        {
                            // Création d'un segment de bezier à la place du segment de ligne si la touche de raccourci est appuyée
                            Int32 handleIndex = Handles.FindHandle(ClickedHandle);
                            Point start = PathSegmentHelper.GetStartPoint(pf, ls);
                            PathSegment newSeg = new BezierSegment(start, mousePos, ls.Point, ls.IsStroked);
                            PathSegment segAfter = PathFigureHelper.FindSegmentAfter(pf, ClickedHandle.Handle.Segment);
                            PathFigureHelper.ChangeSegment(pf, ClickedHandle.Handle.Segment, newSeg);

                            if (segAfter != null)
                            {
                                Point end = PathSegmentHelper.GetLastPoint(segAfter);
                                PathSegment segAfterSeg = new BezierSegment(ls.Point, end, end, segAfter.IsStroked);
                                PathFigureHelper.ChangeSegment(pf, segAfter, segAfterSeg);
                            }
                            _bCreationMode = true;
                            CalcHandles();
                            PathHandle ph = Handles.HandleList[handleIndex + 2];
                            ph.TangenteMode = true;
                            ph.LinkHandles();
                            ClickedHandle = Handles.HandleList[handleIndex + 1];
                            ClickedFigure = null;
                        }
                    }
                }
                else
                    _bCreationMode = false;
                LastHandle = ClickedHandle;
                InvalidateVisual();
            }
            else
            {
                // A click away from handles clears handle state and hit-tests segments in figure
                // order with a tolerance of 5. Each segment's start is the previous segment's end.
                // The first hit selects that segment and returns without calling the base handler.
                ClickedFigure = null;
                ClickedSegment = null;
                LastHandle = ClickedHandle = null;
                Handles.ResetLinks();
                if (this.PathGeometry != null)
                {
                    foreach (PathFigure psFw in this.PathGeometry.Figures)
                    {
                        Point start = psFw.StartPoint;
                        foreach (PathSegment ps in psFw.Segments)
                        {
                            if (PathSegmentHelper.Hit(ps, start, mousePos, 5))
                            {
                                ClickedSegmentHandlesIndexes.Clear();
                                ClickedSegment = ps;
                                ClickedSegmentGeometry = PathSegmentHelper.CreateGeometry(ClickedSegment, start);
                                LastClickedSegment = ClickedSegment;
                                ClickedSegmentFigure = psFw;
                                InvalidateVisual();
                                LastMousePos = mousePos;
                                Handles.UnselectAll();
                                return;
                            }
                            start = PathSegmentHelper.GetLastPoint(ps);
                        }
                    }

                    // Clic sur le fond ou les cotés (dans le cas d'une figure pas clickable par défaut)
                    if (ClickedSegment == null)
                    {
                        // Otherwise each figure is fill-tested on its own. The loop does not stop
                        // at a hit, so the last figure containing the point becomes ClickedFigure.
                        if (figure)
                        {
                            foreach (PathFigure psF in this.PathGeometry.Figures)
                            {
                                PathGeometry pg = new PathGeometry();
                                pg.Figures.Add(psF.Clone());
                                if (pg.FillContains(mousePos))
                                {
                                    ClickedFigure = psF;
                                    LastMousePos = mousePos;
                                    ClickedSegmentGeometry = null;
                                    LastClickedSegment = null;
                                    LastHandle = null;
                                }
                                pg = null;
                            }
                        }
                    }
                }
                else
                    return;
            }
            LastMousePos = mousePos;
            // A click on a figure or on empty space clears the handle selection. A clicked handle
            // that is selected keeps it.
            if (ClickedHandle != null || ClickedFigure != null)
            {
                if (ClickedHandle != null && !ClickedHandle.Handle.IsSelected)
                    Handles.UnselectAll();
                if (ClickedFigure != null)
                    Handles.UnselectAll();
            }
            else
            {
                Handles.UnselectAll();
            }

            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Right-button down starts a lasso with an empty selection. The lasso geometry is only
        /// created on the first right-drag move.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            Handles.UnselectAll();
            _is_selection_started = true;
            base.OnMouseRightButtonDown(e);
            e.Handled = true;
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(AdornedElement);
            PathHandle ht = HandleUnderMouse;
            // A repaint is requested only when the hovered handle changes, not on every move.
            HandleUnderMouse = Handles.GetClickedHandle(mousePos);
            if (ht != HandleUnderMouse)
                InvalidateVisual();
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Move all selection                                
                double diffX = mousePos.X - LastMousePos.X;
                double diffY = mousePos.Y - LastMousePos.Y;
                if (ClickedSegment != null)
                {
                    // Closure is checked before moving: the figure counts as closed only when its
                    // last segment ends exactly on its start point. This needs
                    // ClickedSegmentFigure to be the figure that holds ClickedSegment, and the two
                    // are always set together on a segment click.
                    bool isClosedFigure = PathSegmentHelper.GetLastPoint(ClickedSegmentFigure.Segments[ClickedSegmentFigure.Segments.Count - 1]) == ClickedSegmentFigure.StartPoint;
                    // Les handles suivent les MovePoints ms pas les figure, d'ou la nécessité de MovePoints
                    PathFigureHelper.MovePoints(ClickedSegmentFigure, ClickedSegment, diffX, diffY);
                    // After a segment is dragged, the closure of a figure whose end lay on its start
                    // is kept. Moving the first segment pulls the last segment's end onto the start
                    // point. Moving the last segment moves the start point to its end.
                    PathSegment ps = ClickedSegmentFigure.Segments[ClickedSegmentFigure.Segments.Count - 1];
                    if (isClosedFigure && ClickedSegment == ClickedSegmentFigure.Segments[0])
                    {
                        PathSegmentHelper.ChangeLastPoint(ps, ClickedSegmentFigure.StartPoint);
                    }
                    else if (isClosedFigure && ClickedSegment == ps)
                    {
                        ClickedSegmentFigure.StartPoint = PathSegmentHelper.GetLastPoint(ps);
                    }
                    // The highlight's start follows the drag, and lastStart is updated so
                    // TheBigUpdate's line check uses the segment's current start.
                    if (ClickedSegmentGeometry != null)
                    {
                        Point startPt = ClickedSegmentGeometry.Figures[0].StartPoint;
                        ClickedSegmentGeometry.Figures[0].StartPoint = new Point(startPt.X + diffX, startPt.Y + diffY);
                        lastStart = ClickedSegmentGeometry.Figures[0].StartPoint;
                    }
                    LastClickedSegment = ClickedSegment;
                }

                Double distX, distY;
                if (ClickedHandle != null)
                {
                    ClickedHandle.IsColinearOpposite(PathHandle.MirroringTolerance);
                    if (_bCreationMode)
                    {
                        ClickedHandle.ChangePoint(mousePos, true);
                    }

                    // A point handle is moved by the gap between the pointer and its centre, so it
                    // jumps under the pointer wherever it was grabbed.
                    if (ClickedHandle.Handle.IsControl == false)
                    {
                        ClickedFigure = null;
                        distX = mousePos.X - ClickedHandle.Handle.Center.X;
                        distY = mousePos.Y - ClickedHandle.Handle.Center.Y;

                        ClickedHandle.MovePoint(distX, distY);
                        // Check if clicked handle is the last handle of a fully closed figure
                        Point last = PathFigureHelper.LastPoint(ClickedHandle.Handle.Figure);
                        // If the moved handle sits exactly on the figure's last point, the
                        // figure's first handle in the list is moved too.
                        if ((ClickedHandle.Handle.Center.X == last.X) && (ClickedHandle.Handle.Center.Y == last.Y))
                        {
                            for (int i = 0; i < Handles.HandleList.Count; i++)
                                if (Handles.HandleList[i].Handle.Figure == ClickedHandle.Handle.Figure)
                                {
                                    // Move the first handle from this figure too !!!
                                    Handles.HandleList[i].MovePoint(distX, distY);
                                    break;
                                }
                        }
                    }
                    else if (ClickedHandle.LinkSource != null)
                    {
                        if (Keyboard.IsKeyDown(Key.LeftCtrl))
                        {
                            // Déplace le control sans changer de position
                            ClickedHandle.Handle.ChangePoint(mousePos);
                        }
                        else
                        {
                            Boolean ModifySum = Keyboard.IsKeyDown(Key.LeftShift);
                            if (ModifySum)
                            {
                                ClickedHandle.ChangePoint(mousePos, true);
                            }
                            else
                            {
                                ClickedHandle.CalcAndRotatePoint(mousePos, true);
                            }
                        }
                    }
                    else
                    {
                        ClickedHandle.ChangePoint(mousePos, false);
                    }
                    LastHandle = ClickedHandle;
                }

                // A clicked figure is translated as a whole by the delta since the last event.
                if (ClickedFigure != null)
                {
                    Vector v = mousePos - LastMousePos;
                    PathFigureHelper.MoveFigure(ClickedFigure, v.X, v.Y);
                }
                // When the dragged handle is a selected point, every selected handle is moved by
                // the delta since the last event.
                if (!_is_selecting)
                {
                    if (ClickedHandle != null)
                        if (ClickedHandle.Handle.IsSelected && !ClickedHandle.Handle.IsControl)
                        {
                            distX = mousePos.X - LastMousePos.X;
                            distY = mousePos.Y - LastMousePos.Y;
                            foreach (PathHandle ph in Handles.HandleList)
                                if (ph.Handle.IsSelected)
                                    ph.Handle.MovePoint(distX, distY);
                        }
                }
                InvalidateVisual();
            }
            // On the first right-drag move after right-down, the lasso is created with an empty
            // polyline. Later moves add the pointer position to it.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                if (_is_selecting) // Freehand selecting geometry
                {
                    if (SelectionGeometry != null)
                    {
                        PolyLineSegment line = SelectionGeometry.Figures[0].Segments[0] as PolyLineSegment;
                        line.Points.Add(mousePos);
                    }
                }
                if (_is_selection_started)
                {
                    if (SelectionGeometry == null)
                    {
                        _is_selecting = true;
                        _is_selection_started = false;
                        SelectionGeometry = new PathGeometry();
                        PathFigure pfigure = new PathFigure();
                        pfigure.StartPoint = mousePos;
                        PolyLineSegment pline = new PolyLineSegment();
                        pfigure.Segments.Add(pline);
                        SelectionGeometry.Figures.Add(pfigure);
                    }
                }
                
                InvalidateVisual();
            }
            else
            {
                // Holding Ctrl without a right-drag searches for the nearest path point within 5
                // units to drive the Ctrl preview. Releasing Ctrl clears the flag, so the preview
                // disappears.
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    FindClosest(mousePos, 5);
                    InvalidateVisual();
                }
                else
                    _bThereIsClosest = false;
            }

            // Stored last, so every delta in this handler is measured against the previous event.
            LastMousePos = mousePos;
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            _is_selecting = false;
            _is_selection_started = false;
            // Every left-button release commits through TheBigUpdate. The adorned element is
            // redrawn too, because its geometry was replaced.
            TheBigUpdate();
            LastMousePos = e.GetPosition(AdornedElement);
            AdornedElement.InvalidateVisual();
            InvalidateVisual();
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            _is_selecting = false;
            _is_selection_started = false;
            if (SelectionGeometry != null)
            {

                foreach (PathHandle ph in Handles.HandleList)
                {
                    // Every non-control handle whose centre lies inside the lasso's fill is
                    // selected. The selection was cleared at right-down, so this becomes the new
                    // selection.
                    if (!ph.Handle.IsControl && (SelectionGeometry.FillContains((ph.Handle.Center))))
                    {
                        ph.Handle.IsSelected = true;
                    }
                }
            }
            SelectionGeometry = null;
            InvalidateVisual();
            e.Handled = true;
            base.OnMouseRightButtonUp(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape calls Finish and returns without passing the key to the base handler. Delete
            // removes the selected points and commits the result.
            if (e.Key == Key.Escape)
            {
                Finish();
                return;
            }
            if (e.Key == Key.Delete)
            {
                DeleteSelectedPoints();
            }
            base.OnKeyDown(e);
        }

        #endregion

    }
}
