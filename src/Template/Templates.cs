/*
 * Represents one template file as a bindable list entry whose thumbnail and size are fetched
 * lazily. Reading ImageSource while no image exists hands the instance to a single loader shared
 * by all instances and returns an hourglass placeholder. Load posts the fetch to the UI dispatcher
 * at idle priority. There it uses a stored thumbnail from FileManager, or else opens the file as a
 * package, reads the paper id and unit from Document.xml and renders a thumbnail. CleanUp blocks
 * loading and drops the image, and Reload lifts the block and raises ImageSource so bindings read
 * it again.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using PelbeTro.Controls;
using PelbeTro.IO;
using PelbeTro.Plugin;
using PelbeTro.Print.Core;
using PelbeTro.Print.Plugin;
using PelbeTro.Project;
using PelbeTro.Utilities;
using Template.FileSystem;
using Path = System.IO.Path;

namespace Template
{
    public class Templates : ITemplate, INotifyPropertyChanged, IDataLoader, ICleanUp
    {
        /// <summary>
        /// Placeholder image; stays null if the static constructor fails to load it, so the getter
        /// then returns null.
        /// </summary>
        private static BitmapImage _hourGlass;
        private static AsyncLoader _asyncLoader;
        /// <summary>
        /// Set by CleanUp and cleared by Reload; it is checked only when Load is called, not inside
        /// the deferred delegate.
        /// </summary>
        private bool _locked;
        private ImageSource _imageSource;
        private string _name;
        /// <summary>
        /// Holds "cm", the unit read from the document, or " in" with a leading space once
        /// SwitchToInch has run.
        /// </summary>
        private string _sizeUnit = "cm";
        private ImageSource _thumbs;
        private Size _size;

        public static AsyncLoader AsyncLoader
        {
            get { return _asyncLoader; }
        }

        public static Size DefaultSize { get; set; }

        public string FileName { get; set; }

        public string Filetitle
        {
            get { return Path.GetFileName(FileName); }
        }

        public ImageSource ImageSource
        {
            get
            {
                // Every read while no image exists hands this instance to the loader again, until
                // Load sets an image.
                if (_imageSource == null)
                {
                    _asyncLoader.AddWorkItem(this);
                    return _hourGlass;
                }
                return _imageSource;
            }
            private set
            {
                _imageSource = value;
                RaisePropertyChanged("ImageSource");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
            }
        }

        public MemoryStream Data
        {
            get
            {
                FileSystemInfos infos = null;
                // The result is null when FileManager returns something other than a MemoryStream.
                return FileManager.Current.Read(FileName, true, out infos) as MemoryStream;
            }
        }

        public string SizeUnit
        {
            get { return _sizeUnit; }
            set
            {
                _sizeUnit = value;
                RaisePropertyChanged("SizeUnit");
            }
        }

        public ImageSource Thumbs
        {
            get { return _thumbs; }
            set
            {
                _thumbs = value;
                RaisePropertyChanged("Thumbs");
            }
        }

        public Size Size
        {
            get
            {
                // A 0 by 0 size counts as unknown and is fetched and cached, so setting 0 by 0
                // causes a new fetch on the next read.
                if (_size.Width == 0 && _size.Height == 0)
                {
                    FileSystemInfos infos = null;
                    _size =FileManager.Current.GetSize(FileName, true, out infos);
                }
                return _size;
            }
            set
            {
                _size = value;
                RaisePropertyChanged("Size");
            }
        }

        /// <summary>
        /// Divides by 2.54 only when the unit is "cm", and always leaves SizeUnit as " in"; for
        /// example 21 by 29.7 becomes 8.27 by 11.69. A second call sees " in" and returns the size
        /// unchanged.
        /// </summary>
        private Size SwitchToInch(Size size)
        {
            bool convert = this.SizeUnit == "cm";
            this.SizeUnit = " in";
            if (!convert) return size;
            double w = Math.Round(size.Width / 2.54, 2, MidpointRounding.ToEven);
            double h = Math.Round(size.Height / 2.54, 2, MidpointRounding.ToEven);
            return new Size(w, h);
        }

        /// <summary>
        /// Any exception while building the placeholder is swallowed, leaving _hourGlass null.
        /// </summary>
        static Templates()
        {
            _asyncLoader = new AsyncLoader();
            DefaultSize = new Size(200, 200);
            try
            {
                _hourGlass = new BitmapImage(new Uri("pack://application:,,,/" + typeof(TemplateControlPlugin).Assembly.FullName + ";Component/Images/HourGlass.png"));
            }
            #pragma warning disable 168
            catch (Exception e)
            #pragma warning restore 168
            {
            }
        }
        public Templates( string filename)
        {
            FileName = filename;
            Name = Filetitle;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        public void Load(object o)
        {
            if (!_locked)
            {
               
                    // Runs on the dispatcher thread at SystemIdle priority, so the BitmapImage and
                    // the property change events are created on the UI thread.
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle,  (NoArgumentDelegate)delegate
                    {
                        FileSystemInfos infos = null;
                        Stream stream = FileManager.Current.ReadThumb(FileName, true, out infos);
                        if (stream != null)
                        {
                            BitmapImage img = new BitmapImage();
                            img.BeginInit();
                            img.StreamSource = stream;
                            img.EndInit();
                            ImageSource = img;
                            // Only this kind of info carries a size, so other thumbnail sources
                            // keep their size and unit as they were.
                            if (infos is DBTemplateFileSystemInfos)
                            {
                                // The database sizes are in cm; reset, as a reload finds " in" here.
                                this.SizeUnit = "cm";
                                Size = SwitchToInch(((DBTemplateFileSystemInfos) infos).Size);
                            }
                            
                        }
                        else
                        {
                            string filename = FileName.Contains("://")
                                ? FileName.Split(new[] {"://"}, StringSplitOptions.RemoveEmptyEntries)[1]
                                : FileName;
                            PrintDocument document = new PrintDocument();
                            try
                            {
                                int paperid = Paper.DefaultId;
                                string unit ="cm";
                                // Any failure here leaves Paper.DefaultId and "cm"; if PaperId
                                // parses but Unit is missing, the parsed id is kept with "cm".
                                try
                                {
                                    using (Package package = Package.Open(filename, FileMode.Open, FileAccess.Read))
                                    {
                                        Uri uri = PackUriHelper.CreatePartUri(new Uri("/Document.xml",
                                            UriKind.Relative));
                                        PackagePart part = package.GetPart(uri);
                                        XmlDocument xDoc = new XmlDocument();
                                        // Without a resolver, external DTDs and entities in the
                                        // part are not fetched.
                                        xDoc.XmlResolver = null;
                                        xDoc.Load(part.GetStream(FileMode.Open, FileAccess.Read));
                                        // Only the first Document element is read.
                                        if (xDoc.GetElementsByTagName("Document")[0] is XmlElement)
                                        {
                                            XmlElement xDocument = xDoc.GetElementsByTagName("Document")[0] as XmlElement;
                                            paperid = int.Parse(xDocument.Attributes["PaperId"].Value);
                                            unit =xDocument.Attributes["Unit"].Value;
                                        }
                                    }
                                }
                                    // ReSharper disable once EmptyGeneralCatchClause
                                catch (Exception e)
                                {
                                }
                                Paper paper = Paper.Load(paperid);
                                // The document's unit decides whether SwitchToInch converts; a
                                // unit other than "cm" passes the paper size through unchanged.
                                this.SizeUnit =unit;
                                // The template size is taken from the first zone's element of the
                                // loaded paper.
                                Size = SwitchToInch(paper.Zones[0].Element.Size);
                                ImageSource = document.GetThumb(filename);
                            }
                            finally
                            {
                                // The document is disposed even when paper loading or thumbnail
                                // rendering throws; such exceptions are not caught here.
                                if (document != null)
                                    document.Dispose();
                            }
                        }
                    });
            }
        }

        public void CleanUp()
        {
            _locked = true;
            // The field is cleared directly, so no notification is raised.
            _imageSource = null;
            // sendet keine Änderung, da reservierter Platz freigegeben wird
        }

        public void Reload()
        {
            // Raises ImageSource only after a CleanUp; bindings that read the getter again hand
            // the instance to the loader because the image is null.
            if (_locked)
            {
                _locked = false;
                RaisePropertyChanged("ImageSource");
            }
        }

        #region Delegates

        private delegate void NoArgumentDelegate();
        #endregion

    }

}
