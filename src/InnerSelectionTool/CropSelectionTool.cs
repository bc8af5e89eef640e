/*
 * Draws a crop rectangle over an adorned element and lets the user move it or drag its edges and
 * corners with the mouse, then hands the result back as the element's selection geometry. With no
 * mouse capture, hovering picks a ResizeMode and a cursor from where the pointer sits on or inside
 * the rectangle. A press captures the mouse, each move applies that mode to _selectedRect within
 * the adorner's size, and the release writes the rectangle to the adorned Entity. Parameters.Ratio
 * steers drags and reshapes the rectangle whenever the parameters object raises PropertyChanged,
 * and its IsDone and IsCanceled flags are checked when a new Parameters value arrives while the
 * tool is active.
 */
using PelbeTro.Design;
using PelbeTro.Utilities.Extensions;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;


namespace PelbeTro.Plugin.Plugins
{
    /// <summary>
    /// Adorner tool registered through the attribute's metadata; the crop state lives in
    /// _selectedRect, _startPoint and _resizeMode, all in the adorner's own coordinates.
    /// </summary>
    [InnerSelectionToolAttribute(Name = "CropSelectionToolName",
    Author = "John Sample",
    Category = "Selection",
    Version = "1.0.0.0",
    ToolTip = "CropSelectionToolToolTip",
    ZIndex = 0,
    Icon = "pathEditIcon")]
    public class CropSelectionTool : EditTool, IInnerSelectionToolPlugin, INotifyPropertyChanged
    {
        #region Property

        /// <summary>
        /// Every assignment goes through OnParametersChanged, which moves the PropertyChanged
        /// subscription from the old object to the new one so ratio edits reshape this tool's
        /// rectangle.
        /// </summary>
        [ArgumentAttribute(Name="Parameters",Category="SelectionParameters",ControlType="InnerSelectionToolControl",IsLarge=true)]
        public static readonly DependencyProperty ParametersProperty =
            DependencyProperty.Register("Parameters", typeof(InnerSelectionParameters), typeof(CropSelectionTool), new UIPropertyMetadata(new InnerSelectionParameters(),new PropertyChangedCallback(OnParametersChanged)));


        public InnerSelectionParameters Parameters
        {
            get { return (InnerSelectionParameters)GetValue(ParametersProperty); }
            set { SetValue(ParametersProperty, value); }
        }

        /// <summary>
        /// Bubbling routed event, raised from OnParametersChanged only while the tool is activated
        /// and the new value is not null.
        /// </summary>
        public static readonly RoutedEvent ParametersChangedEvent =
            EventManager.RegisterRoutedEvent("ParametersChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<InnerSelectionParameters>), typeof(CropSelectionTool));

        public event RoutedPropertyChangedEventHandler<InnerSelectionParameters> ParametersChanged
        {
            add { AddHandler(ParametersChangedEvent, value); }
            remove { RemoveHandler(ParametersChangedEvent, value); }
        }

        /// <summary>
        /// Static callback required by the dependency property system; it forwards to the instance
        /// overload so subclasses can override it.
        /// </summary>
        private static void OnParametersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CropSelectionTool selectTool = (CropSelectionTool)d;
            selectTool.OnParametersChanged((InnerSelectionParameters)e.OldValue, (InnerSelectionParameters)e.NewValue);
        }

        /// <summary>
        /// The handler swap runs even when the tool is inactive, so a later PropertyChanged still
        /// reaches UpdateSelectedRect. When active, IsDone and IsCanceled are both checked, so a
        /// value with both set runs Quit and then Cancel.
        /// </summary>
        protected virtual void OnParametersChanged(InnerSelectionParameters oldValue, InnerSelectionParameters newValue)
        {
            if(oldValue!=null)
                oldValue.PropertyChanged -= Parameters_PropertyChanged;
            if(newValue!=null)
                newValue.PropertyChanged += Parameters_PropertyChanged;
            if (IsActivated)
            {
                if (newValue == null)
                    return;
                RaiseEvent(new RoutedPropertyChangedEventArgs<InnerSelectionParameters>(oldValue, newValue, ParametersChangedEvent));
                if (newValue.IsDone)
                {
                    Quit();
                }
                if (newValue.IsCanceled)
                {
                    Cancel();
                }
            }
        }

        /// <summary>
        /// Any property change on the parameters, not only Ratio, reruns the ratio fit.
        /// </summary>
        void Parameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateSelectedRect();
        }

