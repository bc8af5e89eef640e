/*
 * Undoable action that records each photo's effect list when it is constructed. Each Commit swaps
 * that record with the photo's current list, so repeated Commits alternate between the two states.
 * Every item must be a Photo.
 */
using System.Collections.Generic;

namespace PelbeTro.Photos {
  /// <summary>
  /// An undoable action for adding and removing effects from a photo.
  /// </summary>
  public class EffectAction : Utilities.UndoAction {
    List<EffectCollection> _effectCollections = new List<EffectCollection>();

    public EffectAction(object[] items)
      : this(items, "EffectAction") {
    }

    public EffectAction(object[] items, string name)
      : base(items, name) {
      // One snapshot per item, in item order; Commit pairs them with _items by index.
      _effectCollections = new List<EffectCollection>(items.Length);
      EffectCollection collection;
      foreach (Photo photo in items) {
        collection = new EffectCollection();
        foreach (Effect effect in photo.Effects) {
          collection.Add(effect);
        }
        _effectCollections.Add(collection);
      }
    }

    /// <summary>
    /// Never merges with an earlier action.
    /// </summary>
    public override bool CanMerge(Utilities.UndoAction previousAction) {
      return false;
    }

    /// <summary>
    /// Copies the current effects before clearing, restores the stored list, keeps the copy for the
    /// next Commit, and then makes the photo re-render its effects.
    /// </summary>
    public override void Commit() {
      int i = 0;
      EffectCollection undoCollection;
      foreach (Photo photo in _items) {
        undoCollection = new EffectCollection();
        foreach (Effect effect in photo.Effects) {
          undoCollection.Add(effect);
        }
        photo.Effects.Clear();
        foreach (Effect effect in _effectCollections[i]) {
          photo.Effects.Add(effect);
        }
        _effectCollections[i] = undoCollection;
        photo.InvalidateEffects();
        i++;
      }
    }
  }

}
