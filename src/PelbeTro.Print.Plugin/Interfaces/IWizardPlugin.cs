/*
 * Declares a wizard plugin contract with a single untyped object Execute method.
 */
using PelbeTro.Plugin;
namespace PelbeTro.Print.Plugin.Interfaces
{
    public interface IWizardPlugin
    {
        object Execute(object o);
    }
}
