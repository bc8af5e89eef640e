/*
 * Add-in entry point the host finds through the System.AddIn attributes; the first read of UI
 * publishes a ServiceLocator in application resources, then runs the bootstrapper once and returns
 * its shell view, while Encoder and PostProd reach the ShellViewModel through that view's
 * DataContext.
 */
using System.AddIn;
using System.AddIn.Pipeline;
using System.Configuration;
using System.Linq;
using System.Windows;
using PelbeTro.Video.AddIn.View;

namespace PelbeTro.Video.AddIn.Export.YouTube
{
    [QualificationData("Priority", "800")]
    [QualificationData("AddInFolderName", "AddIn.Export.YouTube")]
    [AddIn("Export.YouTube", Version = "1.0.0.0", Description = "YouTube export module", Publisher = "Northwind Studio")]
    public class YouTubeExportModule : ExportModuleAddInView
    {
        /// <summary>
        /// Static, so settings passed to AppSettings are shared by every instance of this module.
        /// </summary>
        internal static ApplicationSettingsBase Settings;
        private Bootstrapper _bootstrapper;

        public YouTubeExportModule() : base()
        {
        }

        public override FrameworkElement UI
        {
            get
            {
                if (_bootstrapper == null)
                {
                    // Add the service locator to the app resources
                    if (!Application.Current.Resources.Contains("YTServiceLocator"))
                    {
                        Application.Current.Resources["YTServiceLocator"] = new ServiceLocator();
                    }

                    _bootstrapper = new Bootstrapper();
                    _bootstrapper.Run();
                }
                return _bootstrapper.ShellView;
            }
        }


        public override ApplicationSettingsBase AppSettings
        {
            set { Settings = value; }
        }
        
        public override object Encoder
        {
            // Needs UI to have been read first, since _bootstrapper is set only there; a
            // DataContext that is not a ShellViewModel yields a null reference.
            get { return (_bootstrapper.ShellView.DataContext as ViewModels.ShellViewModel).Renderer; }
        }

        public override object ProfileContent
        {
            get { return null; }
        }

        public override void PostProd(string encodedFilePath)
        {
            (_bootstrapper.ShellView.DataContext as ViewModels.ShellViewModel).PostProd(encodedFilePath);
        }
    }

}
