/*
 * Base attribute for plugins, holding a name, version, author and description, each with a
 * non-null default. Name and Description carry Localize(true); Version and Author do not.
 */
using System;
using PelbeTro.Utilities;

namespace PelbeTro.Plugin
{
    public class PluginAttribute : Attribute
    {
        [Localize(true)]
        public string Name { get { return _name;} set { _name = value; } }
        public string Version { get { return _version; } set { _version = value; } }
        public string Author { get { return _author; } set { _author = value; } }
        [Localize(true)]
        public string Description { get { return _description; } set { _description = value; } }

        private string _name = "unnamed";
        private string _version = "1.0.0.0";
        private string _author = "Sample Vendor";
        private string _description = "";
    }
}
