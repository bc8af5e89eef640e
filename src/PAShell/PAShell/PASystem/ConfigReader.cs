/*
 * Reads and writes application settings from one of two sources. The first is registry keys under
 * HKLM and HKCU rooted at ConfigRoot; the second is appSettings in the application config file,
 * used when configfile is true. ConfigRoot, AssemblyTitle and ProductName derive the registry path
 * from assembly attributes or from appSettings, and the settings getters build their key paths
 * from ConfigRoot. In registry mode, a missing key or value, or one of another kind, gives a
 * default (null, 0 or empty string) instead of an exception, and the setters swallow failures.
 * Only some methods check configfile: the user-level string and binary methods and all setters
 * always use the registry.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace PAShell.PASystem
{
    public static class ConfigReader
    {

        /// <summary>
        /// Company name used in the registry path.
        /// </summary>
        public static readonly string CompanyName = "WelriDex";

        /// <summary>
        /// Registry path relative to the hive, for example "SOFTWARE\WelriDex\Title". In
        /// config-file mode, both names come from appSettings.
        /// </summary>
        public static string ConfigRoot
        {
            get
            {
                if (configfile == false)
                    return string.Format("SOFTWARE\\{0}\\{1}", CompanyName, AssemblyTitle);
                else
                    return string.Format("SOFTWARE\\{0}\\{1}", ConfigurationManager.AppSettings["CompanyName"], ConfigurationManager.AppSettings["AssemblyTitle"]);
            }
        }

        public static string ProductName
        {
            get
            {
                if (configfile == false)
                {
                    // Fallback used when the assembly has no AssemblyProduct attribute or its
                    // Product is empty.
                    string result = "strProductName";

                    // GetExecutingAssembly is the assembly that contains ConfigReader, so its
                    // attributes are read rather than those of the entry program.
                    object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                    if (attributes.Length > 0)
                    {
                        AssemblyProductAttribute titleAttribute = (AssemblyProductAttribute)attributes[0];
                        if (titleAttribute.Product != "")
                        {
                            result = titleAttribute.Product;
                        }
                    }
                    return result;
                }
                else
                    return ConfigurationManager.AppSettings["CompanyName"];
            }
        }

        public static string AssemblyTitle
        {
            get
            {
                if (configfile == false)
                {
                    // The title falls back to ProductName. With neither attribute set, ConfigRoot
                    // in registry mode ends in the literal "strProductName".
                    string result = ProductName;

                    object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                    if (attributes.Length > 0)
                    {
                        AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                        if (titleAttribute.Title != "")
                        {
                            result = titleAttribute.Title;
                        }
                    }
                    return result;
                }
                else
                    return ConfigurationManager.AppSettings["AssemblyTitle"];
            }
        }

        public static string GetProductVersionStringFromAssemblyInfo()
        {
            Assembly asem = Assembly.GetExecutingAssembly();
            // Returns the four-part Version (major.minor.build.revision) of the assembly
            // containing ConfigReader.
            string version = asem.GetName().Version.ToString();
            return version;
        }
        /// <summary>
        /// Set to true to read settings from the application config file instead of the registry.
        /// </summary>
        public static bool configfile = false;
        /// <summary>
        /// Get config value.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static object GetConfigValue(string path, string key)
        {
            // In registry mode, path is a backslash-separated chain of subkeys below
            // HKLM\ConfigRoot, walked one level at a time. For example, path "Developer" and key
            // "ProductID" read value ProductID of HKLM\ConfigRoot\Developer. A null or empty key,
            // a missing root or any missing subkey gives null. In config-file mode, path is
            // ignored and key is looked up in appSettings.
            if (configfile == false)
            {
                if (!string.IsNullOrEmpty(key))
                {
                    RegistryKey root = Registry.LocalMachine.OpenSubKey(ConfigRoot, false);
                    if (root != null)
                    {
                        bool ret = false;
                        if (!string.IsNullOrEmpty(path))
                        {

                            // Leading and trailing separators are trimmed, so "\Developer\" yields
                            // the single segment "Developer".
                            path = path.Trim(System.IO.Path.DirectorySeparatorChar);
                            string[] dirs = path.Split(System.IO.Path.DirectorySeparatorChar);
                            foreach (string dirkey in dirs)
                            {
                                RegistryKey subkey = root.OpenSubKey(dirkey);
                                // Each parent is closed as soon as its child is opened, so at most
                                // one handle is held and root ends as the deepest key.
                                root.Close();
                                root = subkey;
                                if (root == null)
                                {
                                    // A missing segment ends the walk with root null. ret then
                                    // skips the read, and the method falls through to return null.
                                    ret = true;
                                    break;
                                }
                            }
                        }
                        if (ret == false)
                        {
                            // GetValue returns null for a missing value. The raw object is
                            // returned, so callers cast it with as to the type they expect.
                            object o = root.GetValue(key);
                            root.Close();
                            return o;
                        }

                    }
                }
            }
            else
                return ConfigurationManager.AppSettings[key];

            return null;
        }

        public static object GetConfigValue(string key)
        {
            // Reads a value directly under HKLM\ConfigRoot, or the appSettings entry named key in
            // config-file mode.
            return GetConfigValue(null, key);
        }

        /// <summary>
        /// Try to get the application data folder. If it doesn't exist,
        /// it will be created.
        /// </summary>
        /// <returns>Data folder.
        /// <remarks>No back-slash(\) is appended to the string.</remarks></returns>
        public static string GetAppDataFolder()
        {
            string appFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The folder is LocalApplicationData\CompanyName\AssemblyTitle. It uses the
            // CompanyName field even in config-file mode, where ConfigRoot takes the company name
            // from appSettings instead.
            string result = appFolder + @"\" + CompanyName + @"\" + AssemblyTitle;
            if (!Directory.Exists(result))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(result);
            }

            return result;
        }

        /// <summary>
        /// It adds application data folder to the specified fileName.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetAppDataFileName(string fileName)
        {
            // GetAppDataFolder runs first, so the folder is created as a side effect. "a.xml"
            // becomes "<folder>\a.xml".
            string result = GetAppDataFolder() + @"\" + fileName;
            return result;
        }

        /// <summary>
        /// Get if WMP10 is installed.
        /// </summary>
        /// <returns></returns>
        public static bool IsWMP10Installed()
        {
            bool ret = false;

            // Reads PlayerVersion as comma-separated fields and compares the first field with 10.
            // For example, "9,0,0,1" gives 9 and false. A missing key or value, a single field, or
            // a non-numeric first field also gives false.
            using (RegistryKey regMediaPlayerKey =
                        Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\MediaPlayer\PlayerUpgrade"))
            {
                if (regMediaPlayerKey != null)
                {
                    string verString = regMediaPlayerKey.GetValue("PlayerVersion") as string;
                    if (!string.IsNullOrEmpty(verString))
                    {
                        string[] verArr = verString.Split(new char[1] { ',' });
                        if (verArr.Length > 1)
                        {
                            int verNum = 0;
                            if (int.TryParse(verArr[0], out verNum))
                            {
                                ret = (verNum >= 10);
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Get Dword value.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="subKey"></param>
        /// <returns></returns>
        public static int GetConfigValueDword(string key, string subKey)
        {
            // Reads value subKey of HKLM\ConfigRoot\key, and returns 0 when either name is empty,
            // the key is missing or the value is not a DWORD. In config-file mode only subKey is
            // used: a missing setting converts to 0, and text outside the Int16 range throws.
            if (configfile == false)
            {
                int num = 0;
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(subKey))
                {
                    string path = ConfigRoot + "\\" + key;
                    RegistryKey regDeveloperSettingsKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path, false);
                    if (regDeveloperSettingsKey != null)
                    {
                        // GetValueKind throws if the value is missing. As in the string getter,
                        // this call is wrapped in a try block.
                        try
                        {
                            Microsoft.Win32.RegistryValueKind kind = regDeveloperSettingsKey.GetValueKind(subKey);
                            if (kind == Microsoft.Win32.RegistryValueKind.DWord)
                            {
                                // A DWORD comes back boxed as int, so this cast matches the kind
                                // checked above.
                                num = (int)regDeveloperSettingsKey.GetValue(subKey);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                return num;
            }
            else
                return Convert.ToInt16(ConfigurationManager.AppSettings[subKey]);
        }

        /// <summary>
        /// Get config String.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="subKey"></param>
        /// <returns></returns>
        public static string GetConfigValueString(string key, string subKey)
        {
            // Returns string.Empty when either name is empty, anything is missing, or the value is
            // not REG_SZ; expandable and multi-string values also give empty. In config-file mode,
            // a missing subKey setting returns null, not empty.
            if (configfile == false)
            {
                string str = string.Empty;
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(subKey))
                {
                    string path = ConfigRoot + "\\" + key;
                    RegistryKey regDeveloperSettingsKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path, false);
                    if (regDeveloperSettingsKey != null)
                    {
                        try
                        {
                            Microsoft.Win32.RegistryValueKind kind = regDeveloperSettingsKey.GetValueKind(subKey);
                            if (kind == Microsoft.Win32.RegistryValueKind.String)
                            {
                                str = (string)regDeveloperSettingsKey.GetValue(subKey);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return str;
            }
            else
                return ConfigurationManager.AppSettings[subKey];
        }

        /// <summary>
        /// Set Dword.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="subKey"></param>
        /// <param name="num"></param>
        public static void SetConfigValueDword(string key, string subKey, int num)
        {
            // Writes only to an existing HKLM\ConfigRoot\key; a missing key is not created. This
            // always goes to the registry, whatever configfile says, and any exception is
            // swallowed, so a failed write leaves no trace.
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(subKey))
            {
                string path = ConfigRoot + "\\" + key;

                try
                {
                    RegistryKey regDeveloperSettingsKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path, true);
                    if (regDeveloperSettingsKey != null)
                    {
                        regDeveloperSettingsKey.SetValue(subKey, num, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Set config String.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="subKey"></param>
        /// <param name="str"></param>
        public static void SetConfigValueString(string key, string subKey, string str)
        {
            // Follows the same rules as SetConfigValueDword but stores REG_SZ. A null str makes
            // SetValue throw inside the try, and that exception is ignored.
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(subKey))
            {
                string path = ConfigRoot + "\\" + key;

                try
                {
                    RegistryKey regDeveloperSettingsKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path, true);
                    if (regDeveloperSettingsKey != null)
                    {
                        regDeveloperSettingsKey.SetValue(subKey, str, Microsoft.Win32.RegistryValueKind.String);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Get user config string.
        /// </summary>
        /// <param name="subkey"></param>
        /// <returns></returns>
        public static string GetUserConfigValueString(string subkey)
        {
            // Reads a string directly under HKCU\ConfigRoot, whatever configfile says. It returns
            // empty when the key or value is absent or the value is not REG_SZ.
            string str = string.Empty;

            RegistryKey regDeveloperSettingsKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ConfigRoot, false);
            if (regDeveloperSettingsKey != null)
            {
                try
                {
                    Microsoft.Win32.RegistryValueKind kind = regDeveloperSettingsKey.GetValueKind(subkey);
                    if (kind == Microsoft.Win32.RegistryValueKind.String)
                    {
                        str = (string)regDeveloperSettingsKey.GetValue(subkey);
                    }
                }
                catch (Exception)
                {
                }
            }
            return str;
        }

        /// <summary>
        /// Set user config String.
        /// </summary>
        /// <param name="subKey"></param>
        /// <param name="str"></param>
        public static void SetUserConfigValueString(string subKey, string str)
        {
            try
            {
                // Writes only if HKCU\ConfigRoot already exists. Unlike SetUserConfigValueDword,
                // it does not create the key.
                RegistryKey regDeveloperSettingsKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ConfigRoot, true);
                if (regDeveloperSettingsKey != null)
                {
                    regDeveloperSettingsKey.SetValue(subKey, str, Microsoft.Win32.RegistryValueKind.String);
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Get user config binary data.
        /// </summary>
        /// <param name="subkey"></param>
        /// <returns></returns>
        public static byte[] GetUserConfigValueBinary(string subkey)
        {

            // Stays null when the key or value is missing, or when the value is not REG_BINARY.
            byte[] binaryData = null;
            RegistryKey regDeveloperSettingsKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ConfigRoot, false);
            if (regDeveloperSettingsKey != null)
            {
                try
                {
                    Microsoft.Win32.RegistryValueKind kind = regDeveloperSettingsKey.GetValueKind(subkey);
                    if (kind == Microsoft.Win32.RegistryValueKind.Binary)
                    {
                        binaryData = regDeveloperSettingsKey.GetValue(subkey) as byte[];
                    }
                }
                catch (Exception)
                {
                }
            }

            return binaryData;
        }

        /// <summary>
        /// Set user config binary data.
        /// </summary>
        /// <param name="subKey"></param>
        /// <param name="data"></param>
        public static void SetUserConfigValueBinary(string subKey, byte[] data)
        {
            try
            {
                // Like the string setter, this needs an existing key. A null data array throws
                // inside the try and is ignored.
                RegistryKey regDeveloperSettingsKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ConfigRoot, true);
                if (regDeveloperSettingsKey != null)
                {
                    regDeveloperSettingsKey.SetValue(subKey, data, Microsoft.Win32.RegistryValueKind.Binary);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Get user config Dword.
        /// </summary>
        /// <param name="subkey"></param>
        /// <returns></returns>
        public static int GetUserConfigValueDword(string subkey)
        {
            // A result of 0 means absent or of another kind, and GetthumbNumPerDownload treats it
            // as not set. In config-file mode, Convert.ToInt32 gives 0 for a missing setting.
            if (configfile == false)
            {
                int num = 0;
                RegistryKey regDeveloperSettingsKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ConfigRoot, false);
                if (regDeveloperSettingsKey != null)
                {
                    try
                    {
                        Microsoft.Win32.RegistryValueKind kind = regDeveloperSettingsKey.GetValueKind(subkey);
                        if (kind == Microsoft.Win32.RegistryValueKind.DWord)
                        {
                            num = (int)regDeveloperSettingsKey.GetValue(subkey);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                return num;
            }
            else
                return Convert.ToInt32(ConfigurationManager.AppSettings[subkey]);
        }

        /// <summary>
        /// Set user config Dword.
        /// </summary>
        /// <param name="subKey"></param>
        /// <param name="data"></param>
        public static void SetUserConfigValueDword(string subKey, int data)
        {
            try
            {
                RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ConfigRoot, true);
                // Only this setter creates HKCU\ConfigRoot when it is missing, and CreateSubKey
                // returns it opened for writing.
                if (regKey == null)
                    regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(ConfigRoot);
                if (regKey != null)
                {
                    regKey.SetValue(subKey, data, Microsoft.Win32.RegistryValueKind.DWord);
                }
            }
            catch (Exception)
            {
            }
        }

        public static int GetthumbNumPerDownload()
        {
            // The per-user value wins. For example, if the user value is absent (0) and the
            // machine Developer value is 20, 20 is written into the user key and returned, so
            // later calls skip the machine lookup. A machine value of 0 is returned as 0, and
            // nothing is written.
            int thumPerDW = GetUserConfigValueDword(thumbNumsPerDownLoad);

            if (thumPerDW == 0)
            {
                thumPerDW = ConfigReader.GetConfigValueDword(ConfigReader.DeveloperSubKey, thumbNumsPerDownLoad);
                if (thumPerDW > 0)
                {
                    SetUserConfigValueDword(thumbNumsPerDownLoad, thumPerDW);
                }
            }
            return thumPerDW;
        }

        #region Public Defines
        /// <summary>
        /// GlobalContext reads the data of the first two values as folders that hold
        /// ContentTree.xml.
        /// </summary>
        public static readonly string GraphicsKey = "GraphicCollectionsFolder";
        public static readonly string LargeGraphicsKey = "BonusGraphicCollectionsFolder";
        public static readonly string ScratchesKey = "BlankLayoutFolder";
        public static readonly string TemplatesKey = "PredesignedLayoutFolder";

        /// <summary>
        /// These file names are relative to a content folder. PlaceHolderFile includes a subfolder,
        /// and BackgroundsFile has no extension.
        /// </summary>
        public static readonly string BordersFile = "Borders.aex";
        public static readonly string BackgroundsFile = "Backgrounds";
        public static readonly string BasicShapesFile = "Basic Shapes.aex";
        public static readonly string PhotoFramesFile = "Photo Frames.aex";
        public static readonly string PlaceHolderFile = "My Images\\Placeholders.aex";

        public static readonly string PhotoFrameCategoryName = "Photo Frames";

        public static readonly string UserExpEnabledKey = "UserExperience";
        public static readonly string FavoriteLibraryFileName = "Favorite Library.xml";
        public static readonly string FavoriteLargeLibraryFileName = "Favorite Large Library.xml";

        public static readonly string FavoriteTemplateFileName = "Favorite Template.xml";
        public static readonly string FavoriteBlankTemplateFileName = "Favorite Blank Template.xml";
        //esd 
        public static readonly string ESDVersion = "ESD";
        public static readonly string ApplicationKey = "Directory";
        /// <summary>
        /// The subkey below ConfigRoot read by the Dword and string getters; it holds ProductID and
        /// ProductLine among others.
        /// </summary>
        public static readonly string DeveloperSubKey = "Developer";
        public static readonly string ProductIDKey = "ProductID";
        public static readonly string ProductLineKey = "ProductLine";
        /// <summary>
        /// XPath expressions handed to ESDImgProcessor, where the leading "//" matches elements at
        /// any depth.
        /// </summary>
        public static readonly string PathLinkXpath = "//pathlink";
        public static readonly string PhotoPathLinkXpath = "//PhotoPathLink";
        public static readonly string templateExtension = ".lyt";
        /// <summary>
        /// fileTypes lists upper-case extensions without a dot, while zipfileTypes keeps the
        /// leading dot. Both arrays are copied into ESDImgProcessor.
        /// </summary>
        public static readonly string[] fileTypes = { "JPG", "JPEG", "EMF", "WMF", "PNG", "BMP", "CMP", "GIF", "TIF", "TIFF" };
        public static readonly string[] zipfileTypes = { ".BMP", ".CMP", ".GIF", ".TIF", ".TIFF" };
        public static readonly string PrimaryWebURL = "PrimaryWebURL";
        public static readonly string SecondaryWebURL = "SecondaryWebURL";
        /// <summary>
        /// GetthumbNumPerDownload reads this value name both per user and under DeveloperSubKey.
        /// </summary>
        public static readonly string thumbNumsPerDownLoad = "ThumbnailNumbersPerDownload"; 

        public static readonly string ContentTreeTemplateFileHash = "ContentTreeTemplateFileHash";
        public static readonly string ContentTreeGraphicFileHash = "ContentTreeGraphicFileHash";
        public static readonly string STICategories = "STICategories";
        #endregion
    }
}
