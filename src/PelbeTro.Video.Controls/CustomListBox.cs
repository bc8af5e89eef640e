using System.Windows.Controls;
using System.Windows.Input;

namespace PelbeTro.Video.Controls
{
    /// <summary>
    /// List box of the timeline: several items can be selected, and a press on an item that is
    /// already selected keeps the selection, so all selected items can be dragged together.
    /// </summary>
    public class CustomListBox : ListBox
    {
        public CustomListBox()
        {
            SelectionMode = SelectionMode.Extended;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            ListBoxItem item = ContainerFromElement(this, e.OriginalSource as System.Windows.DependencyObject) as ListBoxItem;
            if (item != null && item.IsSelected && SelectedItems.Count > 1 && Keyboard.Modifiers == ModifierKeys.None)
            {
                // The press starts a drag of the whole selection instead of selecting this item only.
                Focus();
                e.Handled = true;
                return;
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }
    }
}
