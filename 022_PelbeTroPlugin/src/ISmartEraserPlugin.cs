namespace PelbeTro.Plugin
{
    /// <summary>
    /// The smart eraser: a bitmap effect on a selected area, whose rebuilt image replaces the
    /// photo's one.
    /// </summary>
    public interface ISmartEraserPlugin : IReplaceImagePlugin, IEntityInfoPlugin, INeedSelectionAdornerPlugin, IDpi
    {
    }
}
