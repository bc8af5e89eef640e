using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Interop;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;


namespace PelbeTro.Controls
{
    /// <summary>
    /// Provides the base class from which all other browser item category classes must be derived to.
    /// </summary>
    public abstract class BrowserItemCategory : DependencyObject
    {
        #region Constructors

        /// <summary>
        /// Every category offers the same four sort options, each titled from the strings of
        /// PhotoBrowserItemCategory.
        /// </summary>
        public BrowserItemCategory()
        {
            SortCriterias = new SortCriteriaDictionary();

            string title = string.Empty;
            string key = "";
            SortCriteria criteria = SortCriteria.Filename;

            key = "id_Filename";
            title = StringTableHelper.GetString(typeof(PhotoBrowserItemCategory), key);

            SortCriterias.Add(criteria, title);

            key = "id_FileLength";
            criteria = SortCriteria.FileLength;
            title = StringTableHelper.GetString(typeof(PhotoBrowserItemCategory), key);
            SortCriterias.Add(criteria, title);

            key = "id_ModificationTime";
            criteria = SortCriteria.ModificationTime;
            title = StringTableHelper.GetString(typeof(PhotoBrowserItemCategory), key);
            SortCriterias.Add(criteria, title);

            key = "id_CreationTime";
            criteria = SortCriteria.CreationTime;
            title = StringTableHelper.GetString(typeof(PhotoBrowserItemCategory), key);
            SortCriterias.Add(criteria, title);
        }

        #endregion

        #region DependencyProperty

        /// <summary>
        /// Defaults to true.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
           DependencyProperty.RegisterAttached("IsChecked", typeof(bool), typeof(BrowserItemCategory),
           new UIPropertyMetadata(true));

        /// <summary>
        /// Get the current <see cref="IsCheckedProperty"/> for a dependency object.
        /// </summary>
        public static bool GetIsCheckedProperty(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsCheckedProperty);
        }

        /// <summary>
        /// Set the current <see cref="IsCheckedProperty"/> for a dependency object.
        /// </summary>
        public static void SetIsCheckedProperty(DependencyObject obj, bool value)
        {
            obj.SetValue(IsCheckedProperty, value);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Represents the displayed mode, large icons, small icons, etc.
        /// </summary>
        public ViewMode ViewMode
        {
            get;
            set;
        }

        /// <summary>
        /// The name of the category (not localizable).
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// A collection of supported file formats.
        /// </summary>
        protected List<string> Extensions
        {
            get;
            set;
        }

        /// <summary>
        /// Represents a collection of sorting criterias.
        /// </summary>
        public SortCriteriaDictionary SortCriterias
        {
            get;
            set;
        }

        List<System.Windows.DataTemplate> _ItemTemplates = new List<DataTemplate>();
        /// <summary>
        /// These templates contain the visual item representation.
        /// </summary>
        public List<System.Windows.DataTemplate> ItemTemplates
        {
            get { return _ItemTemplates; }
            set { _ItemTemplates = value; }
        }

        /// <summary>
        /// Data template used for viewing an item in image viewer.
        /// </summary>
        public System.Windows.DataTemplate AdornerTemplate
        {
            get;
            set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Load a <see cref="BrowserItemInfo"/> item for the
        /// specified path.
        /// </summary>
        /// <returns>Returns the <see cref="BrowserItemInfo"/> created.</returns>
        public abstract BrowserItemInfo Load(string path);

        /// <summary>
        /// Removes all the pending load work items from the queue based on the item category.
        /// </summary>
        public abstract void ClearLoadQueue();
  
        /// <summary>
        /// Check if the given file path is a file of this type of formats.
        /// </summary>
        /// <param name="path">The item path.</param>
        public bool IsRecognizedFile(string path)
        {
            // With no extensions registered, no file is recognised.
            if (Extensions == null)
            {
                return false;
            }

            // Matched in lower case with the leading dot, so registered extensions must take the
            // form ".jpg".
            return Extensions.Contains(Path.GetExtension(path).ToLower());
        }

        /// <summary>
        /// Load this category specific templates.
        /// </summary>
        public virtual void LoadCategoryTemplates(Uri source)
        {

        }

        public virtual void AddRecognizedFileExtension(string newRecognizedFileExtension)
        {
            if (Extensions == null)
            {
                Extensions = new List<string>();
            }
            // Duplicates are not filtered out.
            Extensions.Add(newRecognizedFileExtension);
        }

        #endregion
    }

    public class PhotoBrowserItemCategory : BrowserItemCategory
    {
        public PhotoBrowserItemCategory()
        {
            // Both resources are loaded from this assembly's component resources; the adorner file
            // overrides any template keys that both files define.
            Uri generic = new Uri("pack://application:,,,/" + typeof(PhotoBrowserItemCategory).Assembly.FullName + ";Component/Themes/Generic.xaml");
            Uri photoAdornerTemplate = new Uri("pack://application:,,,/" + typeof(PhotoBrowserItemCategory).Assembly.FullName + ";Component/BrowserControl/AdornerTemplates/PhotoAdornerTemplate.xaml");
            LoadCategoryTemplates(generic);
            LoadCategoryTemplates(photoAdornerTemplate);
        }

        public override BrowserItemInfo Load(string path)
        {
            PhotoBrowserItemInfo item = new PhotoBrowserItemInfo();
            item.Load(path);
            return item;
        }

        public override void ClearLoadQueue()
        {
            Photos.Photo.AsyncLoader.ClearWorkItem();
        }

        /// <summary>
        /// Slot 0 holds the browser item template, slot 1 the film-strip template and slot 2 the
        /// adorner template; a later file replaces a slot it defines.
        /// </summary>
        public override void LoadCategoryTemplates(Uri source)
        {
            ResourceDictionary resources = new ResourceDictionary();
            resources.Source = source;

            DataTemplate itemTemplate = resources["PhotoBrowserItemTemplate"] as DataTemplate;
            DataTemplate filmItemTemplate = resources["PhotoFilmControlItemTemplate"] as DataTemplate;
            DataTemplate adornerTemplate = resources["PhotoAdornerTemplate"] as DataTemplate;
            if (itemTemplate != null)
            {
                if (ItemTemplates.Count > 0)
                {
                    ItemTemplates[0] = itemTemplate;
                }
                else
                {
                    ItemTemplates.Add(itemTemplate);
                }
            }

            if (filmItemTemplate != null)
            {
                // If slot 0 is still empty, Add puts the film-strip template at index 0 rather
                // than 1.
                if (ItemTemplates.Count > 1)
                {
                    ItemTemplates[1] = filmItemTemplate;
                }
                else
                {
                    ItemTemplates.Add(filmItemTemplate);
                }
            }

            if (adornerTemplate != null)
            {
                if (ItemTemplates.Count > 2)
                {
                    ItemTemplates[2] = adornerTemplate;
                }
                else
                {
                    ItemTemplates.Add(adornerTemplate);
                }

                AdornerTemplate = adornerTemplate;
            }
        }
    }
}
