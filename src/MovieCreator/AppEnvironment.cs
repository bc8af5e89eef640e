/*
 * Works out the application's folders, file paths, version strings and log setup from the entry
 * assembly, its attributes and the saved settings. The static constructor runs on the first touch
 * of any member, and App's constructor forces that by setting Load. It opens the log first so
 * later trace lines reach the file, then stores the local data path and makes sure a temp folder
 * exists. Most path properties are rebuilt on every read, and several create their folder as a
 * side effect, tracing and ignoring any failure.
 */
using System;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PelbeTro.Video.Utilities;

namespace MovieCreator
{
    public static class AppEnvironment
    {
        #region Fields

        /// <summary>
        /// Held for the process lifetime so the log stream and its listener stay referenced after
        /// InitLog returns.
        /// </summary>
        private static FileStreamWithBackup _tracerStream = null;
        private static TextWriterTraceListenerWithTime _tracer = null;
        /// <summary>
        /// Assigned by App's constructor; that assignment is the first member access, so it runs
        /// the static constructor before any settings are read.
        /// </summary>
        public static bool Load = false;
        /// <summary>
        /// Relative paths for the sample images, audio and content; these field initializers run
        /// before the static constructor body.
        /// </summary>
        public static string ImageSample1FileName = "Images\\sample1.jpg";
        public static string ImageSample2FileName = "Images\\sample2.jpg";
        public static string ImageSample3FileName = "Images\\sample3.jpg";
        public static string ImageSample4FileName = "Images\\sample4.jpg";
        public static string AudioSampleFileName = "Audio\\sample.wma";
        public static string ContentFileName = "Content.xml";
        public static string ScenesFolderName = "Scenes";
        public static string OverlayFileName = @"Images\sample5.png";
        #endregion

        #region Constructor

        /// <summary>
        /// Static constructor
        /// </summary>
        static AppEnvironment()
        {
            // Initializes environment resources
            InitLog();

            // Init shell extensions folder
            Properties.Settings.Default.LocalAppDataPath = LocalDataPath;

            // Apply application temp folder
            if (string.IsNullOrEmpty(Properties.Settings.Default.AppTempPath))
            {
                // Filled only when no temp path is saved, so a folder already in settings is kept;
                // the default sits inside the versioned local data folder.
                Properties.Settings.Default.AppTempPath = LocalDataPath + Path.DirectorySeparatorChar + "Temp";
            }

            // Create temp path if not exists
            if (!Directory.Exists(Properties.Settings.Default.AppTempPath))
            {
                // A failure to create the folder is traced and startup goes on, so code using the
                // temp path must cope with the folder being absent.
                try
                {
                    Directory.CreateDirectory(Properties.Settings.Default.AppTempPath);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Failed to create temp path " + Properties.Settings.Default.AppTempPath + " : " + ex.Message);
                }
            }
        }

        #endregion

        #region Properties

        public static string AppPath
        {
            get
            {
                // The folder holding the entry executable, which need not be the current
                // directory.
                return (Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
            }
        }

        public static string AppName
        {
            get
            {
                return Properties.Settings.Default.ApplicationName;
            }
        }

        public static string SerialKeyPath
        {
            get
            {
                // A shared serial folder name, when set, replaces the internal name and serial
                // folder levels, e.g. CommonAppData\Company\Shared\3.0\Serial.txt instead of
                // CommonAppData\Company\Internal\Serial\3.0\Serial.txt.
                if (!string.IsNullOrEmpty(Properties.Settings.Default.CommonSerialFolder))
                {
                    return (Environment.GetFolderPath(
                        Environment.SpecialFolder.CommonApplicationData) +
                        Path.DirectorySeparatorChar + CompanyName +
                        Path.DirectorySeparatorChar + Properties.Settings.Default.CommonSerialFolder +
                        Path.DirectorySeparatorChar + MajorVersion +
                        Path.DirectorySeparatorChar + "Serial.txt");
                }
                else
                {
                    return (Environment.GetFolderPath(
                        Environment.SpecialFolder.CommonApplicationData) +
                        Path.DirectorySeparatorChar + CompanyName +
                        Path.DirectorySeparatorChar + Properties.Settings.Default.ApplicationInternalName +
                        Path.DirectorySeparatorChar + Properties.Settings.Default.SerialFolder +
                        Path.DirectorySeparatorChar + MajorVersion +
                        Path.DirectorySeparatorChar + "Serial.txt");
                }
            }
        }

        public static string AppCommonFiles
        {
            get
            {
                // Ends with a separator, so callers can append a file name directly.
                return (Environment.GetFolderPath(
                    Environment.SpecialFolder.CommonProgramFiles) +
                    Path.DirectorySeparatorChar + CompanyName +
                    Path.DirectorySeparatorChar + Properties.Settings.Default.ApplicationInternalName +
                    Path.DirectorySeparatorChar + MajorVersion +
                    Path.DirectorySeparatorChar);
            }
        }

        public static string CompanyName
        {
            get
            {
                // Read from the entry assembly's company attribute; the fixed name below is
                // returned only when that attribute is missing.
                AssemblyCompanyAttribute attribute =
                    Attribute.GetCustomAttribute(
                        Assembly.GetEntryAssembly(),
                        typeof(AssemblyCompanyAttribute))
                    as AssemblyCompanyAttribute;
                if (attribute != null)
                {
                    return attribute.Company;
                }
                return "CylaRia";
            }
        }

        public static string LocalDataPath
        {
            get
            {
                string path = Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData);
                // Each level narrows the folder: company, internal application name, then major
                // version, so all builds sharing a major version share one data folder.
                path += Path.DirectorySeparatorChar + CompanyName;
                path += Path.DirectorySeparatorChar + Properties.Settings.Default.ApplicationInternalName;
                path += Path.DirectorySeparatorChar + MajorVersion;

                // Ensure key directories exists
                if (!Directory.Exists(path))
                {
                    // Created on any read that finds it missing; a failure is only traced and the
                    // path is still returned.
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Could not create application local data directory : " + ex.Message);
                    }
                }
                // The trailing separator lets callers append a name straight away.
                return path + Path.DirectorySeparatorChar;
            }
        }

