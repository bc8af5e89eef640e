using PelbeTro.Design;

namespace PelbeTro.Project.Design.Entities
{
    /// <summary>
    /// An entity carrying a sound. It goes to the clipboard as a saved file rather than as XAML.
    /// </summary>
    public class SoundEffectEntity : Entity
    {
    }
}
