/*
 * Plugin attribute holding button text, ZIndex, help link, tooltip, category and icon.
 */
namespace PelbeTro.Plugin
{
    public class EditPluginAttribute : PluginAttribute
    {
        public string ButtonName { get { return _buttonName; } set { _buttonName = value; } }
        /// <summary>
        /// EditToolHelper.Compare sorts edit tools by this value, lowest first. An unset value
        /// stays 10.
        /// </summary>
        public int ZIndex { get { return _zIndex; } set { _zIndex = value; } }
        public string HelpURL { get; set; }

        public string ToolTip { get; set; }

        public string Category
        {
            get;
            set;
        }
        
        public string Icon
        {
            get;
            set;
        }

        private string _buttonName = "Unnamed";
        private int _zIndex = 10;
    }
}