        public static string LocalAddinsPath
        {
            get
            {
                // App startup stores this in settings and deletes it when no other instance of the
                // same executable is running.
                return (Path.Combine(LocalDataPath, Properties.Settings.Default.AddInsFolder));
            }
        }

        public static string LocalUpdatePath
        {
            get
            {
                string path = LocalDataPath +
                    Path.DirectorySeparatorChar + "Update";
                // Unlike LocalDataPath, the returned path has no trailing separator.
                if (!Directory.Exists(path))
                {
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Failed to create update folder :" + ex.Message);
                    }
                }
                return path;
            }
        }

        public static string AppDataPath
        {
            get
            {
                return (AppPath + Path.DirectorySeparatorChar + Properties.Settings.Default.DataPath);
            }
        }

        public static string MajorVersion
        {
            get
            {
                Version v = Assembly.GetEntryAssembly().GetName().Version;
                return (v.Major.ToString() + ".0");
            }
        }

        public static string AppVersion
        {
            get
            {
                Version v = Assembly.GetEntryAssembly().GetName().Version;
                return (v.Major.ToString() + "." + v.Minor.ToString() +
                    "." + v.Build.ToString());
            }
        }

        public static ImageSource StartButtonSource
        {
            get
            {
                try
                {
                    AssemblyName name = AssemblyName.GetAssemblyName(
                        Path.Combine(
                            AppPath,
                            Properties.Settings.Default.SkinFile));

                    return new BitmapImage(
                        new Uri(
                            "pack://application:,,,/" +
                            name.Name +
                            ";Component/" +
                            Properties.Settings.Default.StartButtonBackground));

                }
                catch (Exception)
                {
                    // Any failure, such as a missing skin file or a bad resource name, gives null,
                    // so callers get no image instead of an exception.
                    return null;
                }
            }
        }

        public static string LogFilePath
        {
            get
            {
                return LocalDataPath + Path.DirectorySeparatorChar + "MovieCreator.log";
            }
        }

        #endregion

        #region Tools

        /// <summary>
        /// Initializes trace information and log files
        /// </summary>
        private static void InitLog()
        {
            try
            {
                // Opened in append mode so entries from earlier sessions stay; the size limit
                // comes from settings.
                _tracerStream = new FileStreamWithBackup(LogFilePath, Properties.Settings.Default.LogFileSize,
                    2, FileMode.Append);
                _tracer = new TextWriterTraceListenerWithTime(_tracerStream);
                // AutoFlush writes each trace line at once, so the log stays complete even if the
                // process ends abruptly.
                Trace.AutoFlush = true;
                Trace.Listeners.Add(_tracer);
            }
            catch (Exception)
            {
            }
            // These header lines run even when the file listener could not be created, reaching
            // whatever other listeners exist.
            Assembly thisApp = Assembly.GetEntryAssembly();
            Trace.WriteLine("****** Log started ********");
            Trace.WriteLine(thisApp.FullName + " ( v" + thisApp.GetName().Version + " )");
            Trace.WriteLine(Environment.CurrentDirectory +
                ", Framework v" + Environment.Version + ", " + Environment.OSVersion);
            Trace.WriteLine(Properties.Settings.Default.ApplicationName);
        }

        #endregion
    }
}
