using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Welridex;

namespace ESDImageProcessor
{
    /// <summary>
    /// Thumbnails and graphics of the ESD (download) edition. A file is kept under userFolder at the path it
    /// has under appFolder, which is also its key on the ESD web service; what is not there yet is fetched
    /// through ESDDownloadProcessor. The settings are copied in by PAShell.GlobalContext.ESDInitalization.
    /// </summary>
    public class ESDImgProcessor
    {
        #region variables
        public delegate void DoImageUpdateCallback();

        //most graphics one layout holds, the size of the lists DownloadFileSize exchanges with the server
        public const int maxNumGrapsPerLyt = 256;

        public static string ConfigRoot;
        public static string appFolder;
        public static string userFolder;
        public static string graphicFolder;
        public static string lgGraphicFolder;
        public static string xPathLink;
        public static string xPhotoPathLink;
        public static string templateExtension;
        public static string[] fileTypes;
        public static string[] zipfileTypes;
        public static int productID;
        public static string pWebserviceURL;
        public static string sWebserviceURL;
        public static int thumNumPerDW;
        public static string productLine;

        //local thumbnail files being downloaded
        public static List<string> downloadQueueList = new List<string>();

        const string thumbnailFolder = "Thumbnails";
        const int thumbnailSizes = 3;
        #endregion

        #region thumbnails
        /// <summary>
        /// Thumbnail of one content item in one size: the local file's bytes, or, while it is downloaded, those
        /// of another size already here (or null). isDownloading tells the caller that updateEvent (made anew
        /// for each download) will be set when the download is over. No download starts while the server
        /// counts as disconnected (more than 10 failed downloads). imageUpdateCallback is not called: the
        /// caller waits on updateEvent.
        /// </summary>
        public byte[] GetThumbnailData(string contentName, int contentIndex, int sizeIndex, ref bool isDownloading, ref ManualResetEvent updateEvent, DoImageUpdateCallback imageUpdateCallback)
        {
            string thumbFile_ = GetThumbnailFileName(contentName, contentIndex, sizeIndex);
            isDownloading = false;
            if (File.Exists(thumbFile_))
            {
                return File.ReadAllBytes(thumbFile_);
            }

            lock (downloadQueueList)
            {
                if (downloadQueueList.Contains(thumbFile_))
                {
                    isDownloading = true;
                }
                else if (ESDDownloadProcessor.disConn <= 10)
                {
                    downloadQueueList.Add(thumbFile_);
                    updateEvent = new ManualResetEvent(false);
                    ESDDownloadThumbnail downloader = new ESDDownloadThumbnail(thumbFile_, updateEvent);
                    Thread thread = new Thread(new ThreadStart(downloader.DownloadImageThread));
                    thread.IsBackground = true;
                    thread.Start();
                    isDownloading = true;
                }
            }

            //show another size meanwhile
            for (int size = 0; size < thumbnailSizes; size++)
            {
                string otherFile_ = GetThumbnailFileName(contentName, contentIndex, size);
                if (size != sizeIndex && File.Exists(otherFile_))
                {
                    return File.ReadAllBytes(otherFile_);
                }
            }
            return null;
        }

        /// <summary>
        /// Thumbnail of one content item in one size, downloaded now if it is not here; null if it can't be had.
        /// </summary>
        public byte[] DownloadThumbnailData(string contentName, int contentIndex, int sizeIndex)
        {
            string thumbFile_ = GetThumbnailFileName(contentName, contentIndex, sizeIndex);
            new ESDDownloadThumbnail(thumbFile_, new ManualResetEvent(false)).DownloadImageThread();
            return File.Exists(thumbFile_) ? File.ReadAllBytes(thumbFile_) : null;
        }

        /// <summary>
        /// Asks the server in the background how many thumbnails it gives per download; when that has changed,
        /// the thumbnails kept so far are dropped and the new number is stored as the user's setting.
        /// </summary>
        public void StartUpdateThumbnailThread()
        {
            Thread thread = new Thread(new ThreadStart(UpdateThumbnailThread));
            thread.IsBackground = true;
            thread.Start();
        }

