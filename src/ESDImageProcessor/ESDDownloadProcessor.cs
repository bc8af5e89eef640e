/*
 * Handles all web service traffic for images: connectivity probes, the thumbnail count, image and
 * size downloads, and writing the results to disk. Each network call tries the primary URL first
 * and the secondary URL only when the primary fails. Static fields are shared by every instance.
 * disConn counts image downloads that failed on both URLs, and a background watchdog polls it
 * every 500 ms and runs the disconnect callback once it passes 10. The callback is re-armed
 * through ResetDisconnCount. GetThumbnailNumber updates ESDImgProcessor.thumNumPerDW, raises
 * clearCache when the count changes, and then sets the caller's ManualResetEvent.
 */
using System;
using System.Collections.Generic;
using ESDImageProcessor.ESDWebService;
using zlib;
using System.IO;
using Welridex;
using System.Net;
using System.Threading;
using System.Net.NetworkInformation;

namespace ESDImageProcessor
{
    public class ESDDownloadProcessor
    {
        #region
        /// <summary>
        /// Invoked on the watchdog thread, not on the thread that registered it.
        /// </summary>
        public delegate void DisConnectCallback();
        protected DisConnectCallback _disConnectCallback;
        /// <summary>
        /// Stored by GetThumbnailNumberFromServer and set when the count query ends. A second call
        /// before the first finishes replaces it.
        /// </summary>
        private ManualResetEvent connEvent;
        /// <summary>
        /// Overwritten with the result of InitConnectionToServer only when the primary
        /// thumbnail-count call throws.
        /// </summary>
        public static bool connSuccess = true;
        //0:no dowload error; >0:Dowload Error Count
        public static int disConn = 0;
        /// <summary>
        /// Set true by GetThumbnailNumber when the server's thumbnail count differs from the stored
        /// one, signalling that cached images should be discarded.
        /// </summary>
        public static bool clearCache = false;
        #endregion

        #region
        /// <summary>
        /// Arms the watchdog. It fires only while this is true and clears it when firing, so the
        /// callback runs once per arming.
        /// </summary>
        public static bool callback = false;

        /// <summary>
        /// The counter is zeroed before re-arming so the watchdog does not fire again at once on
        /// the old count.
        /// </summary>
        public void ResetDisconnCount()
        {
            Interlocked.Exchange(ref disConn, 0);
            callback = true;
        }

        /// <summary>
        /// The watchdog thread is marked as background, so it does not keep the process alive on
        /// exit.
        /// </summary>
        public void StartWatchdisConnThread(DisConnectCallback disConnCallback)
        {
            _disConnectCallback = disConnCallback;
            callback = true;

            Thread thread = new Thread(new ThreadStart(WatchDisConnectThread));
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();


        }

        public static bool endThread = false;
        /// <summary>
        /// endThread is static and only ever set true, so after this call every watchdog, including
        /// any started later, exits at its next poll where no callback is due.
        /// </summary>
        public void EndWatchdisConnThread()
        {
            endThread = true;
        }

