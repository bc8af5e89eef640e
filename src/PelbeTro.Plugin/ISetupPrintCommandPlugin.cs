/*
 * Has the same Execute shape as ICommandPlugin, but as a separate contract type.
 */
using System.Windows;

namespace PelbeTro.Plugin
{
    public interface ISetupPrintCommandPlugin : IPlugin
    {
        void Execute(object param);
    }
}
