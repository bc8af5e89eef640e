using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Controls
{
    /// <summary>
    /// The row of a timeline beside a tree item: a canvas as wide as the timeline, Size time units
    /// of Coeff pixels each at the given Zoom. The timeline presenter binds these to its ruler.
    /// </summary>
    public class TimeLineContent : Canvas
    {
        public static readonly DependencyProperty SizeProperty =
            DependencyProperty.Register("Size", typeof(double), typeof(TimeLineContent),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty CoeffProperty =
            DependencyProperty.Register("Coeff", typeof(double), typeof(TimeLineContent),
            new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), typeof(TimeLineContent),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double Size
        {
            get { return (double)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        public double Coeff
        {
            get { return (double)GetValue(CoeffProperty); }
            set { SetValue(CoeffProperty, value); }
        }

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size desired = base.MeasureOverride(constraint);
            return new Size(System.Math.Max(desired.Width, Size * Coeff * Zoom), desired.Height);
        }
    }
}