        /// <summary>
        /// Sleeps 500 ms per pass. With the cap in DownloadImageFromWeb, disConn &gt; 10 means the
        /// count reached exactly 11. Because the end check sits in the else branch, a due callback
        /// runs before the thread exits.
        /// </summary>
        private void WatchDisConnectThread()
        {
            while (true)
            {
                Thread.Sleep(500);
                if (disConn > 10 && callback)
                {
                    callback = false;
                    _disConnectCallback();
                }
                else if (endThread)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Probes with HelloWorld, first against the primary URL and then against the secondary. It
        /// returns true if either one answers. The proxy is local, so no URL choice is remembered
        /// and later calls still start with the primary.
        /// </summary>
        public static bool InitConnectionToServer()
        {
            ESDImageProcessor.ESDWebService.ESDWebService ws = new ESDWebService.ESDWebService();
            ws.Url = ESDImgProcessor.pWebserviceURL;
            bool isSuccess = false;
            try
            {
                ws.HelloWorld();
                isSuccess = true;
            }
            catch (Exception ex)
            {
                CSReportError.ReportError("InitConnectionToServer: Connect to primary service failed: Exception:" + ex.Message);
            }
            // The secondary is tried only after the primary threw.
            if (!isSuccess)
            {
                ws.Url = ESDImgProcessor.sWebserviceURL;
                try
                {
                    ws.HelloWorld();
                    isSuccess = true;
                }
                catch (Exception ex)
                {
                    CSReportError.ReportError("InitConnectionToServer: Connect to secondary service failed: Exception:" + ex.Message);
                }
            }

            return isSuccess;
        }

        //init connection to ESD server
        public void InitConnectionToESDServer()
        {
            // Fire-and-forget: the boolean result is discarded and only the error reports remain.
            // The thread is not marked background.
            Thread thread = new Thread(new ThreadStart(MakeConnectionToServer));
            thread.Start();
        }

        /// <summary>
        /// Test web service connection without download custom data
        /// With exception diagnostic to provide feedback as to the possible cause of the failure
        /// </summary>
        public bool IsConnectedToServer
        {
            // Each read blocks on up to two network round trips and returns the same result as
            // InitConnectionToServer. On total failure it also starts an asynchronous diagnostic.
            get
            {
                ESDImageProcessor.ESDWebService.ESDWebService ws = new ESDWebService.ESDWebService();
                ws.Url = ESDImgProcessor.pWebserviceURL;
                bool isSuccess = false;
                try
                {
                    ws.HelloWorld();
                    isSuccess = true;
                }
                catch (Exception ex)
                {
                    CSReportError.ReportError("IsConnectedToServer: Connect to primary service failed: Exception:" + ex.Message);
                }
                if (!isSuccess)
                {
                    ws.Url = ESDImgProcessor.sWebserviceURL;
                    try
                    {
                        ws.HelloWorld();
                        isSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        CSReportError.ReportError("IsConnectedToServer: Connect to secondary service failed: Exception:" + ex.Message);
                    }
                }

                // Action to log a diagnostic of what failed if the connection test failed
                if (!isSuccess)
                {
                    // The checks run in order, and each runs only if the previous one passed: a
                    // request to an external address, a ping to the primary host, then an HTTP
                    // request to the primary URL. The first failure is reported with network
                    // details, and the remaining checks are skipped.
                    Action a = () =>
                    {
                        bool keepTesting = true;
                        WebRequest request = null;
                        WebResponse response = null;
                        if (keepTesting)
                        {
                            try
                            {
                                // This external address is used only to tell whether there is any
                                // internet access at all.
                                request = WebRequest.Create(@"http://www.connectivity-check.example");
                                response = request.GetResponse();
                            }
                            catch (Exception)
                            {
                                CSReportError.ReportError("ESD connection Diagnostic: No Internet Connection available");
                                ReportNetworkInfo();
                                keepTesting = false;
                            }
                            finally
                            {
                                if (response != null)
                                {
                                    response.Close();
                                }
                                response = null;
                                request = null;
                            }
                        }

                        if (keepTesting)
                        {
                            Uri uri = new Uri(ESDImageProcessor.ESDImgProcessor.pWebserviceURL);
                            Ping ping = new Ping();
                            // Pings the host part of the primary URL, so a failure here separates
                            // a missing route to the server from an HTTP-level problem.
                            PingReply pingReply = ping.Send(uri.Host);
                            if (pingReply.Status != IPStatus.Success)
                            { CSReportError.ReportError(String.Format("ESD connection Diagnostic: Ping failed: {0}", pingReply.ToString())); ReportNetworkInfo(); keepTesting = false; }
                        }

                        if (keepTesting)
                        {
                            try
                            {
                                request = WebRequest.Create(ESDImageProcessor.ESDImgProcessor.pWebserviceURL);
                                response = request.GetResponse();
                            }
                            catch (Exception)
                            { CSReportError.ReportError("ESD connection Diagnostic: HTTP request to primary web service failed"); ReportNetworkInfo(); keepTesting = false; }
                            finally
                            {
                                if (response != null)
                                {
                                    response.Close();
                                }
                                response = null;
                                request = null;
                            }
                        }
                    };
                    // BeginInvoke runs the diagnostic on a thread-pool thread, so the getter
                    // returns isSuccess without waiting for the checks.
                    a.BeginInvoke(null, null);
                }

                return isSuccess;
            }
        }

        /// <summary>
        /// Sends a single report that lists the host's IP addresses, then, for each interface, its
        /// DNS suffix, DNS servers and gateways when it is up, or a "down" line otherwise.
        /// </summary>
        private void ReportNetworkInfo()
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                String networkInfo = "ESD network info:\r\n";
                networkInfo += "\tIP:\r\n";
                string hostName = Dns.GetHostName();
                IPHostEntry ipCollection = Dns.GetHostEntry(hostName);
                // Lists the addresses that DNS resolves for the local host name, which may differ
                // from the per-interface addresses.
                foreach (IPAddress ip in ipCollection.AddressList)
                {
                    networkInfo += String.Format("\t\t{0}\r\n", ip);
                }
                networkInfo += "\tNetworks:\r\n";
                foreach (NetworkInterface netInterface in interfaces)
                {
                    if (netInterface.OperationalStatus == OperationalStatus.Up)
                    {
                        networkInfo += String.Format("\t\tNetwork: [{0}]:\r\n", netInterface.Name);
                        IPInterfaceProperties properties = netInterface.GetIPProperties();
                        networkInfo += String.Format("\t\t\tDNS:[{0}]\r\n", properties.DnsSuffix);
                        foreach (IPAddress ip in properties.DnsAddresses)
                        {
                            networkInfo += String.Format("\t\t\t\t{0}\r\n", ip);
                        }
                        networkInfo += "\t\t\tGateway:\r\n";
                        foreach (GatewayIPAddressInformation gateway in properties.GatewayAddresses)
                        {
                            networkInfo += String.Format("\t\t\t\t{0}\r\n", gateway.Address);
                        }
                    }
                    else
                    { networkInfo += String.Format("\t\tNetwork: [{0}] is down\r\n", netInterface.Name); }
                }
                CSReportError.ReportError(networkInfo);
            }
            else
            { CSReportError.ReportError("ESD network info: No available network"); }
        }

