/*
 * Chooses between solid and wireframe display of 3D content.
 */
namespace PelbeTro.Video.Controls.Tools3D
{
    public enum ViewMode { Solid, Wireframe };
}
