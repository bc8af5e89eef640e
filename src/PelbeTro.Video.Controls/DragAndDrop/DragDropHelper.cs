using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using PelbeTro.Video.Project;

namespace PelbeTro.Video.Controls.DragAndDrop
{
    /// <summary>
    /// Makes an element a drag source for the timeline. A drag carries the dragged timeline objects
    /// twice: clones under formatData (what a drop inserts) and the originals under
    /// formatOriginalData (what a move removes). Items that are not timeline objects (browser
    /// items) go as an IList&lt;object&gt;, which the receiver turns into timeline objects.
    /// </summary>
    public static class DragDropHelper
    {
        public static readonly DataFormat formatData = DataFormats.GetDataFormat("PelbeTro.Video.TimelineObjects");
        public static readonly DataFormat formatOriginalData = DataFormats.GetDataFormat("PelbeTro.Video.OriginalTimelineObjects");

        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDropHelper), new UIPropertyMetadata(false, OnIsDragSourceChanged));

        private static Point? s_startPoint;

        public static bool GetIsDragSource(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDragSourceProperty, value);
        }

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement source = d as UIElement;
            if (source == null)
                return;

            source.RemoveHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(Source_PreviewMouseLeftButtonDown));
            source.PreviewMouseMove -= Source_PreviewMouseMove;
            if ((bool)e.NewValue)
            {
                // Also seen when the list keeps its selection for a drag (CustomListBox handles the press).
                source.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(Source_PreviewMouseLeftButtonDown), true);
                source.PreviewMouseMove += Source_PreviewMouseMove;
            }
        }

        private static void Source_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press on a thumb (resize, scroll bar) is not the start of a drag.
            s_startPoint = IsInThumb(e.OriginalSource as DependencyObject) ? (Point?)null : e.GetPosition(null);
        }

        private static void Source_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || s_startPoint == null)
                return;

            Vector moved = s_startPoint.Value - e.GetPosition(null);
            if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            s_startPoint = null;

            List<object> items = GetDraggedItems(sender as DependencyObject, e.OriginalSource as DependencyObject);
            if (items.Count == 0)
                return;

            DataObject data = new DataObject();
            List<TimelineObject> originals = items.OfType<TimelineObject>().ToList();
            if (originals.Count == items.Count)
            {
                data.SetData(formatData.Name, originals.Select(o => o.Clone()).ToList());
                data.SetData(formatOriginalData.Name, originals);
            }
            else
            {
                data.SetData(typeof(IList<object>), items);
            }

            // The source's own handler stays at the dragged position until the drop is done.
            e.Handled = true;
            DragDrop.DoDragDrop((DependencyObject)sender, data, DragDropEffects.Copy | DragDropEffects.Move);
        }

        /// <summary>
        /// The selected items of a list (the clicked one when it is not selected), or the timeline
        /// object an element shows.
        /// </summary>
        private static List<object> GetDraggedItems(DependencyObject source, DependencyObject clicked)
        {
            List<object> items = new List<object>();
            ListBox list = source as ListBox;
            if (list != null)
            {
                ListBoxItem container = ItemsControl.ContainerFromElement(list, clicked) as ListBoxItem;
                if (container == null)
                    return items;
                object item = list.ItemContainerGenerator.ItemFromContainer(container);
                if (list.SelectedItems.Contains(item))
                    items.AddRange(list.SelectedItems.Cast<object>());
                else
                    items.Add(item);
                return items;
            }

            FrameworkElement element = source as FrameworkElement;
            if (element != null && element.DataContext is TimelineObject)
                items.Add(element.DataContext);
            return items;
        }

        private static bool IsInThumb(DependencyObject element)
        {
            while (element != null)
            {
                if (element is Thumb || element is ScrollBar)
                    return true;
                element = (element is Visual) ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return false;
        }
    }
}