        /// <summary>
        /// Runs the count query on a background thread. The catch sets the event when the thread
        /// cannot be started, so a waiting caller is not left blocked on that path.
        /// </summary>
        public void GetThumbnailNumberFromServer(ManualResetEvent connetionEvent)
        {
            try
            {
                connEvent = connetionEvent;
                Thread thread = new Thread(new ThreadStart(GetThumbnailNumber));
                thread.IsBackground = true;
                thread.Start();
            }
            catch (Exception)
            {
                connEvent.Set();
            }
        }

        /// <summary>
        /// Example: if thumNumPerDW is 20 and the server returns 24, it becomes 24 and clearCache
        /// is set. A return of 20, or of 0 after a failure, changes nothing.
        /// </summary>
        private void GetThumbnailNumber()
        {
            ESDWebService.ESDWebService ws = new ESDWebService.ESDWebService();
            ws.Url = ESDImgProcessor.pWebserviceURL;
            int thumNum = 0;

            try
            {
                thumNum = ws.GetThumbnailsCount(ESDImgProcessor.productID, ESDImgProcessor.productLine);
            }
            catch (Exception ex)
            {
                CSReportError.ReportError("GetThumbnailNumber: Connect to primary service failed: Exception:" + ex.Message);
                // After a failure, connectivity is re-probed and recorded in connSuccess; thumNum
                // stays 0, so the stored count is kept.
                connSuccess = InitConnectionToServer();
            }
            if (thumNum != ESDImgProcessor.thumNumPerDW && thumNum > 0)
            {
                ESDImgProcessor.thumNumPerDW = thumNum;
                //clear local image cache
                clearCache = true;
            }
            // Set after the update, so a caller woken by the event sees the new count and flag.
            connEvent.Set();
        }

        private void MakeConnectionToServer()
        {
            InitConnectionToServer();
        }

        /// <summary>
        /// Download Thumbnail File from web
        /// </summary>
        /// <param name="downLoadFileName">FileName</param>
        /// <param name="ext">return an extension for thumbnail</param>
        /// <returns>Thumbnail File</returns>
        public byte[] DownloadImageFromWeb(string downLoadFileName, ref string ext, ref bool zipped, int productID)
        {
            // Counts exceptions across at most two attempts; a value of 2 means both the primary
            // and the secondary URL threw.
            int retry = 0;
            byte[] result = null;
            ESDWebService.ESDWebService ws = new ESDWebService.ESDWebService();
            ws.Url = ESDImgProcessor.pWebserviceURL;
            while (true)
            {
                try
                {
                    result = ws.DownloadImageData(productID, ESDImgProcessor.productLine, downLoadFileName, ref ext, ref zipped);
                }
                catch (Exception ex)
                {
                    retry++;
                    CSReportError.ReportError("DownloadImageFromWeb Exception:" + ex.ToString());
                }
                // Stops after data arrives or once the secondary has been tried. A null result
                // without an exception also moves on to the secondary.
                if (result != null || ws.Url != ESDImgProcessor.pWebserviceURL)
                {
                    break;
                }
                else
                {
                    //route to second url
                    ws.Url = ESDImgProcessor.sWebserviceURL;
                    CSReportError.ReportError("Can't download from Url:" + ESDImgProcessor.pWebserviceURL + "  try Url:" + ESDImgProcessor.sWebserviceURL);
                }
            }
            //set disconnction flag
            if (retry == 2)
            {
                // Example: if both URLs throw, the count goes up by one, to at most 11. If the
                // primary throws and the secondary returns data, retry is 1 and the count is reset
                // to 0.
                if (disConn < 11)
                {
                    Interlocked.Increment(ref disConn);
                }
            }
            else
            {
                if (disConn > 0)
                {
                    Interlocked.Exchange(ref disConn, 0);
                }
            }
            return result;

        }

