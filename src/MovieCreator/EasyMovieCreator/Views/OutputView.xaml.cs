/*
 * Hosts the export and burn UIs of add-ins on the output page. On Loaded it binds trackName to the
 * Name of the Project's first title. It then scans Addins for the two add-ins by full name and
 * hands each the settings. If an add-in yields a simple UI, it also gets the project, and the UI
 * goes into the matching placeholder. Unloaded empties both placeholders. The Customize button is
 * hidden in easy mode, and Personalize leaves easy mode and rebuilds the preview from the first
 * title.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PelbeTro.Video.Utilities;
using PelbeTro.Video.Project;
using PelbeTro.Video.Core;
using PelbeTro.Video.Controls.Edit;
using PelbeTro.Video.AddIn.Host.View;

namespace EasyMovieCreator.Views
{
    public partial class OutputView : UserControl
    {
        public AddInCollection<MainModuleHostView> Addins { get; set; }

        public OutputView()
        {
            InitializeComponent();
            CustomizeButton.Visibility = MovieCreator.Properties.Settings.Default.EasyMode ? Visibility.Collapsed : Visibility.Visible;

            Loaded += new RoutedEventHandler(OutputView_Loaded);
            Unloaded += new RoutedEventHandler(OutputView_Unloaded);
        }
        private void OutputView_Loaded(object sender, RoutedEventArgs e)
        {
            // Needs DataContext to be a Project with at least one title by load time, otherwise
            // this line throws.
            trackName.SetBinding(TextBox.TextProperty, new Binding { Source = (DataContext as Project).Titles[0], Path = new System.Windows.PropertyPath("Name") });

            if (Addins != null)
            {
                foreach (AddIn<MainModuleHostView> addIn in Addins)
                {
                    if(addIn.FullName.Equals("PelbeTro.Video.AddIn.Export.ExportModule"))
                    {
                        // Enumeration yields AddIn wrappers, while indexing the collection at the
                        // same position yields the MainModuleHostView used below.
                        MainModuleHostView mod = Addins[Addins.IndexOf(addIn)];

                        mod.AppSettings = MovieCreator.Properties.Settings.Default;
                        // The project is assigned only when a UI exists, so an add-in without a
                        // simple UI gets settings but no project.
                        FrameworkElement ui = mod.SimpleModuleUI;
                        if (ui != null)
                        {
                            mod.Project = (DataContext as Project);
                            exportPlaceHolder.Child = ui;
                        }
                    }
                    if(addIn.FullName.Equals("PelbeTro.Video.AddIn.Author.AuthorModule"))
                    {
                        MainModuleHostView mod = Addins[Addins.IndexOf(addIn)];

                        mod.AppSettings = MovieCreator.Properties.Settings.Default;
                        FrameworkElement ui = mod.SimpleModuleUI;
                        if (ui != null)
                        {
                            mod.Project = (DataContext as Project);
                            burnPlaceHolder.Child = ui;
                        }
                    }
                }
            }
        }

        private void OutputView_Unloaded(object sender, RoutedEventArgs e)
        {
            // A WPF element can have only one parent, so releasing the add-in UIs lets them be
            // placed again if the same elements are returned on a later load.
            exportPlaceHolder.Child = null;
            burnPlaceHolder.Child = null;
        }

        /// <summary>
        /// Leaves easy mode, then fills the current preview's timeline from the first title and
        /// rebuilds its renderer from it, then calls ExternalModify on that title.
        /// </summary>
        private void Personalize_Click(object sender, RoutedEventArgs e)
        {
            ((MovieCreator.MainWindow)Application.Current.MainWindow).EasyMode = false;
            (DataContext as Project).Titles[0].BuildTimeline(MovieEditControl.CurrentPreviewControl.Timeline);
            ((Renderer)MovieEditControl.CurrentPreviewControl.Renderer).Rebuild();
            (DataContext as Project).Titles[0].ExternalModify();
        }
    }
}
