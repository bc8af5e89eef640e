/*
 * Attribute for module plugins that carries ZIndex, tooltip, category id and icon metadata.
 */
using PelbeTro.Plugin;

namespace PelbeTro.Print.Plugin
{
    public class ModulePluginAttribute : PluginAttribute
    {
        public ModulePluginAttribute()
        {
        }

        public int ZIndex { get { return _zIndex; } set { _zIndex = value; } }
        public string ToolTip { get; set; }
        public string CategoryId { get; set; }
        public string Icon { get; set; }

        /// <summary>
        /// ZIndex starts at 10 unless the attribute sets it.
        /// </summary>
        private int _zIndex = 10;
    }
}
