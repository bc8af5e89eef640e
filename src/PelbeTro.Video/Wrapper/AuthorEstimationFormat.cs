namespace PelbeTro.Video.Wrapper
{
    /// <summary>A disc format an authoring module estimates the output size for.</summary>
    public class AuthorEstimationFormat
    {
    }
}
