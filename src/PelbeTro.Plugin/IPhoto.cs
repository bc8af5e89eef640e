namespace PelbeTro.Plugin
{
    /// <summary>
    /// A photo handed to IDesigner.AddPhotoAt; its pixel size gives the aspect ratio.
    /// </summary>
    public interface IPhoto
    {
        uint Width { get; }
        uint Height { get; }
    }
}
