/*
 * Defines what a capture add-in exposes to the host: a full and a simple WPF UI, plus write-only
 * application settings.
 */
using System.AddIn.Pipeline;
using System.Configuration;
using System.Windows;

namespace PelbeTro.Video.AddIn.View
{
    [AddInBase()]
    public abstract class CaptureModuleAddInView
    {
        public abstract FrameworkElement UI {get;}
        public abstract FrameworkElement SimpleUI {get;}

        public abstract ApplicationSettingsBase AppSettings { set; }
    }
}
