/*
 * Overlays a paper preview with draggable handles and six numeric boxes for editing the paper size
 * and the position and extent of one selected zone. Mouse drags and typed position or margin
 * values both go through MoveTo and SizeTo, which clamp the zone to the paper and write the zone's
 * Positions[0] and Element.Size. A zone's extent on one axis is element size times count plus
 * margin times (count − 1), and it is scaled into adorner coordinates by _unitConvertToIduFactor.
 * OnRender rebuilds the handle geometries and the zone rectangle that GetHandle hit-tests, so
 * hit-testing follows the last render. After each edit, a parent that is an AddPaperWindow is told
 * to UpdatePaper.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using PelbeTro.Controls;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Project;

namespace EditPaper.Adorners
{
    /// <summary>
    /// Adorner whose six EditBox children are its only visual children and are placed in
    /// ArrangeOverride around the adorned element.
    /// </summary>
    public class PaperAdorner : Adorner
    {
        /// <summary>
        /// Index into Paper.Zones of the zone being edited; because the default is 0, the paper
        /// needs at least one zone before the adorner is built.
        /// </summary>
        public static readonly DependencyProperty SelectedZoneProperty =
            DependencyProperty.Register(
                "SelectedZone", typeof(int), typeof(PaperAdorner),
                    new UIPropertyMetadata(0, OnSelectedZoneChanged));

        /// <summary>
        /// Bubbling event raised from OnSelectedZoneChanged with the old and new zone index.
        /// </summary>
        public static readonly RoutedEvent SelectedZoneChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedZoneChanged",
                    RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<int>), typeof(PaperAdorner));

        /// <summary>
        /// Owner passed to the constructor; it is only used when it is an AddPaperWindow, to
        /// request UpdatePaper after edits.
        /// </summary>
        private object _parent;
        /// <summary>
        /// Screen scale used by the last ArrangeOverride; OnRender compares against it to know when
        /// the boxes must be re-arranged.
        /// </summary>
        private double _scale;
        /// <summary>
        /// While true, editBox_ValueChanged ignores box changes, so that programmatic refreshes of
        /// the boxes are not treated as user edits.
        /// </summary>
        private bool _locked;
        /// <summary>
        /// Anchor of the current drag in adorner coordinates; it advances by the movement actually
        /// applied, not by the raw mouse movement.
        /// </summary>
        private Point _oldPoint;
        /// <summary>
        /// Boxes by index: 0 paper width, 1 paper height, 2 zone top, 3 space below the zone, 4
        /// zone left, 5 space right of the zone.
        /// </summary>
        EditBox[] _editBoxes = new EditBox[6];
        /// <summary>
        /// Multiplied onto paper-unit values to get adorner coordinates; _unitConvertFromIduFactor
        /// goes the other way.
        /// </summary>
        private double _unitConvertToIduFactor;
        private double _unitConvertFromIduFactor;
        /// <summary>
        /// Bounds of the selected zone in adorner coordinates, rebuilt in OnRender; a hit inside it
        /// selects handle 0, which moves the zone.
        /// </summary>
        private Rect _handleRect = new Rect();
        /// <summary>
        /// Top, bottom, left and right edge geometries, in that order, from the last OnRender;
        /// GetHandle maps list index i to handle i + 1.
        /// </summary>
        private List<PathGeometry> _handlePaths = new List<PathGeometry>();
        /// <summary>
        /// Handle being dragged, or -1 when none; OnRender draws the element dimension while it is
        /// 1 to 4.
        /// </summary>
        private int _iHandle = -1;

        /// <summary>
        /// The adorned element must be a ContentPresenter whose Content is a Paper; members below
        /// dereference this result without a null check.
        /// </summary>
        private Paper Paper
        {
            get { return ((ContentPresenter)AdornedElement).Content as Paper; }
        }

        public int SelectedZone
        {
            get { return (int)GetValue(SelectedZoneProperty); }
            set { SetValue(SelectedZoneProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<int> SelectedZoneChanged
        {
            add { AddHandler(SelectedZoneChangedEvent, value); }
            remove { RemoveHandler(SelectedZoneChangedEvent, value); }
        }

        /// <summary>
        /// Static callback for the dependency property, forwarding to the instance overload.
        /// </summary>
        private static void OnSelectedZoneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PaperAdorner)d).OnSelectedZoneChanged((int)e.OldValue, (int)e.NewValue);
        }

        /// <summary>
        /// Raises the event first and then refreshes the position and margin boxes for the newly
        /// selected zone.
        /// </summary>
        protected virtual void OnSelectedZoneChanged(int oldValue, int newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<int>(oldValue, newValue, SelectedZoneChangedEvent));
            UpdateValues();
        }

        /// <summary>
        /// Creates and configures the six boxes from the current paper and selected zone, then
        /// caches both unit factors.
        /// </summary>
        public PaperAdorner(UIElement adornedElement, object parent)
            : base(adornedElement)
        {
            _parent = parent;
            for (int i = 0; i < _editBoxes.Length; i++)
            {
                _editBoxes[i] = new EditBox();
                _editBoxes[i].Height = 15;
                _editBoxes[i].Width = 60;
                _editBoxes[i].Unit = Paper.Unit;
                _editBoxes[i].Digits = 2;
                _editBoxes[i].ValueChange = 0.01;
                // The size boxes (0 and 1) cannot go below 1, the position and margin boxes below
                // 0; all are capped at 100.
                _editBoxes[i].Minimum = (i > 1) ? 0 : 1; ;
                _editBoxes[i].Maximum = 100;
                _editBoxes[i].FontSize = 10;
                if (i == 0)
                {
                    _editBoxes[i].Value = Paper.Size.Width;
                }
                if (i == 1)
                {
                    _editBoxes[i].Value = Paper.Size.Height;
                }
                if (i == 2)
                {
                    _editBoxes[i].Value = Paper.Zones[SelectedZone].Positions[0].Y;
                }
                if (i == 3)
                {
                    // Space below the zone: paper height minus top minus extent. Example: height
                    // 100, top 10, element height 20, 3 rows, margin 5 give 100 − 10 − (60 + 10) =
                    // 20.
                    _editBoxes[i].Value = Paper.Size.Height - Paper.Zones[SelectedZone].Positions[0].Y - (Paper.Zones[SelectedZone].Element.Size.Height * Paper.Zones[SelectedZone].Rows.Count + Paper.Zones[SelectedZone].Rows.Margin * (Paper.Zones[SelectedZone].Rows.Count - 1));
                }
                if (i == 4)
                {
                    _editBoxes[i].Value = Paper.Zones[SelectedZone].Positions[0].X;
                }
                if (i == 5)
                {
                    // Space right of the zone, computed like box 3 but with widths and columns.
                    _editBoxes[i].Value = Paper.Size.Width - Paper.Zones[SelectedZone].Positions[0].X - (Paper.Zones[SelectedZone].Element.Size.Width * Paper.Zones[SelectedZone].Columns.Count + Paper.Zones[SelectedZone].Columns.Margin * (Paper.Zones[SelectedZone].Columns.Count - 1));
                }
                // The handler is attached only after Value has been set, so these initial values
                // do not trigger edits.
                _editBoxes[i].ValueChanged += new RoutedPropertyChangedEventHandler<double>(editBox_ValueChanged);
                // Registers the box as a visual child, matching VisualChildrenCount and
                // GetVisualChild.
                AddVisualChild(_editBoxes[i]);
            }
            // Both factors are computed once here from Paper.Unit, so they keep reflecting the
            // unit the paper had at construction.
            _unitConvertToIduFactor = Unit.Convert(Paper.Unit, "idu", "idu");
            _unitConvertFromIduFactor = Unit.Convert("idu", Paper.Unit, Paper.Unit);
        }

        /// <summary>
        /// Returns 1 to 4 for a hit on an edge geometry, 0 for a hit inside the zone rectangle, and
        /// -1 otherwise; edges are tested first, so they win where they overlap the zone.
        /// </summary>
        private int GetHandle(Point point)
        {
            for (int i = 0; i < _handlePaths.Count; i++)
            {
                if (_handlePaths[i].FillContains(point))
                {
                    return i + 1;
                }
            }
            if (_handleRect.Contains(point))
            {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Writes the current zone's top, bottom space, left and right space into boxes 2 to 5; the
        /// paper size boxes are left untouched.
        /// </summary>
        public void UpdateValues()
        {
            // Suppresses editBox_ValueChanged so these writes do not feed back into MoveTo or
            // SizeTo.
            _locked = true;
            _editBoxes[2].Value = Paper.Zones[SelectedZone].Positions[0].Y;
            _editBoxes[3].Value = (Paper.Size.Height - Paper.Zones[SelectedZone].Positions[0].Y - (Paper.Zones[SelectedZone].Element.Size.Height * Paper.Zones[SelectedZone].Rows.Count + Paper.Zones[SelectedZone].Rows.Margin * (Paper.Zones[SelectedZone].Rows.Count - 1)));
            _editBoxes[4].Value = Paper.Zones[SelectedZone].Positions[0].X;
            _editBoxes[5].Value = (Paper.Size.Width - Paper.Zones[SelectedZone].Positions[0].X - (Paper.Zones[SelectedZone].Element.Size.Width * Paper.Zones[SelectedZone].Columns.Count + Paper.Zones[SelectedZone].Columns.Margin * (Paper.Zones[SelectedZone].Columns.Count - 1)));
            _locked = false;
            this.InvalidateVisual();
        }

        private void editBox_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_locked)
            {
                if (sender == _editBoxes[0] || sender == _editBoxes[1])
                {
                    // Either size box replaces the whole paper size using both boxes' current
                    // values.
                    Paper.Size = new Size(_editBoxes[0].Value, _editBoxes[1].Value);
                }
                else if (sender == _editBoxes[2] || sender == _editBoxes[4])
                {
                    // Displacement from the stored position to the typed one, in adorner units; a
                    // positive component means the edge moved up or left, growing the zone.
                    Vector v = new Vector((Paper.Zones[SelectedZone].Positions[0].X - _editBoxes[4].Value) * _unitConvertToIduFactor, (Paper.Zones[SelectedZone].Positions[0].Y - _editBoxes[2].Value) * _unitConvertToIduFactor);
                    // Moving an edge down or right shrinks the zone first and then moves it by the
                    // size change actually applied, so the opposite edge stays put even when
                    // clamping cuts the change short.
                    if ((v.X < 0) || (v.Y < 0))
                    {
                        v = -SizeTo(v);
                        v = -MoveTo(v);
                    }
                    else
                    {
                        // Moving an edge up or left moves first, clamped at 0, and then grows by
                        // the distance actually moved; growing first could be cut by the paper
                        // boundary at the old position.
                        v = -MoveTo(-v);
                        v = SizeTo(v);
                    }
                    // Writes back the clamped position so the boxes show what was applied.
                    _editBoxes[2].Value = Paper.Zones[SelectedZone].Positions[0].Y;
                    _editBoxes[4].Value = Paper.Zones[SelectedZone].Positions[0].X;
                }
                else if (sender == _editBoxes[3] || sender == _editBoxes[5])
                {
                    // Change in space below and right of the zone: current space minus typed
                    // space, in adorner units. Example: current right space 20, typed 15 give +5,
                    // so the zone widens by 5 paper units.
                    Vector v = new Vector((Paper.Size.Width - Paper.Zones[SelectedZone].Positions[0].X - (Paper.Zones[SelectedZone].Element.Size.Width * Paper.Zones[SelectedZone].Columns.Count + Paper.Zones[SelectedZone].Columns.Margin * (Paper.Zones[SelectedZone].Columns.Count - 1) + _editBoxes[5].Value)) * _unitConvertToIduFactor, (Paper.Size.Height - Paper.Zones[SelectedZone].Positions[0].Y - (Paper.Zones[SelectedZone].Element.Size.Height * Paper.Zones[SelectedZone].Rows.Count + Paper.Zones[SelectedZone].Rows.Margin * (Paper.Zones[SelectedZone].Rows.Count - 1) + _editBoxes[3].Value)) * _unitConvertToIduFactor);
                    // Only the size changes; the top-left position stays fixed, and SizeTo clamps
                    // the extent to the paper.
                    this.SizeTo(v);
                    _editBoxes[5].Value = Paper.Size.Width - Paper.Zones[SelectedZone].Positions[0].X - (Paper.Zones[SelectedZone].Element.Size.Width * Paper.Zones[SelectedZone].Columns.Count + Paper.Zones[SelectedZone].Columns.Margin * (Paper.Zones[SelectedZone].Columns.Count - 1));
                    _editBoxes[3].Value = Paper.Size.Height - Paper.Zones[SelectedZone].Positions[0].Y - (Paper.Zones[SelectedZone].Element.Size.Height * Paper.Zones[SelectedZone].Rows.Count + Paper.Zones[SelectedZone].Rows.Margin * (Paper.Zones[SelectedZone].Rows.Count - 1));
                }
                // The parent is notified only after an accepted user edit, not during locked
                // refreshes.
                if ((_parent != null) && (_parent is AddPaperWindow))
                {
                    ((AddPaperWindow)_parent).UpdatePaper();
                }
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Moves the selected zone by v (adorner units) and returns the movement actually applied.
        /// Each axis is clamped between 0 and paper size minus zone extent. Example: X 10, extent
        /// 50, paper width 100, requested +50 paper units gives min(60, 50) = 50, so 40 is applied.
        /// </summary>
        private Vector MoveTo(Vector v)
        {
            // If the extent exceeds the paper, the upper bound is negative and Math.Max pins the
            // position at 0.
            double x = Math.Max(0, Math.Min(Paper.Zones[SelectedZone].Positions[0].X + v.X * _unitConvertFromIduFactor, Paper.Size.Width - (Paper.Zones[SelectedZone].Element.Size.Width * Paper.Zones[SelectedZone].Columns.Count + Paper.Zones[SelectedZone].Columns.Margin * (Paper.Zones[SelectedZone].Columns.Count - 1))));
            double y = Math.Max(0, Math.Min(Paper.Zones[SelectedZone].Positions[0].Y + v.Y * _unitConvertFromIduFactor, Paper.Size.Height - (Paper.Zones[SelectedZone].Element.Size.Height * Paper.Zones[SelectedZone].Rows.Count + Paper.Zones[SelectedZone].Rows.Margin * (Paper.Zones[SelectedZone].Rows.Count - 1))));
            // The applied displacement is converted back to adorner units so callers can advance
            // _oldPoint by it.
            v.X = (x - Paper.Zones[SelectedZone].Positions[0].X) * _unitConvertToIduFactor;
            v.Y = (y - Paper.Zones[SelectedZone].Positions[0].Y) * _unitConvertToIduFactor;

            Paper.Zones[SelectedZone].Positions[0] = new Point(x, y);

            return v;
        }

        /// <summary>
        /// Grows or shrinks the selected zone's extent by v (adorner units), keeping its position,
        /// and returns the extent change actually applied.
        /// </summary>
        private Vector SizeTo(Vector v)
        {
            // The extent cannot fall below the sum of the gaps, which keeps the element width at 0
            // or more. Example: 3 columns, margin 2, element 10 give extent 34; +6 paper units
            // gives 40.
            double x = Math.Max((Paper.Zones[SelectedZone].Columns.Margin * (Paper.Zones[SelectedZone].Columns.Count - 1)),
                    (Paper.Zones[SelectedZone].Element.Size.Width * Paper.Zones[SelectedZone].Columns.Count + Paper.Zones[SelectedZone].Columns.Margin * (Paper.Zones[SelectedZone].Columns.Count - 1)) + v.X * _unitConvertFromIduFactor);
            // The far edge is kept inside the paper by cutting the extent back to paper width
            // minus position.
            if (Paper.Zones[SelectedZone].Positions[0].X + x > Paper.Size.Width)
            {
                x = Paper.Size.Width - Paper.Zones[SelectedZone].Positions[0].X;
            }
            double y = Math.Max((Paper.Zones[SelectedZone].Rows.Margin * (Paper.Zones[SelectedZone].Rows.Count - 1)),
                    (Paper.Zones[SelectedZone].Element.Size.Height * Paper.Zones[SelectedZone].Rows.Count + Paper.Zones[SelectedZone].Rows.Margin * (Paper.Zones[SelectedZone].Rows.Count - 1)) + v.Y * _unitConvertFromIduFactor);
            if (Paper.Zones[SelectedZone].Positions[0].Y + y > Paper.Size.Height)
            {
                y = Paper.Size.Height - Paper.Zones[SelectedZone].Positions[0].Y;
            }
            // Applied change equals new extent minus old extent, expressed in adorner units.
            v.X = (x - (Paper.Zones[SelectedZone].Element.Size.Width * Paper.Zones[SelectedZone].Columns.Count) - Paper.Zones[SelectedZone].Columns.Margin * (Paper.Zones[SelectedZone].Columns.Count - 1)) * _unitConvertToIduFactor;
            v.Y = (y - (Paper.Zones[SelectedZone].Element.Size.Height * Paper.Zones[SelectedZone].Rows.Count) - Paper.Zones[SelectedZone].Rows.Margin * (Paper.Zones[SelectedZone].Rows.Count - 1)) * _unitConvertToIduFactor;

            // The margins stay fixed and the remaining extent is split evenly among the cells. In
            // the example above, (40 − 4) / 3 = 12.
            Paper.Zones[SelectedZone].Element.Size = new Size((x - Paper.Zones[SelectedZone].Columns.Margin * (Paper.Zones[SelectedZone].Columns.Count - 1)) / Paper.Zones[SelectedZone].Columns.Count,
                                 (y - Paper.Zones[SelectedZone].Rows.Margin * (Paper.Zones[SelectedZone].Rows.Count - 1)) / Paper.Zones[SelectedZone].Rows.Count);

            return v;
        }

        /// <summary>
        /// While dragging, it applies the handle's action. Otherwise it only sets the hover cursor
        /// for the handle under the pointer.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            Point p = e.GetPosition(this);

            if (this.IsMouseCaptured)
            {
                // Handle 0 moves the whole zone; adding only the applied movement to the anchor
                // stops clamped movement from accumulating against the mouse.
                if (_iHandle == 0)
                {
                    _oldPoint += this.MoveTo(p - _oldPoint);
                }
                else if ((_iHandle % 2) == 0)
                {
                    // Handles 2 (bottom) and 4 (right) change the extent along one axis with the
                    // top-left corner fixed.
                    Vector v = new Vector();
                    if (_iHandle == 2)
                    {
                        v = new Vector(0, p.Y - _oldPoint.Y);
                    }
                    if (_iHandle == 4)
                    {
                        v = new Vector(p.X - _oldPoint.X, 0);
                    }
                    _oldPoint += this.SizeTo(v);
                }
                else
                {
                    // Handles 1 (top) and 3 (left) move a leading edge; v is positive when
                    // dragging up or left, which grows the zone.
                    Vector v = new Vector();
                    if (_iHandle == 1)
                    {
                        v = new Vector(0, _oldPoint.Y - p.Y);
                    }
                    else if (_iHandle == 3)
                    {
                        v = new Vector(_oldPoint.X - p.X, 0);
                    }

                    // Same order rule as for boxes 2 and 4: shrink and then move, or move and then
                    // grow, so the trailing edge keeps its place under clamping.
                    if ((v.X < 0) || (v.Y < 0))
                    {
                        v = -SizeTo(v);
                        _oldPoint += MoveTo(v);
                    }
                    else
                    {
                        // Example: dragging left by 5 gives v.X 5; MoveTo(−5) returns −5, so v
                        // becomes 5; SizeTo grows by 5, and the anchor moves 5 to the left with
                        // the mouse.
                        v = -MoveTo(-v);
                        _oldPoint -= SizeTo(v);
                    }
                }
                // Refreshes boxes 2 to 5 under the lock so the drag does not trigger
                // editBox_ValueChanged.
                _locked = true;
                _editBoxes[2].Value = Paper.Zones[SelectedZone].Positions[0].Y;
                _editBoxes[4].Value = Paper.Zones[SelectedZone].Positions[0].X;
                _editBoxes[5].Value = (Paper.Size.Width - Paper.Zones[SelectedZone].Positions[0].X - (Paper.Zones[SelectedZone].Element.Size.Width * Paper.Zones[SelectedZone].Columns.Count + Paper.Zones[SelectedZone].Columns.Margin * (Paper.Zones[SelectedZone].Columns.Count - 1)));
                _editBoxes[3].Value = (Paper.Size.Height - Paper.Zones[SelectedZone].Positions[0].Y - (Paper.Zones[SelectedZone].Element.Size.Height * Paper.Zones[SelectedZone].Rows.Count + Paper.Zones[SelectedZone].Rows.Margin * (Paper.Zones[SelectedZone].Rows.Count - 1)));
                _locked = false;
                if ((_parent != null) && (_parent is AddPaperWindow))
                {
                    ((AddPaperWindow)_parent).UpdatePaper();
                }
                this.InvalidateVisual();
            }
            else
            {
                // Handles 1 and 2 are horizontal edges and get a vertical resize cursor; 3 and 4
                // are vertical edges and get a horizontal one.
                int iHandle = GetHandle(p);
                if (iHandle == 0)
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeAll;
                }
                else if ((iHandle == 1) || (iHandle == 2))
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeNS;
                }
                else if ((iHandle == 3) || (iHandle == 4))
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeWE;
                }
                else
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// A press on a handle or inside the zone starts a drag by capturing the mouse. Otherwise
        /// it selects another zone under the pointer, if any.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The press point becomes the drag anchor used by OnMouseMove.
            _oldPoint = e.GetPosition(this);

            _iHandle = GetHandle(_oldPoint);
            if (_iHandle >= 0)
            {
                this.CaptureMouse();
            }
            else
            {
                // Zones are tested from the last to the first, so a later zone takes precedence
                // where zones overlap; a press outside every zone changes nothing.
                for (int i = Paper.Zones.Count - 1; i >= 0; i--)
                {
                    if (i != SelectedZone)
                    {
                        // Zone bounds in adorner coordinates, using the same extent formula as the
                        // selected zone.
                        Rect cRect = new Rect(Paper.Zones[i].Positions[0].X * _unitConvertToIduFactor,
                                              Paper.Zones[i].Positions[0].Y * _unitConvertToIduFactor,
                                              Paper.Zones[i].Element.Size.Width * Paper.Zones[i].Columns.Count * _unitConvertToIduFactor + Paper.Zones[i].Columns.Margin * ((Paper.Zones[i].Columns.Count - 1) * _unitConvertToIduFactor),
                                              Paper.Zones[i].Element.Size.Height * Paper.Zones[i].Rows.Count * _unitConvertToIduFactor + Paper.Zones[i].Rows.Margin * ((Paper.Zones[i].Rows.Count - 1) * _unitConvertToIduFactor));
                        if (cRect.Contains(_oldPoint))
                        {
                            // Setting the property runs OnSelectedZoneChanged, which raises the
                            // event and refreshes the boxes.
                            SetValue(SelectedZoneProperty, i);
                            break;
                        }
                    }
                }
            }

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                // Resetting the handle before the redraw removes the dimension text that OnRender
                // draws during a drag.
                _iHandle = -1;
                this.ReleaseMouseCapture();
                this.InvalidateVisual();
            }

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Exactly the six edit boxes are the adorner's visual children.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return _editBoxes.Length; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index >= _editBoxes.Length)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return _editBoxes[index];
        }


        /// <summary>
        /// Measures each box with unlimited space so its DesiredSize is its natural size for
        /// ArrangeOverride.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size s = base.MeasureOverride(constraint);

            for (int i = 0; i < _editBoxes.Length; i++)
            {
                _editBoxes[i].Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            }
            return s;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Cached so OnRender can tell when the screen scale changed since the last arrange.
            double scale = VisualHelper.ScaleToScreen(this);
            _scale = scale;
            // Selected zone in adorner coordinates, used to align boxes 2 to 5 with its edges.
            Rect rect = new Rect(Paper.Zones[SelectedZone].Positions[0].X * _unitConvertToIduFactor,
                                 Paper.Zones[SelectedZone].Positions[0].Y * _unitConvertToIduFactor,
				(Paper.Zones[SelectedZone].Element.Size.Width * Paper.Zones[SelectedZone].Columns.Count + Paper.Zones[SelectedZone].Columns.Margin * (Paper.Zones[SelectedZone].Columns.Count - 1)) * _unitConvertToIduFactor,
				(Paper.Zones[SelectedZone].Element.Size.Height * Paper.Zones[SelectedZone].Rows.Count + Paper.Zones[SelectedZone].Rows.Margin * (Paper.Zones[SelectedZone].Rows.Count - 1)) * _unitConvertToIduFactor);

            for (int i = 0; i < _editBoxes.Length; i++)
            {
                // Boxes keep their unscaled layout size and are scaled by a render transform, so
                // the placement offsets below multiply sizes by scale themselves.
                TransformGroup g = new TransformGroup();
                g.Children.Add(new ScaleTransform(scale, scale));
                _editBoxes[i].RenderTransform = g;

                if (i == 0)
                {
                    // Width box: centred horizontally, 15 scaled units above the paper, on the
                    // width dimension line drawn in OnRender.
                    _editBoxes[i].Arrange(new Rect(new Point(finalSize.Width / 2 - (_editBoxes[i].DesiredSize.Width * scale) / 2, -15 * scale - (_editBoxes[i].DesiredSize.Height * scale) / 2), _editBoxes[i].DesiredSize));
                }
                if (i == 1)
                {
                    // Height box: 15 scaled units right of the paper, centred vertically on the
                    // height dimension line.
                    _editBoxes[i].Arrange(new Rect(new Point(finalSize.Width + 15 * scale - (_editBoxes[i].DesiredSize.Width * scale) / 2, finalSize.Height / 2 - (_editBoxes[i].DesiredSize.Height * scale) / 2), _editBoxes[i].DesiredSize));
                }
                if (i == 2)
                {
                    // Top box: left of the paper, with its bottom at the zone's top edge.
                    _editBoxes[i].Arrange(new Rect(new Point((-_editBoxes[i].DesiredSize.Width - 15) * scale, rect.Top - _editBoxes[i].DesiredSize.Height * scale), _editBoxes[i].DesiredSize));
                }
                if (i == 3)
                {
                    // Bottom-space box: left of the paper, with its top at the zone's bottom edge.
                    _editBoxes[i].Arrange(new Rect(new Point(-_editBoxes[i].DesiredSize.Width * scale - 15 * scale, rect.Bottom), _editBoxes[i].DesiredSize));
                }
                if (i == 4)
                {
                    // Left box: below the paper, ending at the zone's left edge.
                    _editBoxes[i].Arrange(new Rect(new Point(rect.Left - _editBoxes[i].DesiredSize.Width * scale, finalSize.Height + 15 * scale), _editBoxes[i].DesiredSize));
                } 
                if (i == 5)
                {
                    // Right-space box: below the paper, starting at the zone's right edge.
                    _editBoxes[i].Arrange(new Rect(new Point(rect.Right, finalSize.Height + 15 * scale), _editBoxes[i].DesiredSize));
                }
            }
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Draws the four edge handles and the paper dimension lines, and records the geometries
        /// that GetHandle tests.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            double scale = VisualHelper.ScaleToScreen(this);
            // A changed scale moves the boxes, so the arrange pass is invalidated to place them
            // again.
            if (scale != _scale)
            {
                this.InvalidateArrange();
            }
            // Handle and dimension offsets are 15 units scaled to the screen, matching the box
            // offsets in ArrangeOverride.
            double handleSize = 15 * scale;

            // Cleared before re-adding, so the list always holds exactly the four geometries from
            // this render.
            _handlePaths.Clear();

            // A transparent fill over the whole area makes the adorner receive mouse input
            // everywhere, not only on drawn strokes.
            drawingContext.DrawRectangle(System.Windows.Media.Brushes.Transparent, null, new Rect(this.RenderSize));

            // Top edge: a one-unit strip across the paper at the zone top, with a wedge to the
            // left of the paper as the grab area.
            PathGeometry geo = new PathGeometry();
            PathFigure fig = new PathFigure();
            double y = Paper.Zones[SelectedZone].Positions[0].Y * _unitConvertToIduFactor;
            fig.StartPoint = new Point(0, y + 1);
            fig.Segments.Add(new LineSegment(new Point(-handleSize, y - handleSize), true));
            fig.Segments.Add(new LineSegment(new Point(-handleSize, y), true));
            fig.Segments.Add(new LineSegment(new Point(this.RenderSize.Width - 1, y), true));
            fig.Segments.Add(new LineSegment(new Point(this.RenderSize.Width - 1, y + 1), true));
            fig.Segments.Add(new LineSegment(new Point(0, y + 1), true));
            geo.Figures.Add(fig);

            drawingContext.DrawGeometry(System.Windows.Media.Brushes.Black, new Pen(System.Windows.Media.Brushes.Gray, scale/2), geo);
            // The zone rectangle is built from the edges as they are drawn: top here, height after
            // the bottom edge.
            _handleRect.Y = y;
            _handlePaths.Add(geo);

            // Bottom edge at top plus extent, with its wedge pointing downward.
            geo = new PathGeometry();
            fig = new PathFigure();
            y += (Paper.Zones[SelectedZone].Element.Size.Height * Paper.Zones[SelectedZone].Rows.Count + Paper.Zones[SelectedZone].Rows.Margin * (Paper.Zones[SelectedZone].Rows.Count - 1)) * _unitConvertToIduFactor;
            fig.StartPoint = new Point(0, y + 1);
            fig.Segments.Add(new LineSegment(new Point(-handleSize, y + handleSize), true));
            fig.Segments.Add(new LineSegment(new Point(-handleSize, y), true));
            fig.Segments.Add(new LineSegment(new Point(this.RenderSize.Width - 1, y), true));
            fig.Segments.Add(new LineSegment(new Point(this.RenderSize.Width - 1, y + 1), true));
            fig.Segments.Add(new LineSegment(new Point(0, y + 1), true));
            geo.Figures.Add(fig);

            drawingContext.DrawGeometry(Brushes.Black, new Pen(Brushes.Gray, scale/2), geo);
            _handleRect.Height = y - _handleRect.Y;
            _handlePaths.Add(geo);

            // Left edge: a vertical strip at the zone left, with its wedge below the paper.
            geo = new PathGeometry();
            fig = new PathFigure();
            double x = Paper.Zones[SelectedZone].Positions[0].X * _unitConvertToIduFactor;
            fig.StartPoint = new Point(x + 1, this.RenderSize.Height);
            fig.Segments.Add(new LineSegment(new Point(x - handleSize, this.RenderSize.Height + handleSize), true));
            fig.Segments.Add(new LineSegment(new Point(x, this.RenderSize.Height + handleSize), true));
            fig.Segments.Add(new LineSegment(new Point(x, 1), true));
            fig.Segments.Add(new LineSegment(new Point(x + 1, 1), true));
            fig.Segments.Add(new LineSegment(new Point(x + 1, this.RenderSize.Height), true));
            geo.Figures.Add(fig);

            drawingContext.DrawGeometry(Brushes.Black, new Pen(Brushes.Gray, scale/2), geo);
            _handleRect.X = x;
            _handlePaths.Add(geo);

            geo = new PathGeometry();
            fig = new PathFigure();
            // Right edge at left plus extent; its wedge points down and to the right.
            x += (Paper.Zones[SelectedZone].Element.Size.Width * Paper.Zones[SelectedZone].Columns.Count + Paper.Zones[SelectedZone].Columns.Margin * (Paper.Zones[SelectedZone].Columns.Count - 1)) * _unitConvertToIduFactor;
            fig.StartPoint = new Point(x + 1, this.RenderSize.Height);
            fig.Segments.Add(new LineSegment(new Point(x + handleSize, this.RenderSize.Height + handleSize), true));
            fig.Segments.Add(new LineSegment(new Point(x, this.RenderSize.Height + handleSize), true));
            fig.Segments.Add(new LineSegment(new Point(x, 1), true));
            fig.Segments.Add(new LineSegment(new Point(x + 1, 1), true));
            fig.Segments.Add(new LineSegment(new Point(x + 1, this.RenderSize.Height), true));
            geo.Figures.Add(fig);

            drawingContext.DrawGeometry(Brushes.Black, new Pen(Brushes.Gray, scale / 2), geo);
            _handleRect.Width = x - _handleRect.X;
            _handlePaths.Add(geo);

            // Width dimension: end ticks at x 0 and the paper width, joined at the height of
            // handleSize above the paper.
            drawingContext.DrawLine(new Pen(Brushes.Black, scale), new Point(0, -3 * handleSize / 2), new Point(0, -handleSize / 2));
            drawingContext.DrawLine(new Pen(Brushes.Black, scale), new Point(0, -3 * handleSize / 2), new Point(0, -handleSize / 2));
            drawingContext.DrawLine(new Pen(Brushes.Black, scale), new Point(0, -handleSize), new Point(RenderSize.Width, -handleSize));
            drawingContext.DrawLine(new Pen(Brushes.Black, scale), new Point(RenderSize.Width, -3 * handleSize / 2), new Point(RenderSize.Width, -handleSize / 2));

            // Height dimension: end ticks at y 0 and the paper height, joined at handleSize right
            // of the paper.
            drawingContext.DrawLine(new Pen(Brushes.Black, scale), new Point(RenderSize.Width + 3 * handleSize / 2, 0), new Point(RenderSize.Width + handleSize / 2, 0));
            drawingContext.DrawLine(new Pen(Brushes.Black, scale), new Point(RenderSize.Width + handleSize, 0), new Point(RenderSize.Width + handleSize, RenderSize.Height));
            drawingContext.DrawLine(new Pen(Brushes.Black, scale), new Point(RenderSize.Width + 3 * handleSize / 2, RenderSize.Height), new Point(RenderSize.Width + handleSize / 2, RenderSize.Height));

            // During a drag on an edge handle, the affected element dimension is shown inside the
            // first cell.
            if (_iHandle >= 0)
            {
                if ((_iHandle == 1) || (_iHandle == 2))
                {
                    // The text size uses _scale from the last arrange; the value is formatted with
                    // two decimals in the current culture, followed by the paper unit.
                    var text = new FormattedText(Paper.Zones[SelectedZone].Element.Size.Height.ToString("0.00") + " " + Paper.Unit, CultureInfo.CurrentCulture, FlowDirection, new Typeface("Arial"), 10 * _scale, Brushes.Black);
                    text.TextAlignment = TextAlignment.Center;
                    var textPoint = new Point((_handleRect.X + Paper.Zones[SelectedZone].Element.Size.Width * _unitConvertToIduFactor / 2) + text.Width, (_handleRect.Y + Paper.Zones[SelectedZone].Element.Size.Height * _unitConvertToIduFactor / 2) - text.Height / 2);
                    drawingContext.DrawText(text, textPoint);
                    // Vertical line through the middle of the first cell, from the zone top down
                    // by one element height.
                    drawingContext.DrawLine(new Pen(Brushes.Black, scale), new Point(_handleRect.X + (Paper.Zones[SelectedZone].Element.Size.Width * _unitConvertToIduFactor) / 2, _handleRect.Top), new Point(_handleRect.X + (Paper.Zones[SelectedZone].Element.Size.Width * _unitConvertToIduFactor) / 2, _handleRect.Y + (Paper.Zones[SelectedZone].Element.Size.Height * _unitConvertToIduFactor)));
                }
                // Width drag: the element width is drawn above a horizontal line across the middle
                // of the first cell.
                if ((_iHandle == 3) || (_iHandle == 4))
                {
                    var text = new FormattedText(Paper.Zones[SelectedZone].Element.Size.Width.ToString("0.00") + " " + Paper.Unit, CultureInfo.CurrentCulture, FlowDirection, new Typeface("Arial"), 10 * _scale, Brushes.Black);
                    text.TextAlignment = TextAlignment.Center;
                    var textPoint = new Point((_handleRect.X + Paper.Zones[SelectedZone].Element.Size.Width * _unitConvertToIduFactor / 2), (_handleRect.Y + Paper.Zones[SelectedZone].Element.Size.Height * _unitConvertToIduFactor / 2) - text.Height);
                    drawingContext.DrawText(text, textPoint);
                    drawingContext.DrawLine(new Pen(Brushes.Black, scale), new Point(_handleRect.Left, _handleRect.Y + (Paper.Zones[SelectedZone].Element.Size.Height * _unitConvertToIduFactor) / 2), new Point(_handleRect.X + (Paper.Zones[SelectedZone].Element.Size.Width * _unitConvertToIduFactor), _handleRect.Y + (Paper.Zones[SelectedZone].Element.Size.Height * _unitConvertToIduFactor) / 2));
                }
            }
        }
    }
}
