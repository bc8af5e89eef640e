/*
 * Observable list of effects that re-raises each member's IsEnabledChanged as its own ItemChanged.
 * The effect is passed as sender and the event args are null. The handler is attached on insert
 * and detached on remove.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace PelbeTro.Photos {

  /// <summary>
  /// A collection of effect objects for doing the image manipulation.
  /// </summary>
  public class EffectCollection : ObservableCollection<Effect> {

    protected override void InsertItem(int index, Effect item) {
      base.InsertItem(index, item);
      item.IsEnabledChanged += new EventHandler(item_PropertyChanged);
    }

    void item_PropertyChanged(object sender, EventArgs e) {
      if (this.ItemChanged != null) ItemChanged(sender, null);
    }

    protected override void RemoveItem(int index) {
      // Removal works with a fresh delegate because delegates compare equal when they share the
      // same target and method.
      this[index].IsEnabledChanged -= new EventHandler(item_PropertyChanged);
      base.RemoveItem(index);
    }

    public event EventHandler ItemChanged;
  }

}
