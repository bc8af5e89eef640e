/*
 * Marker attribute that inherits the base plugin metadata unchanged.
 */
using System.Windows;

namespace PelbeTro.Plugin
{
    public class MonitoringPluginAttribute : PluginAttribute
    {
    }
}
