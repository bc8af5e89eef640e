/*
 * Tests the PelbeTro.IO FileManager through registered schemes. A zip archive assigned by URI is
 * listed and read as folders and files. An HttpFileSystem assigned to a local HttpListener prefix
 * turns Save into an HTTP PUT. Each scheme is unassigned in finally because FileManager.Current is
 * shared. The last test checks that FileInfo and DirectoryInfo take the final path segment as
 * their name.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using PelbeTro.IO;
using Xunit;

namespace PelbeTro.Tests
{
    public class FileManagerTests
    {
        [Fact]
        public void ZipArchiveIsBrowsedAndReadAsAFileSystem()
        {
            string zip = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
            // This repetitive 500-character text is deflated by default, while top.txt is stored
            // with NoCompression, so both kinds of entry get read back.
            string text = new string('a', 250) + new string('b', 250);
            using (var stream = new FileStream(zip, FileMode.Create))
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(archive.CreateEntry("photos/x/readme.txt").Open()))
                    writer.Write(text);
                using (var writer = new StreamWriter(archive.CreateEntry("top.txt", CompressionLevel.NoCompression).Open()))
                    writer.Write("top");
            }
            try
            {
                FileManager.Current.Assign("ziptest", new Uri(zip));

                Assert.Equal(new[] { "ziptest://x" }, FileManager.Current.GetDirectories("ziptest://photos", false));
                Assert.Contains("ziptest://top.txt", FileManager.Current.GetFiles2("ziptest://", ".*", true));
                Assert.True(FileManager.Current.Exists("ziptest://photos/x/readme.txt"));
                using (var reader = new StreamReader(FileManager.Current.Read("ziptest://photos/x/readme.txt")))
                    Assert.Equal(text, reader.ReadToEnd());
                using (var reader = new StreamReader(FileManager.Current.Read("ziptest://top.txt")))
                    Assert.Equal("top", reader.ReadToEnd());
            }
            finally
            {
                FileManager.Current.Desassign("ziptest");
                File.Delete(zip);
            }
        }

        [Fact]
        public void SavingThroughAnHttpSourcePutsTheDataAtThePath()
        {
            // Binding to port 0 lets the system pick a free port, which is released at once so
            // that HttpListener can take it.
            var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string prefix = "http://localhost:" + ((IPEndPoint)port.LocalEndpoint).Port + "/photos/";
            port.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // Serves exactly one request on a worker and reports its method, path and body as one
            // space-separated string.
            Task<string> received = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                    body = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + reader.ReadToEnd();
                // Closing the response answers the client; without it the request would stay open.
                context.Response.Close();
                return body;
            });
            try
            {
                FileManager.Current.Assign("httptest", new HttpFileSystem(new Uri(prefix)));
                FileManager.Current.Save(new MemoryStream(new byte[] { 104, 105 }), "httptest://a.txt");
                // The wait is bounded, so a request that never arrives fails the test instead of
                // hanging it.
                Assert.True(received.Wait(10000));
                Assert.Equal("PUT /photos/a.txt hi", received.Result);
            }
            finally
            {
                FileManager.Current.Desassign("httptest");
                listener.Close();
            }
        }

        [Fact]
        public void PathInfosTakeTheLastSegment()
        {
            Assert.Equal("photo.jpg", new PelbeTro.IO.FileInfo("dir/photo.jpg").Name);
            // The trailing slash is ignored, so the directory name is the last real segment.
            Assert.Equal("b", new PelbeTro.IO.DirectoryInfo("a/b/").Name);
            Assert.Throws<ArgumentNullException>(() => new PelbeTro.IO.FileInfo(null));
        }
    }
}
