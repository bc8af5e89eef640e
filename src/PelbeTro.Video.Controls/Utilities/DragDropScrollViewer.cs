using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelbeTro.Video.Controls.Utilities
{
    public delegate void DragAndScrollEventHandler(object sender, DragAndScrollEventArgs e);

    /// <summary>
    /// Raised by an element dragged inside a DragDropScrollViewer: Continue while it moves, Drop or
    /// Cancel when it ends.
    /// </summary>
    public class DragAndScrollEventArgs : RoutedEventArgs
    {
        public DragAndScrollAction Action { get; set; }
    }

    /// <summary>
    /// Scroll viewer that scrolls its content while an element inside it is dragged near one of its
    /// edges, so a drag can reach the part of the timeline that is out of view.
    /// </summary>
    public class DragDropScrollViewer : ScrollViewer
    {
        /// <summary>Distance from an edge, in pixels, within which a drag scrolls.</summary>
        private const double EdgeSize = 20;

        public static readonly RoutedEvent DragAndScrollEvent = EventManager.RegisterRoutedEvent("DragAndScroll",
            RoutingStrategy.Bubble, typeof(DragAndScrollEventHandler), typeof(DragDropScrollViewer));

        public DragDropScrollViewer()
        {
            AddHandler(DragAndScrollEvent, new DragAndScrollEventHandler(OnDragAndScroll));
            // Dragging data (not only thumbs) over the edges scrolls too.
            PreviewDragOver += (sender, e) => ScrollAt(e.GetPosition(this));
        }

        public event DragAndScrollEventHandler DragAndScroll
        {
            add { AddHandler(DragAndScrollEvent, value); }
            remove { RemoveHandler(DragAndScrollEvent, value); }
        }

        private void OnDragAndScroll(object sender, DragAndScrollEventArgs e)
        {
            if (e.Action == DragAndScrollAction.Continue)
                ScrollAt(Mouse.GetPosition(this));
        }

        private void ScrollAt(Point position)
        {
            if (position.X < EdgeSize)
                LineLeft();
            else if (position.X > ViewportWidth - EdgeSize)
                LineRight();

            if (position.Y < EdgeSize)
                LineUp();
            else if (position.Y > ViewportHeight - EdgeSize)
                LineDown();
        }
    }
}
