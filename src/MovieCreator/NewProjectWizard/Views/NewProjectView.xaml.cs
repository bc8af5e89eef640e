/*
 * Fills a new-project wizard page with the project's target choices: a tree of export profiles and
 * disc-authoring formats, built from the loaded add-ins. On load, the page sets the PAL/NTSC radio
 * buttons from the saved setting, binds a folder picker to the project's DirectoryName, and builds
 * the tree. Changing the video standard or the aspect ratio rebuilds the tree, because both filter
 * which export profiles appear. Selecting a tree node shows one of three info panels and stores
 * the node's Tag as the project's OutputFormat. The view expects its DataContext to be a Project
 * and Addins to be set before it loads.
 */
namespace MovieCreator.NewProjectWizard.Views
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using PelbeTro.Video.AddIn.Host.View;
    using PelbeTro.Video.Controls.Utilities;
    using PelbeTro.Video.Project;
    using static PelbeTro.Video.Project.Content;
    using PelbeTro.Video.Utilities;
    using MovieCreator.Properties;

    /// <summary>
    /// Interaction logic for NewProjectView.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Must be improved")]
    public partial class NewProjectView
    {
        /// <summary>
        /// Static, so every instance of the view shares it. It is created once, when the first
        /// author module is met, and reused on every later rebuild.
        /// </summary>
        private static AddInCollection<AuthorModuleHostView> _authorAddins;

        public NewProjectView()
        {
            this.InitializeComponent();
            this.Loaded += this.NewProjectView_Loaded;
        }

        public Array AspectRatioValues
        {
            get
            {
                return Enum.GetValues(typeof(AspectRatio));
            }
        }

        public AddInCollection<MainModuleHostView> Addins { get; set; }

        private Project Project
        {
            get { return this.DataContext as Project; }
        }

        private void NewProjectView_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes this setup run once even if Loaded fires again.
            this.Loaded -= this.NewProjectView_Loaded;
            // The saved PAL value is read as follows: -1 means no choice has been saved yet, so
            // the application's "PAL" resource decides; 1 selects PAL and 0 selects NTSC, as
            // written by PALRadioBtn_Click.
            this.PALRadioBtn.IsChecked = Settings.Default.PAL == -1 ? (bool)Application.Current.Resources["PAL"] : Settings.Default.PAL > 0;
            this.NTSCRadioBtn.IsChecked = Settings.Default.PAL == -1 ? !(bool)Application.Current.Resources["PAL"] : Settings.Default.PAL == 0;

            try
            {
                // Finds the folder picker by walking up from the aspect combo to the outer grid
                // and taking its second child group box. If the layout differs, a cast yields
                // null, the chain throws, and the catch below leaves the picker unbound.
                var folderPicker = ((((this.AspectRatioCombo.Parent as Grid).Parent as GroupBox).Parent as Grid).Children[1] as GroupBox).Content as FolderPickerControl;
                if (folderPicker != null)
                {
                    // The two-way binding lets the picker both show and update the project's
                    // DirectoryName.
                    folderPicker.SetBinding(FolderPickerControl.OutputFolderProperty, new Binding("DirectoryName") { Source = (Project)this.DataContext, Mode = BindingMode.TwoWay });
                }
            }
            catch (Exception)
            {
            }

            this.ReloadTreeView();
        }

        private void ReloadTreeView()
        {
            // With no add-ins set, the tree keeps whatever it already shows.
            if (this.Addins != null)
            {
                // Both branches are emptied first, so a rebuild after a standard or aspect change
                // does not duplicate nodes.
                this.exportProjectItem.Items.Clear();
                this.burningProjectItem.Items.Clear();
                foreach (var ai in this.Addins)
                {
                    if (ai.FullName.Equals("PelbeTro.Video.AddIn.Export.ExportModule"))
                    {
                        this.exportProjectItem.Visibility = Visibility.Visible;
                        this.exportProjectItem.IsExpanded = true;

                        // `mode` is the standard to exclude, the opposite of the one selected;
                        // profiles whose description contains it are filtered out.
                        string mode = this.PALRadioBtn.IsChecked.Value ? "NTSC" : "PAL";
                        // Takes the combo item after the selected one, wrapping to the start, and
                        // looks up its display string. With two ratios and index 0 selected, item
                        // 1 is used, so profiles naming the unselected ratio are dropped.
                        string aspect = this.Resources[this.AspectRatioCombo.Items[(this.AspectRatioCombo.SelectedIndex + 1) % this.AspectRatioCombo.Items.Count].ToString()] as string;

                        // avi
                        this.AddProfiles(AvailableContent.AviProfiles.Where(p => p.DefaultProject && !p.Description.Contains(mode) && !p.Description.Contains(aspect)).Select(p => p as ContentObject));

                        // divx
                        this.AddProfiles(AvailableContent.DivxProfiles.Where(p => p.DefaultProject && !p.Description.Contains(mode) && !p.Description.Contains(aspect)).Select(p => p as ContentObject));

                        // flv
                        this.AddProfiles(AvailableContent.FlvProfiles.Where(p => p.DefaultProject && !p.Description.Contains(mode) && !p.Description.Contains(aspect)).Select(p => p as ContentObject));

                        // mp4
                        this.AddProfiles(AvailableContent.Mp4Profiles.Where(p => p.DefaultProject && !p.Description.Contains(mode) && !p.Description.Contains(aspect)).Select(p => p as ContentObject));

                        // mpeg
                        this.AddProfiles(AvailableContent.MpegProfiles.Where(p => p.DefaultProject && !p.Description.Contains(mode) && !p.Description.Contains(aspect)).Select(p => p as ContentObject));

                        // wmv
                        this.AddProfiles(AvailableContent.WebProfiles.Where(p => p.DefaultProject && !p.Description.Contains(mode) && !p.Description.Contains(aspect)).Select(p => p as ContentObject));
                        // Web and WMV profiles are added as two separate calls, so each becomes
                        // its own group node.
                        this.AddProfiles(AvailableContent.WmvProfiles.Where(p => p.DefaultProject && !p.Description.Contains(mode) && !p.Description.Contains(aspect)).Select(p => p as ContentObject));
                    }

                    if (ai.FullName.Equals("PelbeTro.Video.AddIn.Author.AuthorModule"))
                    {
                        this.burningProjectItem.Visibility = Visibility.Visible;
                        this.burningProjectItem.IsExpanded = true;
                        try
                        {
                            if (_authorAddins == null)
                            {
                                var addinLocalPath = Settings.Default["LocalAddinsPath"] as string;
                                _authorAddins = new AddInCollection<AuthorModuleHostView>(addinLocalPath);
                            }

                            // Each author add-in receives the application settings before its
                            // formats are read.
                            for (int i = 0; i < _authorAddins.Count; i++)
                            {
                                var ia = _authorAddins[i];

                                ia.AppSettings = Settings.Default;

                                foreach (var f in ia.Formats)
                                {
                                    // Uses a localized resource keyed by the format's name if
                                    // there is one, otherwise the name itself.
                                    var mnuTitleObj = this.Resources.Contains(f.ToString()) ? this.Resources[f.ToString()] : f.ToString();
                                    var mnuItem = new TreeViewItem { Header = mnuTitleObj };
                                    // The format is kept in Tag so that
                                    // TreeView_SelectedItemChanged can pass it to the project.
                                    mnuItem.Tag = f;
                                    this.burningProjectItem.Items.Add(mnuItem);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one group node, titled with the first profile's GroupName, that holds a child node
        /// per profile. The filtered query is enumerated again by Count, First and the loop, and an
        /// empty sequence adds nothing.
        /// </summary>
        private void AddProfiles(IEnumerable<ContentObject> profils)
        {
            if (profils != null && profils.Count() > 0)
            {
                var categoryDisplayItem = new TreeViewItem();
                categoryDisplayItem.Header = profils.First().GroupName;

                this.exportProjectItem.Items.Add(categoryDisplayItem);
                foreach (var profil in profils)
                {
                    var currentDisplayItem = new TreeViewItem();
                    currentDisplayItem.Tag = profil;
                    currentDisplayItem.Header = profil.Description;
                    categoryDisplayItem.Items.Add(currentDisplayItem);
                }
            }
        }

        private void PALRadioBtn_Click(object sender, RoutedEventArgs e)
        {
            // Stores 1 for PAL and 0 for NTSC, which replaces the -1 "unset" value read on load.
            Settings.Default.PAL = this.PALRadioBtn.IsChecked.Value ? 1 : 0;
            Settings.Default.Save();
            this.ReloadTreeView();
        }

        private void AspectRatioCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ReloadTreeView();
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue != null && e.NewValue is TreeViewItem)
            {
                var item = e.NewValue as TreeViewItem;
                // A null Tag marks a node that is not itself a target, such as a group header or a
                // branch root, so only the general text is shown.
                if (item.Tag == null)
                {
                    this.TextInfos.Visibility = Visibility.Visible;
                    this.ProfilePanel.Visibility = Visibility.Hidden;
                    this.BurnInfos.Visibility = Visibility.Hidden;
                }
                else if (item.Tag is ContentObject)
                {
                    this.ProfilePanel.DataContext = item.Tag;
                    this.ProfilePanel.Visibility = Visibility.Visible;
                    this.TextInfos.Visibility = Visibility.Hidden;
                    this.BurnInfos.Visibility = Visibility.Hidden;
                }
                else
                {
                    // Looks for a resource named after the format plus "Explain" and falls back to
                    // the format's name.
                    this.BurnInfos.Text = this.Resources.Contains(item.Tag.ToString() + "Explain") ? (string)this.Resources[item.Tag.ToString() + "Explain"] : item.Tag.ToString();
                    this.BurnInfos.Visibility = Visibility.Visible;
                    this.TextInfos.Visibility = Visibility.Hidden;
                    this.ProfilePanel.Visibility = Visibility.Hidden;
                }

                // Runs for every node, so selecting a header sets OutputFormat to null.
                this.Project.OutputFormat = item.Tag;
            }
        }
    }
}
