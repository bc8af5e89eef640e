/*
 * Rotation wheel that sets the direction of a LinearGradientBrush. The angle lives in the
 * inherited _rotate transform. UpdateHandlePos places the wheel handle from that angle in pixel
 * space, and UpdateBrushGradients rotates a horizontal axis about the brush center (0.5,0.5) to
 * produce StartPoint and EndPoint. SetGradientPoints works the other way, taking the angle from an
 * existing brush's end point, and each mouse move re-applies the angle to the brush.
 */
namespace PelbeTro.Controls
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    public class LinearGradientControl : WheelControl
    {
        public static readonly DependencyProperty BrushProperty =
            DependencyProperty.Register(
                "Brush",
                typeof(Brush),
                typeof(LinearGradientControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        static LinearGradientControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LinearGradientControl), new FrameworkPropertyMetadata(typeof(LinearGradientControl)));
            
        }

        /// <summary>
        /// Unrotated axis in relative brush coordinates, from left-middle to right-middle; the
        /// angle is measured from it.
        /// </summary>
        protected Point _sourceStart = new Point(0, 0.5);
        protected Point _sourceEnd = new Point(1, 0.5);

        public LinearGradientControl()
        {
            
        }

        void BrushGradientOrientationControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateWheelGeometry();

            this.Loaded -= BrushGradientOrientationControl_Loaded;
        }
        /// <summary>
        /// After the base handling, the current angle is re-applied to the brush on each mouse
        /// move.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            UpdateBrushGradients();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        /// <summary>
        /// mousePos is not used. The handle sits at the right edge on the horizontal midline, inset
        /// by 22% of half the smaller side, and is then rotated about the pixel center. Example:
        /// 200×100 gives center (100,50), radius 11 and an unrotated handle at (189,50).
        /// </summary>
        protected override void UpdateHandlePos(Point mousePos)
        {
            Point center = new Point(ActualWidth * 0.5, ActualHeight * 0.5);
            double handleSpot = System.Math.Min(ActualHeight * 0.5, ActualWidth * 0.5);
            double radius = handleSpot * 0.22;
            _handlePos = new Point(ActualWidth - radius, ActualHeight * 0.5);
            _rotate.CenterX = center.X;
            _rotate.CenterY = center.Y;
            _handlePos = _rotate.Transform(_handlePos);
        }

        /// <summary>
        /// Only end is used: the angle, in degrees, is that of end minus (0.5,0.5) measured from
        /// the x axis. Example: end (0.5,1) gives direction (0,0.5) and angle 90, which
        /// UpdateBrushGradients maps back to EndPoint (0.5,1).
        /// </summary>
        public void SetGradientPoints(Point start, Point end)
        {
            Point endPoint = new Point(0.5, 0.5);
            Vector direction = end - endPoint;
            Vector xAxis = new Vector(1, 0);
            _rotate.Angle = Vector.AngleBetween(xAxis, direction);
        }

        public void UpdateBrushGradients()
        {
            // Cloned, so setting the center to the relative point (0.5,0.5) leaves the pixel
            // center used for the handle untouched.
            RotateTransform rotate = _rotate.Clone();

            Point center = new Point(0.5, 0.5);
            rotate.CenterX = center.X;
            rotate.CenterY = center.Y;

            // Other brush types are left unchanged; a linear brush is modified in place.
            LinearGradientBrush linear = Brush as LinearGradientBrush;
            if (linear != null)
            {
                linear.StartPoint = rotate.Transform(_sourceStart);
                linear.EndPoint = rotate.Transform(_sourceEnd);
            }
        }
    }
}
