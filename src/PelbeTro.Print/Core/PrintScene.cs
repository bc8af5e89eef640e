using PelbeTro.Design;

namespace PelbeTro.Print.Core
{
    /// <summary>
    /// The scene the document manager builds for the sheet being edited: the fold panels of its
    /// elements laid side by side (fronts, then backs).
    /// </summary>
    public class PrintScene : Scene
    {
    }
}
