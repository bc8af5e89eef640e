/*
 * Import contract that takes an untyped object and returns a bool.
 */
namespace PelbeTro.Plugin
{
    public interface IImportPlugin : IPlugin
    {
        bool Import(object o);
    }
}
