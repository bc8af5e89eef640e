/*
 * Contract for showing the configuration of a given timeline object.
 */
using PelbeTro.Video.Project;

namespace PelbeTro.Video.Controls.Edit
{
    public interface IShowConfiguration
    {
        void ShowConfig(TimelineObject child);
    }
}
