using System.AddIn;
using System.AddIn.Pipeline;
using System.Configuration;
using System.Windows;

using PelbeTro.Video.AddIn.View;

namespace PelbeTro.Video.AddIn.Capture
{
    /// <summary>
    /// This add-in is found through the System.AddIn pipeline in the AddIn.Capture folder; the USB device wizard
    /// shows its simple UI at the capture step.
    /// </summary>
    [AddIn("Capture", Version = "1.0.0.0", Description = "Video capture module", Publisher = "Northwind Studio")]
    [QualificationData("Priority", "50")]
    [QualificationData("AddInFolderName", "AddIn.Capture")]
    public class CaptureModule : MainModuleAddInView
    {
        CaptureModuleControl _ui;
        CaptureModuleControl _simpleui;

        /// <summary>
        /// Two controls, so the module list and the wizard can each host one.
        /// </summary>
        public override FrameworkElement ModuleUI
        {
            get
            {
                if (_ui == null)
                    _ui = new CaptureModuleControl();

                return _ui;
            }
        }

        public override FrameworkElement SimpleModuleUI
        {
            get
            {
                if (_simpleui == null)
                    _simpleui = new CaptureModuleControl();

                return _simpleui;
            }
        }

        /// <summary>
        /// Nothing is added to the project: the capture graph of PelbeTro.Video names no file it writes.
        /// </summary>
        public override object Project
        {
            set { }
        }

        /// <summary>
        /// The capture module reads no setting.
        /// </summary>
        public override ApplicationSettingsBase AppSettings
        {
            set { }
        }
    }
}
