/*
 * Supplies template graphics to the browser: Read extracts one image from a template archive into
 * a temp file and returns its bytes as a stream. Outside ESD mode the image is read from the
 * configured graphics folder, and the large-graphics folder is tried next. In ESD mode the work
 * goes to ESDImgProcessor and the image is read from its user folder. EMF and WMF images are
 * rasterised with Leadtools and re-encoded as PNG before return. The constructor starts the
 * Leadtools codecs and sets global flags, and this must happen before any conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelbeTro.IO;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows;
using PAShell.Feature.Browser;
using PAShell;
using System.Management;
using System.Threading;
using Leadtools.Codecs;
using PAShell.PASystem;
using ESDImageProcessor;
using Path = System.IO.Path;
using FileInfo = System.IO.FileInfo;

namespace MitaVik
{
    public class NovaFileSystem : FileSystem
    {
        public ManualResetEvent updateEvent;

        public NovaFileSystem(Uri uri)
            : base(uri)
        {
            // The flag is only set, never cleared, and the check uses the current working
            // directory.
            if (File.Exists("BrowserConfig.config")) { GlobalContext.isConfigFile = true; }
            // RasterCodecs must be started before the helpers below create RasterCodecs instances.
            Leadtools.Codecs.RasterCodecs.Startup();
            if (GlobalContext.isESD)
            {
                GlobalContext.ESDInitalization();
            }
        }
        #region Overridable Methods
        /// <summary>
        /// file must hold at least three '?'-separated parts. For example, "a.aex?3?pic.emf" gives
        /// template "a.aex", index 3 and bitmap "pic.emf". Fewer parts throw
        /// IndexOutOfRangeException, and a non-numeric index throws FormatException.
        /// </summary>
        public override Stream Read(string file, bool forceMemory, out FileSystemInfos infos)
        {
            string fullPath = file;
            bool imageExtracted = false;
            string[] names = fullPath.Split('?');
            string templateName = names[0];
            int thumbIndex = int.Parse(names[1]);
            string bitmapName = names[2];
            string fileExtension = Path.GetExtension(bitmapName);
            string graphicsPath = PAShell.PASystem.ConfigReader.GetConfigValue(PAShell.PASystem.ConfigReader.GraphicsKey) as String;
            string templateFilePath = graphicsPath + "\\" + templateName;
            string largeGraphicsPath = PAShell.PASystem.ConfigReader.GetConfigValue(PAShell.PASystem.ConfigReader.LargeGraphicsKey) as String;
            string largeTemplateFilePath = largeGraphicsPath + "\\" + templateName;
            // DrivePath is joined to the configured path with no separator added, so the two
            // values must already fit together.
            if (!string.IsNullOrEmpty(GlobalContext.DrivePath) && !GlobalContext.isESD)
            {
                largeTemplateFilePath = GlobalContext.DrivePath + largeTemplateFilePath;

            }

            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string tempLocation = appDataPath + @"\Fabrikam Studio\LabelFactory4Deluxe\temp\";
            // The path ends in a backslash, so Directory is the temp folder itself. Create makes
            // it and any parent folders, and does nothing if it already exists.
            FileInfo fi = new FileInfo(tempLocation);
            fi.Directory.Create();
            string tempFile = tempLocation + bitmapName;
            FileSystemInfos fileInfos = new FileSystemInfos();
            // infos keeps this path; the ESD branch below points tempFile elsewhere without
            // updating infos.
            fileInfos.TempFilePath = tempFile;
            infos = fileInfos;
            if (GlobalContext.isESD)
            {
                string extractedPath = string.Empty;
                // ChangeExtension with "" leaves a trailing dot, which TrimEnd removes. For
                // example, "G\a.aex" becomes "G\a." and then "G\a", giving "G\a\pic.emf".
                string templateFolderName = Path.ChangeExtension(templateFilePath, "");
                string graphicsFolder = templateFolderName.TrimEnd('.') + "\\" + bitmapName;
                ESDImgProcessor objProcessor = new ESDImgProcessor();
                try
                {
                    if (objProcessor.ExtractImageFromAex(graphicsFolder, thumbIndex, out extractedPath))
                    {
                        int imageHeight = 0, imageWidth = 0;
                        imageExtracted = objProcessor.GetGraphicFromWeb(extractedPath, ref imageHeight);
                    }

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.StackTrace);
                }
                // Rebuilt even when extraction failed or threw; the File.Exists check below then
                // decides the result.
                tempFile = ESDImgProcessor.userFolder + extractedPath;
            }
            else
            {
                try
                {
                    // Any exception here falls through to a second attempt with the large-graphics
                    // path.
                    imageExtracted = AexReader.AexProcessor.ExtractImage(templateFilePath, thumbIndex, tempFile);
                }
                catch (Exception)
                {
                    try
                    {
                        // The prompt only appears when no volume is labelled "LF4D". The retry
                        // runs either way, and a second failure leaves imageExtracted false.
                        if (!ContentBrowserHelper.IsBonusDvdLoaded("LF4D"))
                        {
                            System.Windows.MessageBox.Show("Please insert the Label Factory Deluxe 4 media in your drive and try again.");
                        }

                        imageExtracted = AexReader.AexProcessor.ExtractImage(largeTemplateFilePath, thumbIndex, tempFile);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // A temp file left by an earlier request with the same bitmap name is also returned,
            // even if this extraction failed.
            if ((imageExtracted) || (File.Exists(tempFile)))
            {
                byte[] imageData = File.ReadAllBytes(tempFile);
                if (!string.IsNullOrEmpty(fileExtension))
                {
                    // The comparison is case-sensitive, so ".EMF" is returned as raw bytes without
                    // conversion.
                    if ((fileExtension == ".emf") || (fileExtension == ".wmf"))
                    {
                        Stream pngStream = GetStreamFromLeadTool(imageData);
                        // The encoder leaves the position at the end, so the stream is rewound
                        // before the caller reads it.
                        pngStream.Position = 0;
                        return pngStream;
                    }
                }
                MemoryStream imageStream=new MemoryStream(imageData);
                return imageStream;
            }
            // Reached only when nothing was extracted and no temp file exists.
            return null;
            }
        public override List<string> GetPath(string path, bool recursion)
        {
            throw new Exception("HttpFileSystem : GetPath not yet implemented");
        }
        public override List<string> GetFiles(string path, string patern, bool recursion)
        {
            // Callers get null, not an empty list.
            return null;
        }
        public override bool Find(string file)
        {
            // Reports every name as present, without checking.
            return true;
        }
        public override Stream ReadThumb(string file, bool forceMemory, out FileSystemInfos infos)
        {
            throw new Exception("HttpFileSystem : ReadThumb not yet implemented");
        }

        public override System.Windows.Size GetSize(string file, bool forceMemory, out FileSystemInfos infos)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public override void Save(System.IO.Stream file, string path)
        {
        }
        #endregion
        #region Utility Methods
        /// <summary>
        /// Decodes the bytes with Leadtools, converts them to a WPF BitmapSource and re-encodes
        /// that as PNG into a frozen BitmapImage, which can be used across threads. On failure the
        /// BitmapImage is returned uninitialised.
        /// </summary>
        protected static BitmapImage GetBitmapFromLeadTool(byte[] imageData)
        {
            BitmapImage bitmapImg = new BitmapImage();
            try
            {
                using (MemoryStream ms = new MemoryStream(imageData, false))
                {
                    RasterCodecs rasterCodecs = new RasterCodecs();
                    Leadtools.RasterImage image = rasterCodecs.Load(ms);

                    BitmapSource renderer = Leadtools.Windows.Media.RasterImageMediaConverter.ConvertFrom(image, Leadtools.Windows.Media.RasterImageMediaConverterFromFlags.Default) as BitmapSource;
                    image.Dispose();
                    MemoryStream stream = new MemoryStream();
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(renderer));
                    encoder.Save(stream);
                    bitmapImg.BeginInit();
                    // The PNG bytes are copied into a fresh stream, which becomes the image
                    // source.
                    bitmapImg.StreamSource = new MemoryStream(stream.ToArray());
                    bitmapImg.EndInit();
                    bitmapImg.Freeze();
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            return bitmapImg;
        }
        #endregion
        /// <summary>
        /// Same conversion as GetBitmapFromLeadTool but returns the PNG stream itself, with its
        /// position at the end. If decoding fails, the stream comes back empty or partly written.
        /// </summary>
        private Stream GetStreamFromLeadTool(byte[] imageData)
        {
            MemoryStream resultStream= new MemoryStream();
            try
            {
                using (MemoryStream ms = new MemoryStream(imageData, false))
                {
                    RasterCodecs rasterCodecs = new RasterCodecs();
                    Leadtools.RasterImage image = rasterCodecs.Load(ms);

                    BitmapSource renderer = Leadtools.Windows.Media.RasterImageMediaConverter.ConvertFrom(image, Leadtools.Windows.Media.RasterImageMediaConverterFromFlags.Default) as BitmapSource;
                    image.Dispose();
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(renderer));
                    encoder.Save(resultStream);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            return resultStream;
        }

        protected void ThumbnailUpdate()
        {
        }
    }
}
