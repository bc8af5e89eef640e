using System;
using System.AddIn.Hosting;
using System.Globalization;
using System.IO;
using System.Windows.Media.Imaging;

namespace PelbeTro.Video.Utilities
{
    /// <summary>
    /// One add-in found in the pipeline folder by an <see cref="AddInCollection{T}"/>. It is
    /// activated on first use of <see cref="AddInCollection{T}"/>'s indexer and the activated
    /// module is kept, so every later use gets the same instance.
    /// </summary>
    public class AddIn<T> where T : class
    {
        /// <summary>
        /// Name of the image file looked for in the add-in's own folder for <see cref="Icon"/>.
        /// </summary>
        private const string IconFileName = "Icon.png";

        private readonly AddInToken _token;
        private readonly string _pipelineRoot;
        private readonly int _priority;
        private T _module;

        internal AddIn(AddInToken token, string pipelineRoot)
        {
            _token = token;
            _pipelineRoot = pipelineRoot;

            // The add-in's [QualificationData("Priority", "100")]; an add-in without one (or with
            // a value that is not a number) comes last.
            string priority = GetQualificationData("Priority");
            if (priority == null || !int.TryParse(priority, NumberStyles.Integer, CultureInfo.InvariantCulture, out _priority))
                _priority = int.MaxValue;
        }

        /// <summary>
        /// Full name of the add-in type, e.g. "PelbeTro.Video.AddIn.Export.ExportModule".
        /// </summary>
        public string FullName
        {
            get { return _token.AddInFullName; }
        }

        /// <summary>
        /// Order of the add-in among the others of its collection (lower first).
        /// </summary>
        public int Priority
        {
            get { return _priority; }
        }

        /// <summary>
        /// The image Icon.png of the add-in's folder (the AddIns subfolder named by its
        /// [QualificationData("AddInFolderName", ...)]), or null when there is none. Read from the
        /// file at each call, without loading the add-in.
        /// </summary>
        public BitmapSource Icon
        {
            get
            {
                string folderName = GetQualificationData("AddInFolderName");
                if (string.IsNullOrEmpty(folderName) || string.IsNullOrEmpty(_pipelineRoot))
                    return null;

                string path = Path.Combine(Path.Combine(Path.Combine(_pipelineRoot, "AddIns"), folderName), IconFileName);
                if (!File.Exists(path))
                    return null;

                try
                {
                    BitmapImage icon = new BitmapImage();
                    icon.BeginInit();
                    icon.CacheOption = BitmapCacheOption.OnLoad;
                    icon.UriSource = new Uri(Path.GetFullPath(path));
                    icon.EndInit();
                    icon.Freeze();
                    return icon;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// True once the add-in has been activated.
        /// </summary>
        internal bool IsActivated
        {
            get { return _module != null; }
        }

        /// <summary>
        /// The add-in, activated on first read. It is loaded into the application's own domain,
        /// because its views hand WPF elements and the project object straight to the host.
        /// </summary>
        internal T Module
        {
            get
            {
                if (_module == null)
                    _module = _token.Activate<T>(AppDomain.CurrentDomain);

                return _module;
            }
        }

        /// <summary>
        /// The add-in's name, shown by lists bound to the collection.
        /// </summary>
        public override string ToString()
        {
            return _token.Name;
        }

        private string GetQualificationData(string name)
        {
            string value;
            if (_token.QualificationData[AddInSegmentType.AddIn].TryGetValue(name, out value))
                return value;

            return null;
        }
    }
}
