using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using PelbeTro.IO;
using PelbeTro.Print.Core;
using PelbeTro.Print.Plugin;
using PelbeTro.Utilities;
using Template.FileSystem;

namespace Template.Dialog
{
    /// <summary>
    /// The module built by TemplateControlPlugin. Its categories come from the template file
    /// systems of the FileManager (dbTemplates1..., templates1...); file systems giving the same
    /// category are listed together. The items are Templates, which load their previews through
    /// Templates.AsyncLoader and are dragged out as an IList&lt;object&gt; of ITemplate.
    /// </summary>
    public partial class TemplateControl : UserControl, IModuleControl
    {
        private List<Templates> _templates = new List<Templates>();

        public TemplateControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The file system plug-ins are assigned after the modules are built, so the categories are
        /// read when the module is first shown.
        /// </summary>
        private void LoadCategories()
        {
            SortedDictionary<string, List<PelbeTro.IO.FileSystem>> categories = new SortedDictionary<string, List<PelbeTro.IO.FileSystem>>();

            foreach (PelbeTro.IO.FileSystem fs in FileManager.Current.FileSystems.ToArray())
            {
                if (fs is DBTemplateFileSystem || fs is TemplateFileSystem)
                {
                    string[] displayNames;
                    fs.GetDirectoriesWithDisplayNames("", true, out displayNames);
                    string category = string.Join(" / ", displayNames);

                    if (!categories.ContainsKey(category))
                        categories[category] = new List<PelbeTro.IO.FileSystem>();
                    categories[category].Add(fs);
                }
            }

            categoryList.ItemsSource = categories;
            if (categoryList.Items.Count > 0)
                categoryList.SelectedIndex = 0;
        }

        private void categoryList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The previews of the category left are freed and its waiting loads dropped.
            Templates.AsyncLoader.ClearWorkItem();
            foreach (ICleanUp template in _templates)
                template.CleanUp();

            _templates = new List<Templates>();
            if (categoryList.SelectedItem is KeyValuePair<string, List<PelbeTro.IO.FileSystem>>)
            {
                foreach (PelbeTro.IO.FileSystem fs in ((KeyValuePair<string, List<PelbeTro.IO.FileSystem>>)categoryList.SelectedItem).Value)
                {
                    // A template folder may hold other files; only documents are listed from it.
                    string pattern = fs is TemplateFileSystem ? Regex.Escape(Infos.Extension) + "$" : "";
                    string[] displayNames;
                    foreach (string file in fs.GetFilesWithDisplayNames("", pattern, false, out displayNames))
                        _templates.Add(new Templates(fs.Name + "://" + file));
                }
            }
            templateList.ItemsSource = _templates;
        }

        #region IModuleControl

        public bool CanExecute()
        {
            return true;
        }

        public void Activate()
        {
            if (categoryList.ItemsSource == null)
                LoadCategories();

            foreach (ICleanUp template in _templates)
                template.Reload();
        }

        /// <summary>
        /// The hidden view keeps its images, but the previews are freed until the module is shown
        /// again.
        /// </summary>
        public void Deactivate()
        {
            Templates.AsyncLoader.ClearWorkItem();
            foreach (ICleanUp template in _templates)
                template.CleanUp();
        }

        /// <summary>
        /// A template dropped on the document list opens a document; the editor is shown then.
        /// </summary>
        public bool StayOnDocument()
        {
            return false;
        }

        #endregion
    }
}
