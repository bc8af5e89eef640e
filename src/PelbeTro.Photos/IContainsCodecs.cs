using Leadtools.Codecs;

namespace PelbeTro.Controls.ImageSavingControl
{
    /// <summary>
    /// A format options panel of the image saving window: it edits the codecs it holds, and the
    /// window takes them back from it when the user accepts.
    /// </summary>
    public interface IContainsCodecs
    {
        RasterCodecs Codecs { get; }
    }
}