        private void UpdateThumbnailThread()
        {
            ManualResetEvent connEvent_ = new ManualResetEvent(false);
            new ESDDownloadProcessor().GetThumbnailNumberFromServer(connEvent_);
            connEvent_.WaitOne();
            if (ESDDownloadProcessor.clearCache)
            {
                ESDDownloadProcessor.clearCache = false;
                try
                {
                    if (Directory.Exists(userFolder + thumbnailFolder))
                    {
                        Directory.Delete(userFolder + thumbnailFolder, true);
                    }
                    using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(ConfigRoot))
                    {
                        regKey.SetValue("ThumbnailNumbersPerDownload", thumNumPerDW, RegistryValueKind.DWord);
                    }
                }
                catch (Exception ex)
                {
                    CSReportError.ReportError("UpdateThumbnailThread Exception:" + ex.ToString());
                }
            }
        }

        //e.g. userFolder\Thumbnails\1\Graphics\Animals\cat.wmf.3 for item 3 "cat.wmf" of appFolder\Graphics\Animals.aex
        private static string GetThumbnailFileName(string contentName, int contentIndex, int sizeIndex)
        {
            return userFolder + thumbnailFolder + "\\" + sizeIndex + "\\" + GetKey(contentName) + "." + contentIndex;
        }
        #endregion

        #region graphics
        /// <summary>
        /// Key of a graphic of a pack, given as the pack's folder (its path without extension) and the graphic's
        /// name: its path under appFolder. The graphic itself is fetched by GetGraphicFromWeb.
        /// </summary>
        public bool ExtractImageFromAex(string graphicPath, int index, out string key)
        {
            key = GetKey(graphicPath);
            return !string.IsNullOrEmpty(key);
        }

        /// <summary>
        /// Makes sure userFolder + key is here, downloading it if not. nResult is left as it is.
        /// </summary>
        public bool GetGraphicFromWeb(string key, ref int nResult)
        {
            return GetGraphicFromWeb(userFolder, key);
        }

        /// <summary>
        /// Makes sure destFolder + key (userFolder when destFolder is empty) is here, downloading it if not.
        /// </summary>
        public bool GetGraphicFromWeb(string destFolder, string key)
        {
            string localFile_ = (string.IsNullOrEmpty(destFolder) ? userFolder : destFolder) + key;
            if (File.Exists(localFile_))
            {
                return true;
            }

            string ext_ = string.Empty;
            bool zipped_ = false;
            ESDDownloadProcessor ddProc = new ESDDownloadProcessor();
            byte[] data = ddProc.DownloadImageFromWeb(key, ref ext_, ref zipped_, productID);
            if (data == null)
            {
                return false;
            }
            return zipped_ ? ddProc.UnCompressData(localFile_, data) : ddProc.SaveImageDataToFile(localFile_, data);
        }

        /// <summary>
        /// Adds the layout to the download list and has the server fill the list with the layout and its
        /// graphics and their sizes; returns the total size.
        /// </summary>
        public int GetLayoutAndGraphicSize(string layoutPath, Dictionary<string, int> downloadList)
        {
            string key = GetKey(layoutPath);
            if (!downloadList.ContainsKey(key))
            {
                downloadList.Add(key, 0);
            }
            return new ESDDownloadProcessor().DownloadFileSize(downloadList, true);
        }

        /// <summary>
        /// Has the server set the sizes of the graphics in the download list; returns the total size.
        /// </summary>
        public int GetGraphicSize(Dictionary<string, int> downloadList)
        {
            return new ESDDownloadProcessor().DownloadFileSize(downloadList, false);
        }

        private static string GetKey(string path)
        {
            return path.Replace(appFolder, "").TrimStart('\\');
        }
        #endregion
    }
}
