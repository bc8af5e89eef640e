using System.Windows;

namespace PelbeTro.Photos {
  /// <summary>
  /// Undo action for an effect's IsEnabled flag. It is constructed with the value to apply next,
  /// and each Commit swaps that value with the current flag before invalidating the photo's
  /// effects. Merging checks only that the effect is the same, beyond the base check.
  /// </summary>
  public class EffectVisibilityChangedAction : Utilities.UndoAction {
    Photo _photo;
    Effect _effect;
    /// <summary>
    /// The IsEnabled value that the next Commit will apply.
    /// </summary>
    bool _value;

    public EffectVisibilityChangedAction(Photo photo, Effect effect, bool value)
      : this(photo, effect, value, "EffectVisibilityChanged") {
    }

    public EffectVisibilityChangedAction(Photo photo, Effect effect, bool value, string name)
      : base(new object[] { photo }, name) {
      _photo = photo;
      _effect = effect;
      _value = value;
    }

    public override bool CanMerge(Utilities.UndoAction previousAction) {
      if (base.CanMerge(previousAction)) {
        EffectVisibilityChangedAction action = (EffectVisibilityChangedAction)previousAction;
        if (_effect == action._effect) {
          return true;
        }
      }
      return false;
    }

    public override void Commit() {
      bool currentValue = _effect.IsEnabled;
      _effect.IsEnabled = _value;
      _value = currentValue;
      _photo.InvalidateEffects();
    }
  }

}