        /// <summary>
        /// Dowload File Size for one container
        /// </summary>
        /// <param name="layOut"></param>
        /// <returns></returns>
        public int DownloadFileSize(Dictionary<string, int> downloadList, bool layOut)
        {
            // Precondition: downloadList holds no more than maxNumGrapsPerLyt keys, or filling
            // fileList throws. The service fills fileList and sizeList by ref and returns an entry
            // count. The list is then rebuilt from the reply, with duplicate names skipped, and
            // the return value is the sum of the distinct sizes; product ID 0 is sent here.
            // Example: a reply of a, b, a with sizes 10, 20, 30 gives {a:10, b:20} and a return
            // value of 30.
            int retVal = 0;
            string[] fileList = new string[ESDImgProcessor.maxNumGrapsPerLyt];
            int[] sizeList = new int[ESDImgProcessor.maxNumGrapsPerLyt];
            int index = 0;
            foreach (string key in downloadList.Keys)
            {
                fileList[index++] = key;
            }
            ESDWebService.ESDWebService ws = new ESDWebService.ESDWebService();
            ws.Url = ESDImgProcessor.pWebserviceURL;
            while (true)
            {
                int count = 0;
                try
                {

                    count = ws.DownloadFileSize(0, ESDImgProcessor.productLine, ref fileList, ref sizeList, layOut);
                    //re-organize
                    if (count > 0)
                    {
                        //clear downLoaded
                        downloadList.Clear();
                        // The list is cleared only when the reply has entries, so a failed or
                        // empty call leaves the caller's list unchanged.
                        for (index = 0; index < count; index++)
                        {
                            if (!downloadList.ContainsKey(fileList[index]))
                            {
                                downloadList.Add(fileList[index], sizeList[index]);
                                retVal += sizeList[index];
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    CSReportError.ReportError("DownloadImageFromWeb Exception:" + e.ToString());
                }
                // A count of 0, whether from an exception or an empty reply, triggers one retry on
                // the secondary URL.
                if (count != 0 || ws.Url != ESDImgProcessor.pWebserviceURL)
                {
                    break;
                }
                else
                {
                    //route to second url
                    ws.Url = ESDImgProcessor.sWebserviceURL;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns false on any exception after reporting it. A partial file may remain, because
        /// FileMode.Create has already created or truncated the target.
        /// </summary>
        public bool UnCompressData(string targetImgFile, byte[] compressData)
        {
            bool retVal = true;
            FileStream tragetFile = null;
            MemoryStream source = null;
            ZOutputStream outFile = null;
            try
            {
                string direc_ = Path.GetDirectoryName(targetImgFile);
                if (!Directory.Exists(direc_))
                {
                    Directory.CreateDirectory(direc_);
                }
                // Any existing file at the target path is overwritten.
                tragetFile = new FileStream(targetImgFile, FileMode.Create);

                outFile = new ZOutputStream(tragetFile);
                source = new MemoryStream(compressData);

                // Feeds the compressed bytes to ZOutputStream in 2000-byte chunks; the stream
                // inflates them and writes the output to the file.
                byte[] buf = new byte[2000];
                int count;
                while ((count = source.Read(buf, 0, 2000)) > 0)
                {
                    outFile.Write(buf, 0, count);
                }
                // Flushing before the close pushes any remaining inflated output into the file
                // stream.
                outFile.Flush();
            }
            catch (Exception ex)
            {
                CSReportError.ReportError("GetGraphicFromWeb Exception:" + ex.ToString());
                retVal = false;
            }
            finally
            {
                // The zlib stream is closed before the file so that it can finish writing into an
                // open FileStream.
                if (outFile != null)
                {
                    outFile.Close();
                }
                if (source != null)
                {
                    source.Close();
                }
                if (tragetFile != null)
                {
                    tragetFile.Close();
                }
            }
            return retVal;
        }

        /// <summary>
        /// save dowload image data to image file
        /// </summary>
        /// <param name="targetImgFile"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SaveImageDataToFile(string targetImgFile, byte[] data)
        {
            // Writes only when the target does not exist yet. An existing file returns false
            // without being touched, so false means "not written" rather than always an error.
            bool retVal = false;
            if (!File.Exists(targetImgFile))
            {
                FileStream outFile = null;
                try
                {
                    string direc_ = Path.GetDirectoryName(targetImgFile);
                    if (!Directory.Exists(direc_))
                    {
                        Directory.CreateDirectory(direc_);
                    }
                    outFile = new FileStream(targetImgFile, FileMode.Create, FileAccess.Write);
                    outFile.Write(data, 0, data.Length);
                    retVal = true;
                }
                catch (Exception ex)
                {
                    retVal = false;
                    CSReportError.ReportError("SaveImageDataToFile Exception:" + ex.ToString());
                }
                finally
                {
                    if (outFile != null)
                    {
                        outFile.Close();
                    }
                }
            }
            return retVal;
        }
        #endregion
    }
}
