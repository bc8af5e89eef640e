/*
 * Final wizard step that offers export and disc-authoring options for the project in DataContext.
 * On load, it binds the track name box to the Name of the project's first title. It then places
 * the simple UI of the export add-in and of the author add-in into their placeholders, giving each
 * add-in the app settings and the project. Personalize leaves USB device mode and loads the first
 * title into the main editor's preview.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PelbeTro.Video.Project;
using System.Windows.Data;
using PelbeTro.Video.Controls.Edit;
using PelbeTro.Video.Utilities;
using PelbeTro.Video.AddIn.Host.View;

namespace MovieCreator.UsbDeviceWizard.Views
{
    /// <summary>
    /// Final view with export options
    /// </summary>
    public partial class OutputView : UserControl
    {
        #region Properties

        /// <summary>
        /// Set by the owning wizard before load. If it stays null, no add-in UI is embedded.
        /// </summary>
        public AddInCollection<MainModuleHostView> Addins { get; set; }

        #endregion
        #region Constructor
        public OutputView()
        {
            InitializeComponent();
            Loaded += OutputView_Loaded;
        }

        private void OutputView_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext must be a Project with at least one title. Otherwise this cast or index
            // throws when the view loads.
            trackName.SetBinding(TextBox.TextProperty, new Binding()
            {
                Source = (DataContext as Project).Titles[0],
                Path = new PropertyPath("Name")
            });

            if (Addins != null)
            {
                // Embedding runs only while both placeholders are empty, so later Loaded events do
                // not rebuild the add-in UIs.
                if (burnPlaceHolder.Child == null && exportPlaceHolder.Child == null)
                {

                    foreach (AddIn<MainModuleHostView> addin in Addins)
                    {
                        if (addin.FullName.Equals("PelbeTro.Video.AddIn.Export.ExportModule"))
                        {
                            // Takes the host view stored at this add-in's position in the
                            // collection.
                            PelbeTro.Video.AddIn.Host.View.MainModuleHostView export = Addins[Addins.IndexOf(addin)];
                            export.AppSettings = Properties.Settings.Default;

                            FrameworkElement c = export.SimpleModuleUI;
                            // An add-in without a simple UI gets its settings but is neither given
                            // the project nor shown.
                            if (c != null)
                            {
                                export.Project = (DataContext as Project);
                                exportPlaceHolder.Child = c;
                            }
                        }
                        if (addin.FullName.Equals("PelbeTro.Video.AddIn.Author.AuthorModule"))
                        {
                            PelbeTro.Video.AddIn.Host.View.MainModuleHostView author = Addins[Addins.IndexOf(addin)];
                            author.AppSettings = Properties.Settings.Default;

                            FrameworkElement c = author.SimpleModuleUI;
                            if (c != null)
                            {
                                author.Project = (DataContext as Project);
                                burnPlaceHolder.Child = c;
                            }
                        }
                    }
                }
            }
        }

        #endregion
        private void Personalize_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).UsbDeviceMode = false;
            (DataContext as Project).Titles[0].BuildTimeline(MovieEditControl.CurrentPreviewControl.Timeline);
            // The renderer is rebuilt after the timeline has been built from the title, so the
            // preview shows the new timeline.
            MovieEditControl.CurrentPreviewControl.Renderer.Rebuild();
        }
    }
}
