/*
 * Starts a copy drag from a list box of library image items. DoDragDrop collects the selected
 * items that have a generated container. If the mouse is over none of them, it falls back to the
 * single item under the mouse. The chosen items are packed into a file drop list and dragged, but
 * only when the mouse position differs from the one passed on the previous call that found data.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Collections.Specialized;
using Telranix.ContentBrowser.Extension.LibraryItems;

public class ListBoxDragDropHelper
{
     System.Windows.Controls.ListBox _list;
     System.Windows.Point _lastLButtonPosition;
    public ListBoxDragDropHelper(System.Windows.Controls.ListBox list)
    {
        _list = list;
    }
    public void DoDragDrop(System.Windows.Point mousePos)
    {
         bool dataExists = false;
        
         List<LibraryImageItem> dataList = new List<LibraryImageItem>();
         System.Windows.Controls.ItemContainerGenerator generator = _list.ItemContainerGenerator as System.Windows.Controls.ItemContainerGenerator;
         foreach (LibraryImageItem item in _list.SelectedItems)
         {
             System.Windows.Controls.ListBoxItem itemSelected = generator.ContainerFromItem(item) as System.Windows.Controls.ListBoxItem;
             // Selected items scrolled out of view have no container, so they are left out of the
             // drag.
             if (itemSelected != null)
             {
                 dataList.Add(item);
                 if (itemSelected.IsMouseOver)
                 {
                     dataExists = true;
                 }
             }
         }

         // When the press was not over a selected item, only the item under the mouse is dragged.
         // For example, pressing on an unselected row drags just that row.
         if (!dataExists)
         {
             dataList.Clear();
             foreach (LibraryImageItem item in _list.Items)
             {
                 System.Windows.Controls.ListBoxItem itemSelected = generator.ContainerFromItem(item) as System.Windows.Controls.ListBoxItem;
                 if (itemSelected != null && itemSelected.IsMouseOver)
                 {
                     dataList.Add(item);
                     dataExists = true;
                     break;
                 }
             }
         }

         if (dataExists == true)
         {
             DataObject dataObject = new DataObject();
             StringCollection strCol = new StringCollection();
             // The drop list starts with this fixed marker, then holds three entries per item:
             // content path, content index and name. A receiver therefore reads it in groups of
             // three after the first entry.
             strCol.Add("@@AEXLAXLocation");
             foreach (LibraryImageItem item in dataList)
             {
                 strCol.Add(item.ContentPath);
                 strCol.Add(item.ContentIndex.ToString());
                 strCol.Add(item.Name);
             }
             dataObject.SetFileDropList(strCol);

             // The position is stored after every call that found data, so repeated calls at the
             // same point start no second drag.
             if ((_lastLButtonPosition) != mousePos)
                 System.Windows.DragDrop.DoDragDrop(this._list, dataObject, System.Windows.DragDropEffects.Copy);
             _lastLButtonPosition = mousePos;
         }
    }
}
