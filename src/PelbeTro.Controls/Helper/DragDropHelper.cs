using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Helper
{
    /// <summary>
    /// Attached properties that make an ItemsControl a drop target for the items dragged out of the
    /// browser views (an IList&lt;object&gt; in the drag data): while IsDropTarget is true the
    /// control accepts them with DragDropEffect and adds the ones it does not hold yet to its
    /// ItemsSource (or to its Items when it has none).
    /// </summary>
    public static class DragDropHelper
    {
        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDropHelper), new UIPropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DragDropEffectProperty =
            DependencyProperty.RegisterAttached("DragDropEffect", typeof(DragDropEffects), typeof(DragDropHelper), new UIPropertyMetadata(DragDropEffects.Copy));

        public static bool GetIsDropTarget(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDropTargetProperty);
        }

        public static void SetIsDropTarget(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDropTargetProperty, value);
        }

        public static DragDropEffects GetDragDropEffect(DependencyObject obj)
        {
            return (DragDropEffects)obj.GetValue(DragDropEffectProperty);
        }

        public static void SetDragDropEffect(DependencyObject obj, DragDropEffects value)
        {
            obj.SetValue(DragDropEffectProperty, value);
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ItemsControl target = d as ItemsControl;
            if (target == null)
                return;

            if ((bool)e.NewValue)
            {
                target.AllowDrop = true;
                target.PreviewDragEnter += Target_DragOver;
                target.PreviewDragOver += Target_DragOver;
                target.PreviewDrop += Target_Drop;
            }
            else
            {
                target.PreviewDragEnter -= Target_DragOver;
                target.PreviewDragOver -= Target_DragOver;
                target.PreviewDrop -= Target_Drop;
            }
        }

        private static void Target_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetDataPresent(typeof(IList<object>)) ? GetDragDropEffect((DependencyObject)sender) : DragDropEffects.None;
            e.Handled = true;
        }

        private static void Target_Drop(object sender, DragEventArgs e)
        {
            ItemsControl target = (ItemsControl)sender;
            IList<object> items = e.Data.GetData(typeof(IList<object>)) as IList<object>;
            if (items == null)
                return;

            IList list = target.ItemsSource as IList;
            if (list == null && target.ItemsSource == null)
                list = target.Items;
            if (list == null || list.IsReadOnly)
                return;

            foreach (object item in items)
            {
                if (list.Contains(item))
                    continue;
                try
                {
                    list.Add(item);
                }
                catch (System.ArgumentException)
                {
                    // An item of a kind the list does not hold is left out.
                }
            }
            e.Effects = GetDragDropEffect(target);
            e.Handled = true;
        }
    }
}
