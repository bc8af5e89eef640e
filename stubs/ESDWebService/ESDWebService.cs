// Stand-in for the client proxy of the ESD web service (the download server of the ESD edition; its proxy
// stands nowhere in the code). There is no server behind it: Url has no address built in (the callers set
// it from the PrimaryWebURL/SecondaryWebURL settings) and every call fails with a WebException, as a call
// to an unreachable service does.
using System.Net;

namespace ESDImageProcessor.ESDWebService
{
    public class ESDWebService
    {
        public string Url { get; set; }

        public string HelloWorld()
        {
            throw NotReachable();
        }

        public int GetThumbnailsCount(int productID, string productLine)
        {
            throw NotReachable();
        }

        public byte[] DownloadImageData(int productID, string productLine, string fileName, ref string ext, ref bool zipped)
        {
            throw NotReachable();
        }

        public int DownloadFileSize(int productID, string productLine, ref string[] fileList, ref int[] sizeList, bool layOut)
        {
            throw NotReachable();
        }

        public byte[] DownloadContentFileHash(int productID, string productLine, string fileName)
        {
            throw NotReachable();
        }

        public byte[] DownloadContentFile(int productID, string productLine, string fileName, byte[] fileHash)
        {
            throw NotReachable();
        }

        private WebException NotReachable()
        {
            return new WebException("The ESD web service is not reachable: " + Url, WebExceptionStatus.ConnectFailure);
        }
    }
}
