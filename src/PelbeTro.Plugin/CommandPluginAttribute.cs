/*
 * Plugin attribute holding button text, help link, tooltip, category, category id and icon for a
 * command. ButtonName reads "Unnamed" when it is not set.
 */
namespace PelbeTro.Plugin
{
	public class CommandPluginAttribute : PluginAttribute
	{
		public string ButtonName { get { return _buttonName; } set { _buttonName = value; } }
        public string HelpURL { get; set; }

        public string ToolTip { get; set; }

        public string Category
        {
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
	}
}
