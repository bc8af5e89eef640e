using System.Windows;

namespace PelbeTro.Design
{
    /// <summary>
    /// Looks up resources of the running application by key when they are needed, so a skin can
    /// supply them.
    /// </summary>
    public static class DynamicResourceLoader
    {
        /// <summary>
        /// The application resource with the key, or null when there is none (or no application).
        /// </summary>
        public static object Load(string key)
        {
            return Application.Current != null ? Application.Current.TryFindResource(key) : null;
        }
    }
}
