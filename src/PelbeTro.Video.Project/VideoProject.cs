/*
 * Enumerations for a project's frame aspect ratio and its authoring targets, which are numbered
 * from one.
 */
namespace PelbeTro.Video.Project
{
    public enum AspectRatio
    {
        Aspect4x3,
        Aspect16x9
    };

    public enum AuthorCaps
    {
        AuthorCD = 1,
        AuthorDVD = 2,
        AuthorBluRay = 3,
        AuthorDivx = 4,
        AuthorFolderImage = 5,
        AuthorFileImage = 6
    }
}
