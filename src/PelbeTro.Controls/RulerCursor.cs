using System.Windows;
using System.Windows.Media;

namespace PelbeTro.Controls
{
    /// <summary>
    /// The thin marker a ruler draws at the mouse position.
    /// </summary>
    public class RulerCursor : FrameworkElement
    {
        public RulerCursor()
        {
            IsHitTestVisible = false;
        }

        /// <summary>Pixel position along the ruler.</summary>
        public double Position { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.Red, null, new Rect(RenderSize));
        }
    }
}
