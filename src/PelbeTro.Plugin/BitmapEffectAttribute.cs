/*
 * Plugin attribute that adds category, subcategory and icon text to the base metadata.
 */
namespace PelbeTro.Plugin
{
    public class BitmapEffectAttribute : PluginAttribute
    {
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public string Icon { get; set; }
    }
}
