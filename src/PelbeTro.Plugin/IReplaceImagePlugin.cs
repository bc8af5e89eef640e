namespace PelbeTro.Plugin
{
    /// <summary>
    /// Bitmap effect whose result replaces the photo's image instead of joining its effect list.
    /// The new pixels arrive through the last Progress event, at 100 percent.
    /// </summary>
    public interface IReplaceImagePlugin : IBitmapEffectPlugin
    {
    }
}
