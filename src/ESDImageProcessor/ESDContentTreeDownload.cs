/*
 * Keeps local content files in step with the server by comparing or sending SHA-1 hashes of them.
 * Contentsynchronization is the entry point: if a file is missing under the user folder, it first
 * copies the matching file from the app folder, then calls UpdateFileFromOnline. That method sends
 * the local hash (null when there is no file) with the server-relative path and writes any bytes
 * that come back over the local file. CompareFileHash instead checks the local hash against the
 * one the service returns for the path relative to the app folder. Every method reads the service
 * URL, product ID, product line and folder roots from static fields on ESDImgProcessor and creates
 * a fresh service proxy per call.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using ESDImageProcessor.ESDWebService;
using System.Linq;

namespace ESDImageProcessor
{
    public class ESDContentTreeDownload
    {
        /// <summary>
        /// Hashes the file's whole contents as a 20-byte SHA-1 digest, or returns null when the
        /// file does not exist; errors while opening or reading are not caught here and reach the
        /// caller.
        /// </summary>
        public static byte[] GetFileHash(string fileName)
        {
            byte[] hash = null;
            if (File.Exists(fileName))
            {
                // Both the algorithm and the stream are disposed when the block ends, so the file
                // handle is released before the hash is returned.
                using (HashAlgorithm hashAlgorithm = new SHA1Managed())
                using (Stream file = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    hash = hashAlgorithm.ComputeHash(file);
                }
            }
            return hash;
        }

        /// <summary>
        /// Asks the primary service for the stored hash of the given server-relative name. Any
        /// exception is swallowed, so a null result can mean a failed call as well as a null reply.
        /// </summary>
        public static byte[] GetOnlineHash(string fileName)
        {
            byte[] hash = null;
            try
            {
                ESDWebService.ESDWebService ws = new ESDWebService.ESDWebService();
                ws.Url = ESDImageProcessor.ESDImgProcessor.pWebserviceURL;
                hash = ws.DownloadContentFileHash(ESDImageProcessor.ESDImgProcessor.productID,
                    ESDImageProcessor.ESDImgProcessor.productLine,
                    fileName);
            }
            catch (Exception e) { }
            return hash;
        }

        /// <summary>
        /// Joins path and fileName with "//" and derives the server name by removing the app
        /// folder. For example, path "C:\App\content" with fileName "a.xml" and appFolder "C:\App"
        /// gives "\content//a.xml". The result is true only when both hashes exist and match byte
        /// for byte, so a missing local file and a failed lookup both give false.
        /// </summary>
        public static bool CompareFileHash(string path, string fileName)
        {
            string fullName = path + "//" + fileName;
            byte[] fHash = GetFileHash(fullName);
            // Replace removes every occurrence of appFolder, not just a leading one.
            string newfName = fullName.Replace(ESDImageProcessor.ESDImgProcessor.appFolder, "");
            byte[] oHash = GetOnlineHash(newfName);
            if (fHash == null || oHash == null)
                return false;
            return fHash.SequenceEqual(oHash);
        }

        /// <summary>
        /// Returns true only when the service sent back bytes and they were written without an
        /// exception. A null reply leaves the local file untouched and returns false.
        /// </summary>
        public static bool UpdateFileFromOnline(string fullPath)
        {
            bool retVal = false;
            byte[] fHash = GetFileHash(fullPath);
            // The server name here is derived by removing the user folder, whereas CompareFileHash
            // removes the app folder.
            string newfName = fullPath.Replace(ESDImageProcessor.ESDImgProcessor.userFolder, "");
            try
            {
                ESDWebService.ESDWebService ws = new ESDWebService.ESDWebService();
                ws.Url = ESDImageProcessor.ESDImgProcessor.pWebserviceURL;
                byte[] fileData = ws.DownloadContentFile(ESDImageProcessor.ESDImgProcessor.productID,
                    ESDImageProcessor.ESDImgProcessor.productLine,
                    newfName,
                    fHash);
                if (fileData != null)
                {
                    // The parent directory is created first because opening a FileStream fails
                    // when its directory does not exist.
                    if (!Directory.Exists(Path.GetDirectoryName(fullPath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                    }
                    using (Stream outFile = new FileStream(fullPath, FileMode.Create, FileAccess.Write))
                    {
                        outFile.Write(fileData, 0, fileData.Length);
                        // Set only after Write returns, so a failed write leaves the result false;
                        // FileMode.Create has already truncated any existing file by then.
                        retVal = true;
                    }
                }
            }
            catch (Exception e) { }
            return retVal;
        }

        /// <summary>
        /// Returns the result of the online update. The local copy only seeds a missing user file,
        /// and the online step runs even when the copy failed or no app file existed; in that case
        /// it sends a null hash.
        /// </summary>
        public static bool Contentsynchronization(string fileName)
        {
            //file not exists under user domain
            if (!File.Exists(fileName))
            {
                //check if file exists under app domain
                string appName = fileName.Replace(ESDImageProcessor.ESDImgProcessor.userFolder, ESDImageProcessor.ESDImgProcessor.appFolder);
                // appName is the same path with the user folder swapped for the app folder, so the
                // app folder acts as a read-only source of default copies.
                if (File.Exists(appName))
                {
                    //copy from local
                    try
                    {
                        //create directory if not exist
                        if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                        }
                        // File.Copy without overwrite throws if the target appeared after the
                        // existence check; the empty catch then leaves whatever file is already
                        // there.
                        File.Copy(appName, fileName);
                    }
                    catch (Exception e) { }
                }

            }
            // Runs whether or not the user file existed beforehand, so existing files are also
            // checked against the server.
            return UpdateFileFromOnline(fileName);

        }
    }
}
