/*
 * Media categories with int values 0 to 5; NotSupported is last, at 5.
 */
namespace PelbeTro.Utilities 
{
    public enum MediaType : int
    {
        Image,
        Video,
        Audio,
        Text,
        XAML,
        NotSupported

    }
}
