using System;
using System.AddIn.Pipeline;
using System.Configuration;
using System.Windows;

namespace PelbeTro.Video.AddIn.View
{
    // This is the AddInView contract used to communicate across AppDomain bounderies.  This extra step
    // allows for full versioning of the application to be spported.
    [AddInBase()]
    public abstract class MainModuleAddInView
    {
        /// <summary>
        /// Main module view contract: the host reads the full and the simple UI and only pushes in
        /// the project and settings.
        /// </summary>
        public abstract FrameworkElement ModuleUI {get;}
        public abstract FrameworkElement SimpleModuleUI {get;}

        /// <summary>
        /// Write-only, so the host can hand over a project but never read it back through this
        /// view.
        /// </summary>
        public abstract object Project {set;}

        public abstract ApplicationSettingsBase AppSettings { set; }
    }
}
