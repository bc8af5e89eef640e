using System.Windows;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Looks up a resource of the running application by key when it is needed, so a skin can
    /// supply it; null when there is none (or no application).
    /// </summary>
    public static class DynamicResourceLoader
    {
        public static object Load(string key)
        {
            return Application.Current != null ? Application.Current.TryFindResource(key) : null;
        }
    }
}
