/*
 * Declares an empty public class that holds no fields or methods.
 */
namespace PelbeTro.Utilities {
    public class MP3TagWrapper {
    }
}
