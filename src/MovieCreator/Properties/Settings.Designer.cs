namespace MovieCreator.Properties {
    
    
    /// <summary>
    /// Settings of MovieCreator. Application-scoped values are fixed defaults of the program; the
    /// user-scoped ones are changed by the program (paths worked out at startup, options, recent
    /// files) and saved per user. The whole object is handed to the add-ins, which read some of them
    /// by name.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Folder of the program, stored by the App constructor.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AppPath {
            get {
                return ((string)(this["AppPath"]));
            }
            set {
                this["AppPath"] = value;
            }
        }
        
        /// <summary>
        /// Per-user versioned data folder, stored by AppEnvironment.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LocalAppDataPath {
            get {
                return ((string)(this["LocalAppDataPath"]));
            }
            set {
                this["LocalAppDataPath"] = value;
            }
        }
        
        /// <summary>
        /// Temporary folder; empty means Temp under the per-user data folder.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AppTempPath {
            get {
                return ((string)(this["AppTempPath"]));
            }
            set {
                this["AppTempPath"] = value;
            }
        }
        
        /// <summary>
        /// Per-user copy of the add-in pipeline, stored at startup and opened by the main window.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LocalAddinsPath {
            get {
                return ((string)(this["LocalAddinsPath"]));
            }
            set {
                this["LocalAddinsPath"] = value;
            }
        }
        
        /// <summary>
        /// Pipeline folder beside the program, copied to the per-user data folder at startup.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Pipeline")]
        public string AddInsFolder {
            get {
                return ((string)(this["AddInsFolder"]));
            }
        }
        
        /// <summary>
        /// Priority of the main module selected at startup (the edit module).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int DefaultAddIn {
            get {
                return ((int)(this["DefaultAddIn"]));
            }
        }
        
        /// <summary>
        /// Data folder beside the program (content catalogue, samples, scenes).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Data")]
        public string DataPath {
            get {
                return ((string)(this["DataPath"]));
            }
        }
        
        /// <summary>
        /// Menu templates folder beside the program.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Menus")]
        public string MenusPath {
            get {
                return ((string)(this["MenusPath"]));
            }
        }
        
        /// <summary>
        /// Windows Media profile files folder beside the program.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Profiles")]
        public string WMVProfilesFolder {
            get {
                return ((string)(this["WMVProfilesFolder"]));
            }
        }
        
        /// <summary>
        /// Size in bytes at which the log file rolls over.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1048576")]
        public long LogFileSize {
            get {
                return ((long)(this["LogFileSize"]));
            }
        }
        
        /// <summary>
        /// Name shown in titles and dialogs.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("MovieCreator")]
        public string ApplicationName {
            get {
                return ((string)(this["ApplicationName"]));
            }
        }
        
        /// <summary>
        /// Folder name of the program under the company folders.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("MovieCreator")]
        public string ApplicationInternalName {
            get {
                return ((string)(this["ApplicationInternalName"]));
            }
        }
        
        /// <summary>
        /// Skin assembly beside the program.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("MovieCreator.Skin.dll")]
        public string SkinFile {
            get {
                return ((string)(this["SkinFile"]));
            }
        }
        
        /// <summary>
        /// Assembly holding the splash image; empty means the skin assembly.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("MovieCreator.exe")]
        public string SplashScreenFileName {
            get {
                return ((string)(this["SplashScreenFileName"]));
            }
        }
        
        /// <summary>
        /// Splash image inside that assembly; empty means no splash.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Images/splash.png")]
        public string SplashScreenName {
            get {
                return ((string)(this["SplashScreenName"]));
            }
        }
        
        /// <summary>
        /// Start button image inside the skin assembly.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Images/start.png")]
        public string StartButtonBackground {
            get {
                return ((string)(this["StartButtonBackground"]));
            }
        }
        
        /// <summary>
        /// Product GUID for the licence library.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SNAPGuid {
            get {
                return ((string)(this["SNAPGuid"]));
            }
        }
        
        /// <summary>
        /// Registry key of the product for the licence, registration and update libraries.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Software\\CylaRia\\MovieCreator")]
        public string SNAPKeyName {
            get {
                return ((string)(this["SNAPKeyName"]));
            }
        }
        
        /// <summary>
        /// Folder of the serial file under the program's common data folder.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Serial")]
        public string SerialFolder {
            get {
                return ((string)(this["SerialFolder"]));
            }
        }
        
        /// <summary>
        /// When set, the serial file sits in this folder directly under the company folder.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CommonSerialFolder {
            get {
                return ((string)(this["CommonSerialFolder"]));
            }
        }
        
        /// <summary>
        /// Trial page shown on closing, looked up in the culture folder; empty means none.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("trial.htm")]
        public string TrialFile {
            get {
                return ((string)(this["TrialFile"]));
            }
        }
        
        /// <summary>
        /// Help file, looked up in the culture folder.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("help.chm")]
        public string HelpFile {
            get {
                return ((string)(this["HelpFile"]));
            }
        }
        
        /// <summary>
        /// Support web page.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/")]
        public string SupportUrl {
            get {
                return ((string)(this["SupportUrl"]));
            }
        }
        
        /// <summary>
        /// About box lines, each \"logo|text\" (logo under Data\\About) or text alone.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>MovieCreator</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection AboutList {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["AboutList"]));
            }
        }
        
        /// <summary>
        /// MPEG and MP4 encoding asks once for the hard key.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ActivateBurnWithHardKey {
            get {
                return ((bool)(this["ActivateBurnWithHardKey"]));
            }
        }
        
        /// <summary>
        /// Set once the hard key has been accepted.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool BurnActivated {
            get {
                return ((bool)(this["BurnActivated"]));
            }
            set {
                this["BurnActivated"] = value;
            }
        }
        
        /// <summary>
        /// The codec activation message offers a cancel button.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ActivateToDownloadCodec {
            get {
                return ((bool)(this["ActivateToDownloadCodec"]));
            }
        }
        
        /// <summary>
        /// The program starts in easy mode (and stays easy-only).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EasyMode {
            get {
                return ((bool)(this["EasyMode"]));
            }
        }
        
        /// <summary>
        /// The program starts with the USB capture wizard.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UsbDeviceWizard {
            get {
                return ((bool)(this["UsbDeviceWizard"]));
            }
        }
        
        /// <summary>
        /// Culture chosen in the options; empty means the system culture.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CurrentCulture {
            get {
                return ((string)(this["CurrentCulture"]));
            }
            set {
                this["CurrentCulture"] = value;
            }
        }
        
        /// <summary>
        /// The main window opens maximized.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool WindowMaximized {
            get {
                return ((bool)(this["WindowMaximized"]));
            }
            set {
                this["WindowMaximized"] = value;
            }
        }
        
        /// <summary>
        /// Interface transitions between modules.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EnableGUIEffects {
            get {
                return ((bool)(this["EnableGUIEffects"]));
            }
            set {
                this["EnableGUIEffects"] = value;
            }
        }
        
        /// <summary>
        /// Ask once at startup whether to enable the interface effects.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AskForGuiEffects {
            get {
                return ((bool)(this["AskForGuiEffects"]));
            }
            set {
                this["AskForGuiEffects"] = value;
            }
        }
        
        /// <summary>
        /// Check for updates at startup.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoUpdate {
            get {
                return ((bool)(this["AutoUpdate"]));
            }
            set {
                this["AutoUpdate"] = value;
            }
        }
        
        /// <summary>
        /// Most recently used projects, newest first; null when there is none.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection RecentFiles {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["RecentFiles"]));
            }
            set {
                this["RecentFiles"] = value;
            }
        }
        
        /// <summary>
        /// Type of new projects.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Video")]
        public string ProjectType {
            get {
                return ((string)(this["ProjectType"]));
            }
        }
        
        /// <summary>
        /// Extension of project files.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("mcp")]
        public string ProjectFileExtension {
            get {
                return ((string)(this["ProjectFileExtension"]));
            }
        }
        
        /// <summary>
        /// Photo mode of the project model.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PhotoMode {
            get {
                return ((bool)(this["PhotoMode"]));
            }
        }
        
        /// <summary>
        /// Configurable filters and video effects are offered.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AdvancedEffects {
            get {
                return ((bool)(this["AdvancedEffects"]));
            }
        }
        
        /// <summary>
        /// Timeline tracks use the compositor.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EnableCompositor {
            get {
                return ((bool)(this["EnableCompositor"]));
            }
        }
        
        /// <summary>
        /// Video standard: 1 PAL, 0 NTSC, -1 not chosen yet (the application resource PAL decides).
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int PAL {
            get {
                return ((int)(this["PAL"]));
            }
            set {
                this["PAL"] = value;
            }
        }
        
        /// <summary>
        /// Seconds a photo lasts on the timeline.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int DefaultPhotoDuration {
            get {
                return ((int)(this["DefaultPhotoDuration"]));
            }
            set {
                this["DefaultPhotoDuration"] = value;
            }
        }
        
        /// <summary>
        /// Seconds a transition lasts.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int DefaultTransitionDuration {
            get {
                return ((int)(this["DefaultTransitionDuration"]));
            }
            set {
                this["DefaultTransitionDuration"] = value;
            }
        }
        
        /// <summary>
        /// Save the project every AutoSaveDuration minutes.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoSave {
            get {
                return ((bool)(this["AutoSave"]));
            }
            set {
                this["AutoSave"] = value;
            }
        }
        
        /// <summary>
        /// Minutes between automatic saves.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int AutoSaveDuration {
            get {
                return ((int)(this["AutoSaveDuration"]));
            }
            set {
                this["AutoSaveDuration"] = value;
            }
        }
        
        /// <summary>
        /// Output folder of disc projects; empty means Documents.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AuthorOutputFolder {
            get {
                return ((string)(this["AuthorOutputFolder"]));
            }
            set {
                this["AuthorOutputFolder"] = value;
            }
        }
        
        /// <summary>
        /// Output folder of exported videos; empty means Documents.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ExportOutputFolder {
            get {
                return ((string)(this["ExportOutputFolder"]));
            }
            set {
                this["ExportOutputFolder"] = value;
            }
        }
        
        /// <summary>
        /// Folder shown by the media browser.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CurrentPath {
            get {
                return ((string)(this["CurrentPath"]));
            }
            set {
                this["CurrentPath"] = value;
            }
        }
        
        /// <summary>
        /// Image file extensions.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>jpg</string>\r\n  <string>jpeg</string>\r\n  <string>bmp</string>\r\n  <string>png</string>\r\n  <string>pcx</string>\r\n  <string>tif</string>\r\n  <string>tiff</string>\r\n  <string>tga</string>\r\n  <string>psd</string>\r\n  <string>xpm</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection ImageFilesExt {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["ImageFilesExt"]));
            }
        }
        
        /// <summary>
        /// Video file extensions.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>mpeg</string>\r\n  <string>mpg</string>\r\n  <string>m1v</string>\r\n  <string>m2v</string>\r\n  <string>avi</string>\r\n  <string>wmv</string>\r\n  <string>asf</string>\r\n  <string>vob</string>\r\n  <string>mpe</string>\r\n  <string>mp2</string>\r\n  <string>mp2v</string>\r\n  <string>m2s</string>\r\n  <string>mp4</string>\r\n  <string>divx</string>\r\n  <string>mov</string>\r\n  <string>qt</string>\r\n  <string>flv</string>\r\n  <string>ts</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection VideoFilesExt {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["VideoFilesExt"]));
            }
        }
        
        /// <summary>
        /// Audio file extensions.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>wav</string>\r\n  <string>mp3</string>\r\n  <string>wma</string>\r\n  <string>ddm</string>\r\n  <string>cda</string>\r\n  <string>mpa</string>\r\n  <string>mpga</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection AudioFilesExt {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["AudioFilesExt"]));
            }
        }
        
        /// <summary>
        /// Width of the final preview.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("320")]
        public int PreviewVideoWidth {
            get {
                return ((int)(this["PreviewVideoWidth"]));
            }
            set {
                this["PreviewVideoWidth"] = value;
            }
        }
        
        /// <summary>
        /// Height of the final preview.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("240")]
        public int PreviewVideoHeight {
            get {
                return ((int)(this["PreviewVideoHeight"]));
            }
            set {
                this["PreviewVideoHeight"] = value;
            }
        }
        
        /// <summary>
        /// Frames per second of the final preview.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("15")]
        public double PreviewVideoFps {
            get {
                return ((double)(this["PreviewVideoFps"]));
            }
            set {
                this["PreviewVideoFps"] = value;
            }
        }
        
        /// <summary>
        /// Decode video with the engine's own decoder.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseInternalVideoDecoder {
            get {
                return ((bool)(this["UseInternalVideoDecoder"]));
            }
            set {
                this["UseInternalVideoDecoder"] = value;
            }
        }
        
        /// <summary>
        /// Decode audio with the engine's own decoder.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseInternalAudioDecoder {
            get {
                return ((bool)(this["UseInternalAudioDecoder"]));
            }
            set {
                this["UseInternalAudioDecoder"] = value;
            }
        }
    }
}
