/*
 * Draws a translucent blue, dark-bordered rectangle for each tick of the base RulersAdorner. Each
 * rectangle spans the full render height and is centered on the tick's zoomed, offset and scrolled
 * position, and an optional TimeLineRuler sets its width and extra shift.
 */
using System.Windows;
using System.Windows.Media;

namespace PelbeTro.Controls.Adorners
{
    internal class TimeLineAdorner : RulersAdorner
    {
        TimeLineRuler _ruler = null;

        public TimeLineAdorner(UIElement adornerElement, TimeLineRuler ruler)
            : base(adornerElement)
        {
            _ruler = ruler;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Brush backgroundBrush = null;
            Pen borderPen = null;
            
            double tickSize = 1.0;

            if (_ruler != null)
            {
                drawingContext.PushTransform(new TranslateTransform(_ruler.Margin.Left + _ruler.Coeff * _ruler.Zoom / 20, 0));
                // With Coeff 10 and Zoom 2 the rectangles are 2 wide and shifted right by
                // Margin.Left plus 1, half their width; without a ruler they are 1 wide and
                // unshifted.
                tickSize = _ruler.Coeff * _ruler.Zoom / 10;
            }

            backgroundBrush = new SolidColorBrush(Color.FromArgb(128, 100, 100, 255));
            borderPen = new Pen(Brushes.DarkBlue, 1.0);	

            foreach (Tick tick in Ticks)
            {
                var point = tick.Position * Zoom + Offset + ScrollPos - tickSize / 2 ;

                drawingContext.DrawRectangle(backgroundBrush, borderPen, new Rect(point, 0, tickSize, RenderSize.Height));
            }

            // Pops only when a transform was pushed above, keeping the push and pop calls paired.
            if (_ruler != null)
                drawingContext.Pop();
        }
    }
}
