using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using PelbeTro.Controls.Adorners;

namespace PelbeTro.Controls
{
    /// <summary>
    /// A list view whose selected items can be dragged out as an IList&lt;object&gt;. While they are
    /// dragged, the optional DragAdorner shows a picture of the item that was grabbed, and the
    /// cursor is HandCursor when one is set.
    /// </summary>
    public class DragListView : ListView
    {
        /// <summary>
        /// Cursor shown while items are dragged out of any DragListView; null keeps the system
        /// drag cursors.
        /// </summary>
        public static Cursor HandCursor { get; set; }

        public static readonly DependencyProperty ItemSizeProperty =
            DependencyProperty.Register("ItemSize", typeof(double), typeof(DragListView), new UIPropertyMetadata(100.0));

        public static readonly DependencyProperty IsDragDropEnabledProperty =
            DependencyProperty.Register("IsDragDropEnabled", typeof(bool), typeof(DragListView), new UIPropertyMetadata(true));

        private Point _dragStart;
        private bool _mouseDown;
        private ListViewItem _grabbedItem;

        static DragListView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DragListView), new FrameworkPropertyMetadata(typeof(DragListView)));
        }

        public DragListView()
        {
            SelectionMode = SelectionMode.Extended;
        }

        /// <summary>
        /// Size of an item tile; the items panel of the template binds to it.
        /// </summary>
        public double ItemSize
        {
            get { return (double)GetValue(ItemSizeProperty); }
            set { SetValue(ItemSizeProperty, value); }
        }

        /// <summary>
        /// When false, the items cannot be dragged out of the list.
        /// </summary>
        public bool IsDragDropEnabled
        {
            get { return (bool)GetValue(IsDragDropEnabledProperty); }
            set { SetValue(IsDragDropEnabledProperty, value); }
        }

        /// <summary>
        /// Adorner that shows the dragged item; its Child is set to a Canvas for the drag and cleared
        /// afterwards. The drop target moves and shows it.
        /// </summary>
        public DragAdorner DragAdorner { get; set; }

        /// <summary>
        /// Raised when selected items start being dragged out, and when that drag is over.
        /// </summary>
        public event RoutedEventHandler DragStarted;
        public event RoutedEventHandler DragEnded;

        /// <summary>
        /// Raised when an item is double-clicked.
        /// </summary>
        public event RoutedEventHandler ItemDoubleClick;

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (ItemDoubleClick != null && FindItem(e.OriginalSource as DependencyObject) != null)
                ItemDoubleClick(this, new RoutedEventArgs());
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            _dragStart = e.GetPosition(this);
            _grabbedItem = FindItem(e.OriginalSource as DependencyObject);
            _mouseDown = _grabbedItem != null;
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            _mouseDown = false;
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            if (!_mouseDown || !IsDragDropEnabled || e.LeftButton != MouseButtonState.Pressed)
                return;

            Vector moved = e.GetPosition(this) - _dragStart;
            if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            _mouseDown = false;

            if (SelectedItems.Count == 0)
                return;

            List<object> items = new List<object>();
            foreach (object item in SelectedItems)
                items.Add(item);

            DataObject data = new DataObject();
            data.SetData(typeof(IList<object>), items);

            if (DragAdorner != null && _grabbedItem != null)
            {
                Canvas canvas = new Canvas();
                Rectangle picture = new Rectangle()
                {
                    Width = _grabbedItem.ActualWidth,
                    Height = _grabbedItem.ActualHeight,
                    Fill = new VisualBrush(_grabbedItem),
                    Opacity = 0.7,
                    IsHitTestVisible = false
                };
                Canvas.SetLeft(picture, -picture.Width / 2);
                Canvas.SetTop(picture, -picture.Height / 2);
                canvas.Children.Add(picture);
                DragAdorner.Child = canvas;
            }

            GiveFeedback += DragListView_GiveFeedback;
            if (DragStarted != null)
                DragStarted(this, new RoutedEventArgs());
            try
            {
                DragDrop.DoDragDrop(this, data, DragDropEffects.Copy | DragDropEffects.Move);
            }
            finally
            {
                GiveFeedback -= DragListView_GiveFeedback;
                if (DragAdorner != null)
                {
                    DragAdorner.Child = null;
                    DragAdorner.Visibility = Visibility.Collapsed;
                }
                if (DragEnded != null)
                    DragEnded(this, new RoutedEventArgs());
            }
        }

        private void DragListView_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if (HandCursor != null && e.Effects != DragDropEffects.None)
            {
                Mouse.SetCursor(HandCursor);
                e.UseDefaultCursors = false;
                e.Handled = true;
            }
        }

        private ListViewItem FindItem(DependencyObject element)
        {
            while (element != null && !(element is ListViewItem))
            {
                if (element == this)
                    return null;
                element = (element is Visual) ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return element as ListViewItem;
        }
    }
}
