/*
 * Plugin attribute holding button text, stacking order, help link, tooltip, category, category id
 * and icon.
 */
namespace PelbeTro.Plugin
{
    public class CreatePluginAttribute : PluginAttribute
    {
        public string ButtonName { get { return _buttonName; } set { _buttonName = value; } }
        public int ZIndex { get { return _zIndex; } set { _zIndex = value; } }
        public string HelpURL { get; set; }
        public string ToolTip { get; set; }
        public string Category {
				get;
				set;
				}
        public string CategoryId
		  {
			get;
			set;
		}
		public string Icon
        {
        	get;
        	set;
        }

        private string _buttonName="Unnamed";
        /// <summary>
        /// An unset ZIndex stays 10, and an unset ButtonName stays "Unnamed".
        /// </summary>
        private int _zIndex=10;
    }
}