        void UpdateSelectedRect()
        {
            // A Ratio of -1 leaves the rectangle free; 0 is skipped as well, since the height step
            // divides by Ratio.
            if (Parameters.Ratio != -1 && Parameters.Ratio != 0)
            {
                Point center = _selectedRect.Center();
                // Keeps the same center and becomes the largest rectangle of the ratio inside the
                // old one. Example: 200 by 100 at ratio 2 stays 200 by 100, at ratio 1 becomes 100
                // by 100, and 100 by 200 at ratio 0.5 stays 100 by 200.
                _selectedRect.Width = System.Math.Min(_selectedRect.Width, _selectedRect.Height * Parameters.Ratio);
                _selectedRect.Height = _selectedRect.Width / Parameters.Ratio;
                _selectedRect.X = center.X - _selectedRect.Width / 2;
                _selectedRect.Y = center.Y - _selectedRect.Height / 2;
                InvalidateVisual();
            }
        }
        #endregion

        #region rect

        /// <summary>
        /// Crop rectangle in adorner coordinates; the constructor sets it, drags and
        /// UpdateSelectedRect change it, OnRender draws it, and the button release copies it out.
        /// </summary>
        Rect _selectedRect;

        /// <summary>
        /// Pointer position the current drag is measured from; after each change it is shifted by
        /// the distance the rectangle really moved.
        /// </summary>
        Point _startPoint;

        /// <summary>
        /// Chosen on hover while the mouse is not captured, then held for the whole drag.
        /// </summary>
        ResizeMode _resizeMode;

        #endregion

        public CropSelectionTool(UIElement adornedElement)
            : base(adornedElement)
        {
            // An own parameters object, so the ratio handler is attached and no other tool shares it.
            Parameters = new InnerSelectionParameters();
            // Starts from the element's full desired size and insets 10% per side; a 400 by 300
            // element gives rX 40 and rY 30, so the rectangle is (40, 30, 320, 240).
            _selectedRect = new Rect(adornedElement.DesiredSize);
            double rX = adornedElement.DesiredSize.Width * 10 / 100;
            double rY = adornedElement.DesiredSize.Height * 10 / 100;
            _selectedRect.X += rX;
            _selectedRect.Y += rY;
            _selectedRect.Width -= 2 * rX;
            _selectedRect.Height -= 2 * rY;
        }

        public static bool CanExecute()
        {
            return false;
        }

        #region IEditToolPlugin Members

        /// <summary>
        /// Specifies whether the tool writes in the Tool Bar.
        /// </summary>
        public bool IsToolBarEnabled
        {
            get
            {
                return false;
            }
            set
            {

            }
        }

        /// <summary>
        /// OnDeactivate.
        /// </summary>
        public override void OnDeactivate()
        {
            // The handler is detached first, so parameter changes after deactivation no longer
            // resize the rectangle.
            Parameters.PropertyChanged -= Parameters_PropertyChanged;
            base.OnDeactivate();
            // Finishes the edit through the base class before the activation flag is cleared.
            Quit();
            IsActivated = false;
        }

        public void Quit()
        {
            Finish();
        }

        private void Cancel()
        {
           
        }

        #endregion


        #region IInnerSelectionTool Members

        public event RoutedEventHandler SelectionDone;

