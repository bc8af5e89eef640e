/*
 * Holds application-wide state built from ConfigReader settings: the config-file switch, the ESD
 * flag, a drive path and two lazily loaded template trees. Each template root is loaded from
 * ContentTree.xml in a folder named by a configuration value, and it is cached once that file
 * exists. While the file is missing, the getter returns null and tries again on the next call.
 * ESDInitalization copies configuration values into the static fields of ESDImgProcessor, then
 * starts its thumbnail update thread on a new instance.
 */
using System;
using System.IO;
using Telranix.ContentBrowser.Extension.TemplateItems;
using PAShell.PASystem;
using ESDImageProcessor;

namespace PAShell
{
    public static class GlobalContext
    {
        #region Definitions
        /// <summary>
        /// Holds the last value read through isESD. The template roots copy it, so it stays false
        /// until isESD has been read.
        /// </summary>
        static bool ESD;
        static TemplateCategoryItem _templateRoot = null;
        static TemplateCategoryItem _blankTemplateRoot = null;

        /// <summary>
        /// Write-only switch forwarded to ConfigReader.configfile. It changes where later reads
        /// that check that flag look.
        /// </summary>
        public static bool isConfigFile
        {
            set
            {
                ConfigReader.configfile = value;
            }
        }
       
        public static bool isESD
        {
            get
            {
                string tempStr = ConfigReader.GetConfigValue(ConfigReader.ESDVersion) as string;
                // A missing or empty setting counts as false. Any other text goes through
                // Convert.ToBoolean, so text other than true or false (in any case) throws
                // FormatException.
                ESD = (string.IsNullOrEmpty(tempStr)) ? false : Convert.ToBoolean(tempStr);
                return ESD;
            }
        }
        /// <summary>
        /// ESD drive path.
        /// </summary>
        public static string DrivePath
        {
            get;
            set;
        }
        /// <summary>
        /// Predesigned Templates.
        /// </summary>
        public static TemplateCategoryItem TemplateRoot
        {
            get
            {
                if (_templateRoot == null)
                { 
                    string graphicFolder = Path.Combine(ConfigReader.GetConfigValue(ConfigReader.GraphicsKey) as string, "");
                    string contentTree = Path.Combine(graphicFolder, "ContentTree.xml");

                    if (File.Exists(contentTree))
                    {
                        _templateRoot = new TemplateCategoryItem();
                        _templateRoot.IsESDVersion = ESD;
                        _templateRoot.LoadContentTree(contentTree);
                    }
                }
                return _templateRoot;
            }
        }
        /// <summary>
        /// Blank Templates
        /// </summary>
        public static TemplateCategoryItem BlankTemplateRoot
        {
            get
            {
                if (_blankTemplateRoot == null)
                {
                    string graphicFolder = Path.Combine(ConfigReader.GetConfigValue(ConfigReader.LargeGraphicsKey) as string, "");
                    string contentTree = Path.Combine(graphicFolder, "ContentTree.xml");

                    // DrivePath is prefixed by plain concatenation, only outside ESD mode. For
                    // example, DrivePath "D:" and folder "\Graphics" give
                    // "D:\Graphics\ContentTree.xml". Because of short-circuiting, isESD is read
                    // only when DrivePath is set, which also refreshes ESD before it is copied
                    // below.
                    if (!string.IsNullOrEmpty(DrivePath) && !isESD)
                    {
                        contentTree = DrivePath + contentTree;
                    }
                    if (File.Exists(contentTree))
                    {
                        _blankTemplateRoot = new TemplateCategoryItem();
                        _blankTemplateRoot.IsESDVersion = ESD;
                        _blankTemplateRoot.LoadContentTree(contentTree);
                    }
                }
                return _blankTemplateRoot;
            }
        }

        #endregion

        public static void ESDInitalization()
        {
            ESDImgProcessor.ConfigRoot = ConfigReader.ConfigRoot;
            ESDImgProcessor.appFolder = ConfigReader.GetConfigValue(ConfigReader.ApplicationKey) as string;
            // The part of ConfigRoot after its first backslash is appended to the local
            // application data folder. For example, "SOFTWARE\A\B" gives "<LocalAppData>\A\B\".
            ESDImgProcessor.userFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + ConfigReader.ConfigRoot.Substring(ConfigReader.ConfigRoot.IndexOf('\\')) + "\\";
            ESDImgProcessor.graphicFolder = ConfigReader.GetConfigValue(ConfigReader.GraphicsKey) as string;
            ESDImgProcessor.lgGraphicFolder = ConfigReader.GetConfigValue(ConfigReader.LargeGraphicsKey) as string;
            ESDImgProcessor.xPathLink = ConfigReader.PathLinkXpath;
            ESDImgProcessor.xPhotoPathLink = ConfigReader.PhotoPathLinkXpath;
            ESDImgProcessor.templateExtension = ConfigReader.templateExtension;
            ESDImgProcessor.fileTypes = ConfigReader.fileTypes;
            ESDImgProcessor.zipfileTypes = ConfigReader.zipfileTypes;
            ESDImgProcessor.productID = ConfigReader.GetConfigValueDword(ConfigReader.DeveloperSubKey, ConfigReader.ProductIDKey);
            ESDImgProcessor.pWebserviceURL = ConfigReader.GetConfigValue(ConfigReader.PrimaryWebURL) as string;
            ESDImgProcessor.sWebserviceURL = ConfigReader.GetConfigValue(ConfigReader.SecondaryWebURL) as string;
            // GetthumbNumPerDownload may copy the machine-wide value into the current user's
            // registry key as a side effect.
            ESDImgProcessor.thumNumPerDW = ConfigReader.GetthumbNumPerDownload();
            ESDImgProcessor.productLine = ConfigReader.GetConfigValueString(ConfigReader.DeveloperSubKey, ConfigReader.ProductLineKey);

            //Thumbnail download and update procedure.
            ESDImageProcessor.ESDImgProcessor esdImgProcessor = new ESDImageProcessor.ESDImgProcessor();
            // All statics above are assigned before the thread is started.
            esdImgProcessor.StartUpdateThumbnailThread();
        }
    }
}
