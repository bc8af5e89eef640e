using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Draws the guide of each tick of a ruler across the adorned view: a line at
    /// tick.Position * Zoom + Offset + ScrollPos, vertical for a horizontal ruler and horizontal for
    /// a vertical one. The ruler keeps Ticks, Zoom, Offset and ScrollPos up to date. It takes no
    /// mouse input.
    /// </summary>
    public class RulersAdorner : Adorner
    {
        public static readonly DependencyProperty PaddingProperty =
            DependencyProperty.Register("Padding", typeof(Thickness), typeof(RulersAdorner),
            new FrameworkPropertyMetadata(new Thickness(), FrameworkPropertyMetadataOptions.AffectsRender));

        private List<Tick> _ticks = new List<Tick>();

        public RulersAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
            Zoom = 1.0;
        }

        /// <summary>Padding of the view around its content.</summary>
        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        public List<Tick> Ticks
        {
            get { return _ticks; }
            set { _ticks = value ?? new List<Tick>(); }
        }

        public Orientation Orientation { get; set; }

        public double Zoom { get; set; }

        public double Offset { get; set; }

        public double ScrollPos { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Size size = AdornedElement.RenderSize;
            Pen pen = new Pen(new SolidColorBrush(Color.FromArgb(200, 0, 160, 255)), 1);
            pen.Freeze();

            foreach (Tick tick in Ticks)
            {
                double pixel = System.Math.Round(tick.Position * Zoom + Offset + ScrollPos) + 0.5;
                if (Orientation == Orientation.Horizontal)
                    drawingContext.DrawLine(pen, new Point(pixel, 0), new Point(pixel, size.Height));
                else
                    drawingContext.DrawLine(pen, new Point(0, pixel), new Point(size.Width, pixel));
            }
        }
    }
}
