/*
 * Observable list of Animation items that raises change notifications on edits.
 */
using System.Collections.ObjectModel;

namespace PelbeTro.Project.Design.Animation
{
    public class AnimationCollection : ObservableCollection<Animation>
    {
    }
}
