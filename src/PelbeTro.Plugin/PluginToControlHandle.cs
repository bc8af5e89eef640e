/*
 * Handle specialized to a WPF UIElement, adding no members.
 */
using PelbeTro.Utilities.Handle;

namespace PelbeTro.Plugin
{
    public class PluginToControlHandle : Handle<System.Windows.UIElement>
    {
    }
}
