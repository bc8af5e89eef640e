/*
 * Ordered, indexable list of loaded assemblies, filled by PluginStore.FindPluginAssemblies.
 */
using System.Collections.ObjectModel;
using System.Reflection;

namespace PelbeTro.Plugin
{
    public class AssemblyCollection : Collection<Assembly>
    {
    }
}
