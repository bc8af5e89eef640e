/*
 * Declares a module plugin contract with one untyped object-to-object Execute call.
 */
using PelbeTro.Plugin;
namespace PelbeTro.Print.Plugin
{
    public interface IModulePlugin
    {
        object Execute(object o);
    }
}
