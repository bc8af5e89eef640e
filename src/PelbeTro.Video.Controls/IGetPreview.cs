/*
 * Exposes a VideoTimeline used as a preview by the implementer.
 */
using PelbeTro.Video.Core;

namespace PelbeTro.Video.Controls
{
    public interface IGetPreview
    {
        VideoTimeline Preview { get; }
    }
}
