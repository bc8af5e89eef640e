/*
 * Defines what an edit add-in exposes to the host: one WPF UI and write-only application settings.
 */
using System.AddIn.Pipeline;
using System.Configuration;
using System.Windows;

namespace PelbeTro.Video.AddIn.View
{
    [AddInBase()]
    public abstract class EditModuleAddInView
    {
        public abstract FrameworkElement UI {get;}

        public abstract ApplicationSettingsBase AppSettings { set; }
    }
}
