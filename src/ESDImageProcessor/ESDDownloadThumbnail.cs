/*
 * Fetches a single thumbnail into the user folder on a worker thread and then removes its path
 * from the shared ESDImgProcessor.downloadQueueList. The stored path is the full local file name,
 * and the name sent to the server is that path with the user folder removed. The two constructors
 * decide how completion is signalled: the callback constructor pairs with DownloadImageThread2 and
 * the event constructor pairs with DownloadImageThread. Each method uses only the field its
 * constructor sets, so a method must be called on an instance built by its matching constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace ESDImageProcessor
{
    public class ESDDownloadThumbnail
    {
        #region variables 
        /// <summary>
        /// Set only by the first constructor and called by DownloadImageThread2.
        /// </summary>
        protected ESDImgProcessor.DoImageUpdateCallback _imageUpdateCallback;
        /// <summary>
        /// Set only by the second constructor and set by DownloadImageThread.
        /// </summary>
        ManualResetEvent downloadwEvent;
        /// <summary>
        /// Full local path of the single file to fetch. It is also the key removed from
        /// downloadQueueList when the work ends.
        /// </summary>
        string thumbnailsCollection = string.Empty;
       
        #endregion

        #region constructor
        public ESDDownloadThumbnail(string thumbCollFiles, ESDImgProcessor.DoImageUpdateCallback imageUpdateCallback)
        {
            this.thumbnailsCollection = thumbCollFiles;
            this._imageUpdateCallback = imageUpdateCallback;
        }

        /// <summary>
        /// download collection of files from server
        /// </summary>
        public void DownloadImageThread2()
        {
            //get downloaded file names
            string userFolder_ = ESDImgProcessor.userFolder;
            string thumbnail_ = thumbnailsCollection.Replace(userFolder_, "");

            //set initla parameters
            string ext_ = string.Empty;
            bool zipped_ = false;

            string localfileName_ = thumbnailsCollection;
            //check if this thumbnail exists
            if (!File.Exists(localfileName_))
            {
                //download file
                ESDImageProcessor.ESDDownloadProcessor ddProc = new ESDImageProcessor.ESDDownloadProcessor();
                byte[] imageData = ddProc.DownloadImageFromWeb(thumbnail_, ref ext_, ref zipped_, ESDImgProcessor.productID);
                // The second existence check skips the write if another thread saved the same file
                // while this download was running.
                if (imageData != null && !File.Exists(localfileName_))
                {
                    //save file to usrFolder if not exists
                    if (zipped_)
                    {
                        //uncompress zipped file
                        ddProc.UnCompressData(localfileName_, imageData);
                    }
                    else
                    {
                        // The save result is not checked; completion is signalled either way.
                        ddProc.SaveImageDataToFile(localfileName_, imageData);
                    }
                }
            }
            //call dowload complete
            this._imageUpdateCallback();
            // The callback has already run whether the file was downloaded, already present or
            // failed, so it means "finished" rather than "succeeded". Other code must lock this
            // same list object for the removal to be serialised.
            lock (ESDImgProcessor.downloadQueueList)
            {
                //remove obj 
                ESDImgProcessor.downloadQueueList.Remove(thumbnailsCollection);
            }
        }


        /// <summary>
        /// constructor 2
        /// </summary>
        /// <param name="thumbCollFiles"></param>
        /// <param name="dwEvent"></param>
        public ESDDownloadThumbnail(string thumbCollFiles, ManualResetEvent dwEvent)
        {
            // Set only by this constructor and used by DownloadImageThread.
            this.thumbnailsCollection = thumbCollFiles;
            this.downloadwEvent = dwEvent;
        }
        #endregion

        #region methods
        /// <summary>
        /// download thumbnails in thread
        /// </summary>
        public void DownloadImageThread()
        {
            //get downloaded file names
            string userFolder_ = ESDImgProcessor.userFolder;
            // Same flow as DownloadImageThread2, but completion is signalled through
            // downloadwEvent instead of the callback.
            string thumbnail_ = thumbnailsCollection.Replace(userFolder_, "");
            
            //set initla parameters
            string ext_ = string.Empty;
            bool zipped_ = false;

            string localfileName_ = thumbnailsCollection;
            //check if this thumbnail exists
            if (!File.Exists(localfileName_))
            {
                //download file
                ESDImageProcessor.ESDDownloadProcessor ddProc = new ESDImageProcessor.ESDDownloadProcessor();
                byte[] imageData = ddProc.DownloadImageFromWeb(thumbnail_, ref ext_, ref zipped_, ESDImgProcessor.productID);
                // The file is re-checked here because another worker may have written it during
                // the download.
                if (imageData != null && !File.Exists(localfileName_))
                {
                    //save file to usrFolder if not exists
                    if (zipped_)
                    {
                        //uncompress zipped file
                        ddProc.UnCompressData(localfileName_, imageData);
                    }
                    else
                    {
                        ddProc.SaveImageDataToFile(localfileName_, imageData);
                    }
                }
            }
            // The event is set before the queue entry is removed, so a waiter woken by it can
            // still briefly see this path in downloadQueueList.
            downloadwEvent.Set();
            lock (ESDImgProcessor.downloadQueueList)
            {
                //remove obj 
                ESDImgProcessor.downloadQueueList.Remove(thumbnailsCollection);
            }
        }
        #endregion
    }
}
