/*
 * Checks for application updates by comparing a three-part version read from a local XML info file
 * and a web XML info file, and launches the setup program at WebSetupPath. LocalInfoPath,
 * WebInfoPath and WebSetupPath must be set before HasUpdate, GetUpdateAttribute or the instance
 * DoUpdate are called.
 */
using System.Xml;
using System.Diagnostics;

namespace PelbeTro.Net
{
    public class Update
    {
        /// <summary>
        /// Gets or sets the folder where updates are staged before they are installed.
        /// </summary>
        public static string TemporaryUpdatePath { get; set; }

        /// <summary>
        /// Runs a staged update of the application at applicationPath. Returns true when an
        /// updater took over and the application must exit.
        /// </summary>
        public static bool DoUpdate(string applicationPath)
        {
            // Stand-in for the update service: no updater runs here, so the application goes on.
            return false;
        }

        private string _localInfoPath;
        public string LocalInfoPath
        {
            get { return _localInfoPath; }
            set { _localInfoPath = value; }
        }

        private string _webInfoPath;
        public string WebInfoPath
        {
            get { return _webInfoPath; }
            set { _webInfoPath = value; }
        }

        private string _webSetupPath;
        public string WebSetupPath
        {
            get { return _webSetupPath; }
            set { _webSetupPath = value; }
        }

        /// <summary>
        /// Reads the Version attribute of the second node read from the XML and keeps at most three
        /// dot-separated parts; missing or non-numeric parts stay 0, so "2.1" yields {2,1,0}.
        /// </summary>
        private int[] ReadVersion(string uri)
        {
            var versionNumbers = new int[3];
            var xmlSettings = new XmlReaderSettings();
            xmlSettings.IgnoreComments = true;
            xmlSettings.IgnoreWhitespace = true;
            using (var reader = XmlReader.Create(uri, xmlSettings))
            {
                reader.Read();
                reader.Read(); //Version
                var versionString = reader.GetAttribute("Version");
                var sparts = versionString.Split(".".ToCharArray());

                var i = 0;
                foreach (var s in sparts)
                {
                    if (i >= versionNumbers.Length)
                        break;
                    int.TryParse(s, out versionNumbers[i]);
                    i++;
                }
            }
            return versionNumbers;            
        }

        /// <summary>
        /// Compares the versions part by part, starting with the first part, and the first part
        /// that differs decides. For example, local 1.4.9 against web 1.5.0 returns true at the
        /// second part, and equal versions return false.
        /// </summary>
        public bool HasUpdate()
        {
            var localVersion = ReadVersion(_localInfoPath);
            var webVersion = ReadVersion(_webInfoPath);

            for (var i = 0; i < localVersion.Length; i++)
            {
                if (webVersion.Length > i && localVersion[i] < webVersion[i])
                {
                    return true;
                }
                if (webVersion.Length > i && localVersion[i] > webVersion[i])
                {
                    return false;
                }
            }
            return false;
        }

        public string GetUpdateAttribute(string attribute)
        {
            var attrString = string.Empty;
            var xmlSettings = new XmlReaderSettings();
            xmlSettings.IgnoreComments = true;
            xmlSettings.IgnoreWhitespace = true;
            // Reads from the same node position as ReadVersion, but in the web info file, and
            // returns null when that node lacks the attribute.
            using (var reader = XmlReader.Create(_webInfoPath, xmlSettings))
            {
                reader.Read();
                reader.Read(); //Version
                attrString = reader.GetAttribute(attribute);
            }

            return attrString;
        }

        public void DoUpdate()
        {
            // Starts the program at WebSetupPath and releases the Process object's resources
            // without waiting for the program to finish.
            var app = new Process();
            app.StartInfo.FileName = _webSetupPath;
            app.Start();
            app.Close();            
        }


    }
}