        #endregion

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region mouse event

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // A double-click ends the tool at once and starts no drag.
            if (e.ClickCount == 2)
            {
                Quit();
                return;
            }
            _startPoint = e.GetPosition(this);
            // Capture routes later moves here even outside the adorner and switches OnMouseMove
            // into drag mode.
            CaptureMouse();
        }



        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point newPoint = e.GetPosition(this);

            if (Mouse.Captured == this)
            {
                Rect oldRect = _selectedRect;
                // Start minus current, so moving the mouse left or up gives positive components.
                Vector vectMove = _startPoint - newPoint;


                // With any ratio other than -1, a corner drag uses one shared magnitude on both
                // axes, with signs per corner. For TopLeft, a move of (10, 5) becomes (10, 10).
                if (Parameters.Ratio != -1)
                {
                    if (_resizeMode == ResizeMode.TopLeft ||
                        _resizeMode == ResizeMode.TopRight ||
                        _resizeMode == ResizeMode.BottomLeft ||
                        _resizeMode == ResizeMode.BottomRight)
                    {
                        if (_resizeMode == ResizeMode.TopLeft)
                        {vectMove.X = System.Math.Max(vectMove.X, vectMove.Y);vectMove.Y = vectMove.X;}
                        if (_resizeMode == ResizeMode.BottomRight)
                        {vectMove.Y = System.Math.Min(vectMove.X, vectMove.Y);vectMove.X = vectMove.Y;}
                        if (_resizeMode == ResizeMode.BottomLeft)
                        {vectMove.Y = System.Math.Min(-vectMove.X, vectMove.Y);vectMove.X = -vectMove.Y;}
                        if (_resizeMode == ResizeMode.TopRight)
                        {vectMove.X = System.Math.Min(vectMove.X, -vectMove.Y);vectMove.Y = -vectMove.X;}
                    }
                }
                double dX = 0;
                double dY = 0;
                if (_resizeMode == ResizeMode.Move)
                {

                    // New X is X - vectMove.X clamped to 0 through ActualWidth - Width, and dX is
                    // the distance actually moved. With X 50 and a move 80 to the left, X stops at
                    // 0 and dX is 50.
                    dX = _selectedRect.X - System.Math.Min(ActualWidth - _selectedRect.Width, System.Math.Max(0, _selectedRect.X - vectMove.X));
                    dY = _selectedRect.Y - System.Math.Min(ActualHeight - _selectedRect.Height, System.Math.Max(0, _selectedRect.Y - vectMove.Y));
                    _selectedRect.X -= dX;
                    _selectedRect.Y -= dY;
                }
                if (_resizeMode == ResizeMode.Left || _resizeMode == ResizeMode.TopLeft || _resizeMode == ResizeMode.BottomLeft)
                {
                    dX = _selectedRect.X - System.Math.Min(ActualWidth - _selectedRect.Width, System.Math.Max(0, _selectedRect.X - vectMove.X));
                    // Limits the left edge so the width never drops below zero; dX then holds the
                    // real width gain, which may be negative.
                    dX = System.Math.Max(0, _selectedRect.Width + dX) - _selectedRect.Width;
                    _selectedRect.X -= dX;  
                    _selectedRect.Width += dX;    
                }
                if (_resizeMode == ResizeMode.Right || _resizeMode == ResizeMode.TopRight || _resizeMode == ResizeMode.BottomRight)
                {
                    // New width is Width - vectMove.X clamped to 0 through ActualWidth - Left.
                    // With width 100, Left 50 and a move 30 to the right, dX is -30 and the width
                    // becomes 130.
                    dX = _selectedRect.Width - System.Math.Min(ActualWidth - _selectedRect.Left, System.Math.Max(0, _selectedRect.Width - vectMove.X));
            
                    _selectedRect.Width -= dX;
                }
                if (_resizeMode == ResizeMode.Top || _resizeMode == ResizeMode.TopLeft || _resizeMode == ResizeMode.TopRight)
                {
                    dY = _selectedRect.Y - System.Math.Min(ActualHeight - _selectedRect.Height, System.Math.Max(0, _selectedRect.Y - vectMove.Y));
                    // Same clamp as the left edge, applied to the top edge and height.
                    dY = System.Math.Max(0, _selectedRect.Height + dY) - _selectedRect.Height;
                    _selectedRect.Y -= dY;
                    _selectedRect.Height += dY; 
                }
                if (_resizeMode == ResizeMode.Bottom || _resizeMode == ResizeMode.BottomLeft || _resizeMode == ResizeMode.BottomRight)
                {
                    // Bottom-edge version of the right-edge clamp, bounded by ActualHeight - Top.
                    dY = _selectedRect.Height - System.Math.Min(ActualHeight - _selectedRect.Top, System.Math.Max(0, _selectedRect.Height - vectMove.Y));
                    _selectedRect.Height -= dY;
                }
                // Under a ratio, a resize that changed only one axis is undone. This covers
                // single-edge drags, which leave the other delta at zero, and corner drags blocked
                // on one side.
                if (_resizeMode != ResizeMode.Move && Parameters.Ratio != -1)
                {
                    if (dX == 0 || dY == 0)
                    {
                        _selectedRect = oldRect;
                        return;
                    }
                }
                if (!_selectedRect.Equals(oldRect))
                {
                    // Moves the start point by the real change, so motion lost to clamping carries
                    // into the next move.
                    _startPoint.X -= dX;
                    _startPoint.Y -= dY;
                    InvalidateVisual();
                }

            }
            else
            {

                RectangleGeometry rg = new RectangleGeometry(_selectedRect);
                double scale = GetScale();
                // The hover band around the outline is a stroke five units wide, times GetScale();
                // inside it, a 20-unit distance from each side decides which edges are grabbed.
                Pen pen = new Pen(Brushes.LightBlue, 5 * scale);
                if (rg.StrokeContains(pen, newPoint))
                {
                    bool left = System.Math.Abs(newPoint.X - _selectedRect.Left) < 20;
                    bool right = System.Math.Abs(newPoint.X - _selectedRect.Right) < 20;
                    bool top = System.Math.Abs(newPoint.Y - _selectedRect.Top) < 20;
                    bool bottom = System.Math.Abs(newPoint.Y - _selectedRect.Bottom) < 20;
                    if ((left && top) || (right && bottom))
                        Cursor = Cursors.SizeNWSE;
                    else if ((left && bottom) || (right && top))
                        Cursor = Cursors.SizeNESW;
                    else if (top || bottom)
                        Cursor = Cursors.SizeNS;
                    else if (left || right)
                        Cursor = Cursors.SizeWE;

                    // Corners are tested before single edges, so a point near two sides gets a
                    // corner mode.
                    if(left)
                        if (top)
                        {
                            _resizeMode = ResizeMode.TopLeft;
                            return;
                        }
                    if(left)
                        if (bottom)
                        {  _resizeMode = ResizeMode.BottomLeft; return; }
                    if(right)
                        if (top)
                        {
                            _resizeMode = ResizeMode.TopRight;return;
                        }
                    if (right)
                        if (bottom)
                        {
                            _resizeMode = ResizeMode.BottomRight; return;
                        }
                     if (top)
                    {_resizeMode = ResizeMode.Top;return;}
                     if (left)
                    {_resizeMode = ResizeMode.Left;return;}
                    if (right)
                    {_resizeMode = ResizeMode.Right;return;}
                    if (bottom)
                    {_resizeMode = ResizeMode.Bottom;return;}
                    
                }
                else
                {//SizeAll
                    // Inside the outline band the pointer grabs the whole rectangle; anywhere
                    // else, mode None makes later drags change nothing.
                    if (rg.FillContains(newPoint))
                    {
                        _resizeMode = ResizeMode.Move;
                        Cursor = Cursors.SizeAll;
                        return;
                    }
                    Cursor = Cursors.Arrow;
                    _resizeMode = ResizeMode.None;
                }
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (Mouse.Captured == this)
            {
                // The rectangle is handed over only after a drag, and only when it is non-empty
                // and differs from the element's full size.
                if (!_selectedRect.IsEmpty&&
                    !_selectedRect.Equals(new Rect(AdornedElement.DesiredSize)))
                {
                    (AdornedElement as Entity).SelectionGeometry = new RectangleGeometry(_selectedRect);
                }
            }
            // Runs on every release, captured or not, so the next move starts again in hover mode
            // with mode None.
            ReleaseMouseCapture();
            Cursor = Cursors.Arrow;
            _resizeMode = ResizeMode.None;
        }

        #endregion

        #region ResizeMode enum

        /// <summary>
        /// None means no handle is grabbed; the other values name the part of the rectangle a drag
        /// changes.
        /// </summary>
        private enum ResizeMode
        {
            None=0,
            Move=1,
            Left=2,
            TopLeft=3,
            Top=4,
            TopRight=5,
            Right=6,
            BottomRight=7,
            Bottom=8,
            BottomLeft=9,
        }
        #endregion

        #region render

        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            // Makes the adorner as large as the adorned element, so ActualWidth and ActualHeight
            // in the drag clamps match the element.
            return AdornedElement.DesiredSize;
        }



        protected override void OnRender(DrawingContext drawingContext)
        {
            double scale = GetScale();
            Pen penSelection = new Pen(Brushes.LightBlue, 2 * scale);
            Pen penMiddle = new Pen(Brushes.LightBlue, 1 * scale);

            // A transparent fill over the whole area makes the adorner hit-testable everywhere, so
            // it gets mouse events outside the crop rectangle too.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(new Size(ActualWidth, ActualHeight)));


            // The area outside the crop is the full rectangle minus _selectedRect; it is covered
            // with half-transparent white and skipped when empty, as when the crop fills the area.
            PathGeometry pg = Geometry.Combine(new RectangleGeometry(new Rect(new Size(ActualWidth, ActualHeight))), 
                                                new RectangleGeometry(_selectedRect), 
                                                GeometryCombineMode.Exclude, 
                                                null);
            if (pg != null && !pg.IsEmpty())
                drawingContext.DrawGeometry(new SolidColorBrush(Color.FromArgb(128, 255, 255, 255)), null, pg);
            drawingContext.DrawRectangle(null, penSelection, _selectedRect);
            // These four lines split the crop into thirds on each axis, one pen width thinner than
            // the outline.
            drawingContext.DrawLine(penMiddle, new Point(_selectedRect.Left, _selectedRect.Top + _selectedRect.Height / 3),
                                                     new Point(_selectedRect.Right, _selectedRect.Top + _selectedRect.Height / 3));
            drawingContext.DrawLine(penMiddle ,new Point(_selectedRect.Left, _selectedRect.Top + 2*_selectedRect.Height / 3),
                                                     new Point(_selectedRect.Right, _selectedRect.Top + 2*_selectedRect.Height / 3));
            drawingContext.DrawLine(penMiddle, new Point(_selectedRect.Left + _selectedRect.Width / 3, _selectedRect.Top),
                                                     new Point( _selectedRect.Left + _selectedRect.Width/3,_selectedRect.Bottom));
            drawingContext.DrawLine(penMiddle, new Point(_selectedRect.Left + 2 * _selectedRect.Width / 3, _selectedRect.Top),
                                                     new Point(_selectedRect.Left + 2 * _selectedRect.Width / 3, _selectedRect.Bottom));
        }

        #endregion
    }
}
