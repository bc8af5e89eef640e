using Leadtools.Codecs;

namespace PelbeTro.Controls
{
    /// <summary>
    /// An image saving option panel that hands back the codecs it configured.
    /// </summary>
    public interface IContainsCodecs
    {
        RasterCodecs Codecs { get; set; }
    }
}
