/*
 * Attribute for wizard templates that inherits all module plugin metadata, including ZIndex's
 * default of 10.
 */
using PelbeTro.Plugin;

namespace PelbeTro.Print.Plugin
{
    public class WizardTemplatePluginAttribute :ModulePluginAttribute
    {
        public WizardTemplatePluginAttribute() 
        {
        }
    }
}
