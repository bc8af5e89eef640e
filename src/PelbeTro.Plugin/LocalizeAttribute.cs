/*
 * Attribute carrying one bool, set through the constructor and still writable. PluginAttribute's
 * Name and Description use it with true.
 */
using System;
namespace PelbeTro.Plugin
{
    public class LocalizeAttribute : Attribute
    {
        public LocalizeAttribute(bool localize)
        {
            _localize = localize;
        }

        private bool _localize;
        public bool Localize
        {
            get { return _localize; }
            set { _localize = value; }
        }
    }
}
