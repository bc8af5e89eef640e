using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;

namespace PelbeTro.Photos {
  /// <summary>
  /// A collection of Photo objects that cleans up its photos when cleared.
  /// </summary>
  public class PhotoCollection : ObservableCollection<Photo> {
    protected override void ClearItems() {
      // Pending load work is cleared first, before the photos it may refer to are cleaned up.
      Photo.AsyncLoader.ClearWorkItem();
      foreach (Photo photo in Items) {
        // Bindings are removed before CleanUp so bound targets stop reading from a photo that has
        // been released.
        BindingOperations.ClearAllBindings(photo);
        photo.CleanUp();
      }
      base.ClearItems();
    }
  }
}
