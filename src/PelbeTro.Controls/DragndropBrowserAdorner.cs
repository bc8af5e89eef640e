using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Overlay laid over the main window while browser items are dragged over it: a shaded layer
    /// with a dashed frame that marks the window as a drop area. It takes no mouse input, so the
    /// drop still reaches the elements below.
    /// </summary>
    public class DragndropBrowserAdorner : Adorner
    {
        private static readonly Brush s_shade = CreateShade();
        private static readonly Pen s_frame = CreateFrame();

        public DragndropBrowserAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect bounds = new Rect(AdornedElement.RenderSize);
            drawingContext.DrawRectangle(s_shade, null, bounds);
            bounds.Inflate(-4, -4);
            if (bounds.Width > 0 && bounds.Height > 0)
                drawingContext.DrawRectangle(null, s_frame, bounds);
        }

        private static Brush CreateShade()
        {
            Brush brush = new SolidColorBrush(Color.FromArgb(64, 0, 0, 0));
            brush.Freeze();
            return brush;
        }

        private static Pen CreateFrame()
        {
            Pen pen = new Pen(Brushes.WhiteSmoke, 2) { DashStyle = DashStyles.Dash };
            pen.Freeze();
            return pen;
        }
    }
}
