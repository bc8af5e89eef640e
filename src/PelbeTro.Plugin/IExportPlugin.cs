/*
 * Export contract with an optional UI flag, whose settings persist through XML readers and
 * writers.
 */
using System.Xml;

namespace PelbeTro.Plugin
{
    public interface IExportPlugin : IPlugin
    {
        bool Export(object o);
        bool Export(object o,bool showUI);
        void LoadSettings(XmlReader reader);
        void SaveSettings(XmlWriter writer);
    }
}
