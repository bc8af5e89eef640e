using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

/*** 
 * 
 * This class limits user selection.
 * 
 * *
 */
public class LimitListBoxSelection
{
    /// <summary>
    /// Caps how many items a list box can have selected at once. DoLimit must be called after each
    /// selection change.
    /// </summary>
    int _maxCount;
    bool _suspendEvent;
    ListBox _list;

    public LimitListBoxSelection(ListBox lstBox, int maxCount)
    {
        _list = lstBox;
        _maxCount = maxCount;
        // Ctrl+A is bound to NotACommand so that select-all cannot bypass the cap.
        KeyBinding key = new KeyBinding(ApplicationCommands.NotACommand, Key.A, ModifierKeys.Control);
        _list.InputBindings.Add(key);
    }

    public void DoLimit()
    {
        // _suspendEvent ignores the re-entrant calls caused by deselecting items below.
        if (_list.SelectedItems.Count > _maxCount && !_suspendEvent)
        {
            List<object> itemsSelected = new List<object>();
            this._suspendEvent = true;

            //take the later seleted items
            for (int i = _maxCount; i <= _list.SelectedItems.Count - 1; i++)
            {
                // Items scrolled out of view may have no generated container, so the data items
                // are collected and deselected through SelectedItems.
                itemsSelected.Add(_list.SelectedItems[i]);
            }

            foreach (object item in itemsSelected)
            {
                _list.SelectedItems.Remove(item);
            }
            this._suspendEvent = false;
        }
    }
}
