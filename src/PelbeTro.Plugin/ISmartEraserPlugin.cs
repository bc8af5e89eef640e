namespace PelbeTro.Plugin
{
    /// <summary>
    /// The smart eraser: a bitmap effect on a selected area, whose rebuilt image replaces the
    /// photo's one. Its rebuild runs once, when the effect is applied, so a selection gets no preview.
    /// </summary>
    public interface ISmartEraserPlugin : IReplaceImagePlugin, IEntityInfoPlugin, INeedSelectionAdornerPlugin, IDpi, INotPreviewable
    {
    }
}
