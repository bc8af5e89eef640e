/*
 * Undo action for a change to one dependency property on an effect's plugin. The property is
 * stored as the single item and the old value in _value. Each Commit swaps _value with the
 * plugin's current value and invalidates the photo's effects. It merges with a previous action
 * when the base allows it and both actions target the same photo and effect.
 */
using System.Windows;

namespace PelbeTro.Photos {
  public class EffectPropertyChangedAction : Utilities.UndoAction {
    Photo _photo;
    Effect _effect;
    object _value;

    public EffectPropertyChangedAction(Photo photo, Effect effect, DependencyPropertyChangedEventArgs e)
      : this(photo, effect, e, "EffectPropertyChanged") {
    }

    public EffectPropertyChangedAction(Photo photo, Effect effect, DependencyPropertyChangedEventArgs e, string name)
      : base(new object[] { e.Property }, name) {
      _photo = photo;
      _effect = effect;
      _value = e.OldValue;
    }

    public override bool CanMerge(Utilities.UndoAction previousAction) {
      if (base.CanMerge(previousAction)) {
        EffectPropertyChangedAction action = (EffectPropertyChangedAction)previousAction;
        if (_photo == action._photo && _effect == action._effect) {
          return true;
        }
      }
      return false;
    }

    public override void Commit() {
      // The current value is read before the stored one is written, so the next Commit can restore
      // it.
      object currentValue = (_effect.Plugin as DependencyObject).GetValue(_items[0] as DependencyProperty);
      (_effect.Plugin as DependencyObject).SetValue(_items[0] as DependencyProperty, _value);
      _value = currentValue;
      _photo.InvalidateEffects();
    }
  }

}
