/*
 * Two wizard views: SourcesView only loads its markup, while CaptureView finds the capture add-in
 * in Addins, hands it the app settings and the current project, and places its UI in the border;
 * Hide removes it again.
 */
using PelbeTro.Video.AddIn.Host.View;
using PelbeTro.Video.Project;
using PelbeTro.Video.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace MovieCreator.UsbDeviceWizard.Views
{
    /// <summary>
    /// Interaction logic for SourcesView.xaml
    /// </summary>
    public partial class SourcesView : UserControl
    {
        public SourcesView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for CaptureView.xaml
    /// </summary>
    public partial class CaptureView : UserControl
    {
        /// <summary>
        /// Must be set before Show; while it is null, Show does nothing.
        /// </summary>
        public AddInCollection<MainModuleHostView> Addins { get; set; }

        public CaptureView()
        {
            InitializeComponent();
        }

        public void Show()
        {
            if (Addins != null)
            {
                foreach (AddIn<MainModuleHostView> addin in Addins)
                {
                    // Exact ordinal match; if several entries match, each one is set up and the
                    // last with a UI stays in the border.
                    if (addin.FullName.Equals("PelbeTro.Video.AddIn.Capture.CaptureModule"))
                    {
                        var original = Addins[Addins.IndexOf(addin)];
                        original.AppSettings = Properties.Settings.Default;
                        var element = original.SimpleModuleUI;
                        if (element != null)
                        {
                            // The as-cast yields null when DataContext is not a Project.
                            original.Project = (DataContext as Project);
                            border.Child = element;
                        }
                    }
                }
            }
        }

        public void Hide()
        {
            // Detaching lets a later Show attach the element again.
            border.Child = null;
        }
    }
}
