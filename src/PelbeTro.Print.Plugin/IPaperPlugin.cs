/*
 * Declares a paper plugin contract whose Execute takes and returns an untyped object.
 */
using PelbeTro.Plugin;
namespace PelbeTro.Print.Plugin
{
    public interface IPaperPlugin
    {
        object Execute(object o);
    }
}
