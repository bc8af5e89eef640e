/*
 * Code-behind for the main window of a video project editor. The static constructor runs once per
 * process and pushes settings into static members of the project and media types: culture, file
 * extensions, data, sample and content paths, with fallbacks for missing localized files. The
 * instance constructor then builds the skin, an empty project, the three mode flags and the
 * auto-save timer. After the window loads, add-ins are loaded into a list whose selection shows
 * their UI, and after first render the serial state is checked. New, Open, Save and Close all
 * replace or persist `_project` and then hand the current project to add-ins and the data context
 * through RefreshDataContext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using PelbeTro.Controls.Transitionable;
using PelbeTro.Tools.Skin.Skins;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Video.AddIn.Host.View;
using PelbeTro.Video.Controls.Utilities;
using PelbeTro.Video.Controls.ViewModels;
using PelbeTro.Video.Controls.Views;
using PelbeTro.Video.Core;
using PelbeTro.Video.Project;
using PelbeTro.Video.Utilities;
using EasyMovieCreator;
using MovieCreator.NewProjectWizard;
using AlraVik;


namespace MovieCreator
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    #region Fields
    //project

    private Project _project = new Project { Name = StringTableHelper.GetString(typeof(MainWindow), "Unnamed"), Type = Properties.Settings.Default.ProjectType };
    //addins ui
    private readonly List<FrameworkElement> _addinsUI = new List<FrameworkElement>();

    //addins
    private AddInCollection<MainModuleHostView> _addins;

    //skin stuff
    private Skin _skin;

    //mru
    private MRU _mru;

    //timer used to autosave
    private DispatcherTimer _autoSaveTimer;

    #endregion

    #region ConstructorDest

    //Constructor
    public MainWindow()
    {
      // Created first because the recent-files list and its open command are bound to it at the
      // end of the constructor.
      _mru = new MRU();

      TimelineTrack.CompositorEnabled = Properties.Settings.Default.EnableCompositor;
      SnapImport.SnapMapping.Guid = Properties.Settings.Default.SNAPGuid;
      SnapImport.SnapMapping.KeyName = Properties.Settings.Default.SNAPKeyName;
      // The update check runs only when there is no serial, or when the stored key verifies; its
      // return value is not used.
      if ((!SerialWindow.HasSerial) || (SerialWindow.VerifKey()))
      {
        if (Properties.Settings.Default.AutoUpdate)
          CheckForUpdate();
      }
      // Must run before any code that touches named elements; the mode setters below rely on
      // MainContainer and EasyContainer existing, otherwise UpdateEasyContainer returns without
      // doing anything.
      InitializeComponent();

      PelbeTro.IO.FileManager.Current.Assign("file1", new Uri("file:///"));

      InitializeSkin();

      // Applies the stored GUI effects flag now; MainWindow_Activated applies it again each time
      // the window is activated.
      SetValue(TransitionableGrid.IsTransitionEnabledProperty, Properties.Settings.Default.EnableGUIEffects);

      // Must come before the mode flags, because any mode control created by them copies the
      // window's DataContext at creation time.
      InitializeProject();

      // Order matters because the setters clear each other: with EasyMode and UsbDeviceMode both
      // true, the second assignment clears `_easyMode`, so USB mode wins. `_addins` is still null
      // here, so any control built now gets no add-ins until InitializeAddins supplies them.
      EasyMode = App.EasyMode;
      UsbDeviceMode = App.UsbDeviceWizard;
      WelcomeMode = App.WelcomeWizard;


      StateChanged += MainWindow_StateChanged;
      Activated += MainWindow_Activated;
      ContentRendered += MainWindow_ContentRendered;
      Closed += MainWindow_Closed;
      Loaded += MainWindow_Loaded;

      // The interval is not set here; UpdateAutoSaveConfiguration sets it from settings and then
      // starts or stops the timer.
      _autoSaveTimer = new DispatcherTimer();
      _autoSaveTimer.Tick += autoSaveTimer_Tick;

      UpdateAutoSaveConfiguration();

      // Selecting a recent file raises the routed OpenFile command, whose class handler treats the
      // command parameter as a file name.
      RecentFiles.ItemsSource = _mru.Items;
      _mru.OpenFileCommand = OpenFile;
    }

    /// <summary>
    /// COM is initialized in MainWindow_Loaded and released in MainWindow_Closed, so the two calls
    /// stay paired on the UI thread.
    /// </summary>
    [DllImport("ole32.dll")]
    private static extern int CoInitialize(IntPtr pvReserved);

    [DllImport("ole32.dll")]
    private static extern int CoUninitialize();

    //opens a file
    public static RoutedCommand OpenFile { get; private set; }

    /// <summary>
    /// Runs once before the first MainWindow is built, so everything it sets is shared by all
    /// instances and by the project classes.
    /// </summary>
    static MainWindow()
    {
      OpenFile = new RoutedCommand("OpenFile", typeof(MainWindow));
      // Registers a class handler, so OpenFile is handled by whichever MainWindow the command is
      // routed to.
      CommandHelpers.RegisterCommandHandler(typeof(MainWindow), OpenFile, OnOpenFileCommand);

      SnapImport.SnapMapping.Guid = Properties.Settings.Default.SNAPGuid;
      SnapImport.SnapMapping.KeyName = Properties.Settings.Default.SNAPKeyName;

      // An empty or null setting keeps the system culture; a name CultureInfo rejects throws and
      // is swallowed, which also keeps the system culture.
      if (Properties.Settings.Default.CurrentCulture != null && Properties.Settings.Default.CurrentCulture.Length > 0)
      {
        try
        {
          Thread.CurrentThread.CurrentCulture = new CultureInfo(Properties.Settings.Default.CurrentCulture);
          Thread.CurrentThread.CurrentUICulture = new CultureInfo(Properties.Settings.Default.CurrentCulture);
        }
        catch (Exception)
        {

        }
      }

      ImageFile.FileExtensions = Properties.Settings.Default.ImageFilesExt;
      VideoFile.FileExtensions = Properties.Settings.Default.VideoFilesExt;
      AudioFile.FileExtensions = Properties.Settings.Default.AudioFilesExt;

      Project.DataPath = AppEnvironment.AppDataPath;
      PelbeTro.Video.Project.Effect.SetDataPath(AppEnvironment.AppDataPath);

      Project.VideoString = StringTableHelper.GetString(typeof(MainWindow), "Video");
      Project.AudioString = StringTableHelper.GetString(typeof(MainWindow), "Audio");
      Project.Unnamed = StringTableHelper.GetString(typeof(MainWindow), "Unnamed");
      Project.DefaultType = Properties.Settings.Default.ProjectType;

      PelbeTro.Video.Project.Content.AdvancedEffects = Properties.Settings.Default.AdvancedEffects;
      // Each sample path is AppDataPath, a separator and the configured file name joined by hand.
      Project.ImageSample1Path = AppEnvironment.AppDataPath + Path.DirectorySeparatorChar + AppEnvironment.ImageSample1FileName;
      Project.ImageSample2Path = AppEnvironment.AppDataPath + Path.DirectorySeparatorChar + AppEnvironment.ImageSample2FileName;
      Project.ImageSample3Path = AppEnvironment.AppDataPath + Path.DirectorySeparatorChar + AppEnvironment.ImageSample3FileName;

      Project.ImageSample4Path = AppEnvironment.AppDataPath + Path.DirectorySeparatorChar + AppEnvironment.ImageSample4FileName;

      SnapImport.SNInfo sni = SnapImport.SnapMapping.GetSNI();

      // The overlay path is set unless SNState and InstallMode are both 1;
      // SerialNumberViewModel_Activated recomputes it later with an extra SNError check.
      if (sni.SNState != 1 || sni.InstallMode != 1)
        Project.OverlayPath = AppEnvironment.AppDataPath + Path.DirectorySeparatorChar + AppEnvironment.OverlayFileName;
      else
        Project.OverlayPath = null;


      Project.AudioSamplePath = AppEnvironment.AppDataPath + Path.DirectorySeparatorChar + AppEnvironment.AudioSampleFileName;

      Project.ContentFile = AppEnvironment.AppPath + Path.DirectorySeparatorChar + CultureInfo.CurrentUICulture + Path.DirectorySeparatorChar + AppEnvironment.ContentFileName;

      if (!File.Exists(Project.ContentFile))
      {
        NeutralResourcesLanguageAttribute custAttr = Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(NeutralResourcesLanguageAttribute)) as NeutralResourcesLanguageAttribute;
        if (custAttr != null)
        {
          Project.ContentFile = AppEnvironment.AppPath + Path.DirectorySeparatorChar + custAttr.CultureName + Path.DirectorySeparatorChar + AppEnvironment.ContentFileName;
        }

        // Also covers the case where the entry assembly has no neutral language attribute, because
        // the path then still points at the missing culture file.
        if (!File.Exists(Project.ContentFile))
        {
          Project.ContentFile = AppEnvironment.AppDataPath + Path.DirectorySeparatorChar + AppEnvironment.ContentFileName;
        }
      }
      WmvProfileContentObject.ProfilesFolderPath = AppEnvironment.AppPath + Path.DirectorySeparatorChar + Properties.Settings.Default.WMVProfilesFolder;

      // Scene content and SMPTE transition masks read from the same folder.
      PelbeTro.Video.Project.Content.ScenesFolderPath = AppEnvironment.AppDataPath + Path.DirectorySeparatorChar + AppEnvironment.ScenesFolderName;
      SmpteTransition.MasksFolder = AppEnvironment.AppDataPath + Path.DirectorySeparatorChar + AppEnvironment.ScenesFolderName;
      MenuTemplateContentObject.MenuTemplatesPath = AppEnvironment.AppPath + Path.DirectorySeparatorChar + Properties.Settings.Default.MenusPath;
      TransitionContentObject.DefaultTransitionDuration = Properties.Settings.Default.DefaultTransitionDuration;
      MediaFile.IsUsingInternalVideoDecoder = Properties.Settings.Default.UseInternalVideoDecoder;
      MediaFile.IsUsingInternalAudioDecoder = Properties.Settings.Default.UseInternalAudioDecoder;

      // Loaded once per process; SaveGraphFilters runs the matching step when the window closes.
      LoadBannedFilters();
    }
    #endregion


    #region Methods

    //initalizes the project
    private void InitializeProject()
    {
      // Resets the project created by the field initializer and makes it the binding source for
      // the whole window.
      _project.New();
      DataContext = _project;
    }

    //initialize the addins
    private void InitializeAddins()
    {
      // Makes the method run once; a second Loaded event leaves the existing collection in place.
      if (_addins != null)
        return;

      string addinPath = Properties.Settings.Default.LocalAddinsPath;

      try
      {
        // If construction throws, the error is traced and `_addins` stays null, so the module list
        // is never bound.
        _addins = new AddInCollection<MainModuleHostView>(addinPath);

        // Controls that the constructor created before the add-ins existed get the collection now.
        if (EasyMovieControl != null) EasyMovieControl.Addins = _addins;
        if (UsbDeviceControl != null) UsbDeviceControl.Addins = _addins;
        if (WelcomeControl != null) WelcomeControl.Addins = _addins;
      }
      catch (Exception e)
      {
        Trace.TraceError("Could not find main addins ({0})", e.Message);
        return;
      }

      ModulesList.ItemsSource = _addins;

      // Picks the first add-in whose Priority equals the DefaultAddIn setting, else index 0; with
      // priorities 1, 2, 3 and a setting of 2, index 1 is selected. Setting SelectedIndex raises
      // SelectionChanged, which shows that add-in.
      if (_addins != null && _addins.Count > 0)
      {
        int index = 0;

        foreach (AddIn<MainModuleHostView> currentAddIn in _addins)
        {
          if (currentAddIn.Priority == Properties.Settings.Default.DefaultAddIn)
          {
            index = _addins.IndexOf(currentAddIn);
            break;
          }
        }

        ModulesList.SelectedIndex = index;
      }
    }

    //load the skin ...
    private void InitializeSkin()
    {
      try
      {
        // Any failure while creating the skin is swallowed; only a failure inside Load is traced.
        _skin = new DirectAssemblySkin("Skin", Path.Combine(AppEnvironment.AppPath, Properties.Settings.Default.SkinFile));

        if (_skin != null)
        {
          try
          {
            _skin.Load();
            // Walks the application resources after the skin is loaded, recursing into merged
            // dictionaries.
            WalkDictionary(Application.Current.Resources);
          }
          catch (Exception e)
          {
            Trace.WriteLine("Skin loading failed : " + e.Message);
          }
        }
      }
      catch (Exception)
      {

      }

    }

    //visits every resource entry, including merged dictionaries
    private static void WalkDictionary(ResourceDictionary resources)
    {
      foreach (object entry in resources)
      {
        DictionaryEntry dictionaryEntry = (DictionaryEntry)entry;
      }

      foreach (ResourceDictionary merged in resources.MergedDictionaries)
      {
        WalkDictionary(merged);
      }
    }

    private static void OnOpenFileCommand(object sender, ExecutedRoutedEventArgs e)
    {
      // The class handler receives the MainWindow it was routed to as sender.
      MainWindow self = (MainWindow)sender;
      if (self != null)
        self.OnOpenFile(e.Parameter as string);
    }

    private void UpdateAutoSaveConfiguration()
    {
      // The setting is in minutes, so 5 gives a five-minute interval. The interval is set even
      // when stopping, so a later Start uses the current value.
      _autoSaveTimer.Interval = TimeSpan.FromMinutes(Properties.Settings.Default.AutoSaveDuration);
      if (Properties.Settings.Default.AutoSave)
      {
        _autoSaveTimer.Start();
      }
      else
      {
        _autoSaveTimer.Stop();
      }
    }
    private void autoSaveTimer_Tick(object sender, EventArgs e)
    {
      // Nothing happens unless the project has unsaved changes. A project with an existing file is
      // saved silently; otherwise the user is asked.
      if (_project != null && _project.IsModified)
      {
        if (!string.IsNullOrEmpty(_project.FileName) && File.Exists(_project.FileName))
        {
          SaveProject();
        }
        else
        {
          // Stopped while the modal dialogs are open so that further ticks, which still fire
          // inside a modal loop, do not open more dialogs.
          _autoSaveTimer.Stop();
          SaveSettingsDialog saveDialog = new SaveSettingsDialog { Owner = this };
          // ShowDialog returns a nullable bool; only an explicit true goes on to the save prompt.
          if (saveDialog.ShowDialog().Value)
          {
            if (saveDialog.SaveNow)
            {
              SaveFileDialog dialog = new SaveFileDialog();
              dialog.RestoreDirectory = true;

              string filer = string.Format(StringTableHelper.GetString(typeof(MainWindow), "DocumentFileFilter"),
                Properties.Settings.Default.ProjectFileExtension.ToUpper(), Properties.Settings.Default.ProjectFileExtension.ToLower());
              dialog.Filter = filer;

              if (dialog.ShowDialog().Value)
              {
                // This path saves to the chosen file but does not add it to the recent-files list.
                Project.Save(_project, dialog.FileName);
              }
            }
          }
          // Restarts the timer, then re-reads settings; if auto-save was turned off,
          // UpdateAutoSaveConfiguration stops it again.
          _autoSaveTimer.Start();
          UpdateAutoSaveConfiguration();
        }

      }
    }

    /// <summary>
    /// Virtual hook called by the OpenFile class handler; it opens the file without the
    /// SaveIfModified prompt used by the Open command.
    /// </summary>
    protected virtual void OnOpenFile(string filename)
    {
      OpenProject(filename);
    }

    //OnLoad
    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
      // Balanced by CoUninitialize in MainWindow_Closed.
      CoInitialize(IntPtr.Zero);

      ((Application.Current as App)).CopyPipeline();
      // Add-ins are loaded only after the window has loaded, so the add-in host and module list
      // exist.
      InitializeAddins();
    }
    private void MainWindow_ContentRendered(object sender, EventArgs e)
    {
      // Key names are set before the activation handler is attached, so the view models use the
      // configured key.
      SerialNumberViewModel.KeyName = Properties.Settings.Default.SNAPKeyName;
      HardKeyViewModel.KeyName = Properties.Settings.Default.SNAPKeyName;
      SerialNumberViewModel.Activated += SerialNumberViewModel_Activated;

      // Detached at once, so this startup work runs only on the first render.
      ContentRendered -= MainWindow_ContentRendered;
      // Set before WindowInteropHelper reads Application.Current.MainWindow below.
      Application.Current.MainWindow = this;
      SplashScreen.CloseSplash();

      if (App.LU != null)
        App.LU.OnLiveUpdateAuto();

      new AlraVik.OLR(Properties.Settings.Default.SNAPKeyName).OnLineRegister(false);

      Boolean bClose = false;
      SnapImport.SNInfo sni = SnapImport.SnapMapping.GetSNI();
      // Unless SNState and InstallMode are both 1, the serial dialog is shown; cancelling it shuts
      // the application down and bClose skips the mode reset. Otherwise the Activate menu item is
      // hidden and the window handle is passed to SnapMapping.
      if (sni.SNState != 1 || sni.InstallMode != 1)
      {
        SerialNumberDialog dialog = new SerialNumberDialog(new SerialNumberViewModel()) { Owner = this };
        dialog.SetAppTitle(Properties.Settings.Default.ApplicationName);
        if (!dialog.ShowDialog().Value)
        {
          bClose = true;
          Application.Current.Shutdown();
        }
      }
      else
      {
        
        ActivateMenuItem.Visibility = System.Windows.Visibility.Collapsed;
        var wih = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow);
        SnapImport.SnapMapping.hWnd = wih.Handle;
        SnapImport.SnapMapping.ActivProd();
      }
      if (!bClose)
      {
        // Re-applies the startup modes from App after the dialogs, with the same order rule as in
        // the constructor.
        EasyMode = App.EasyMode;
        UsbDeviceMode = App.UsbDeviceWizard;
        WelcomeMode = App.WelcomeWizard;
      }
    }
    void SerialNumberViewModel_Activated(object sender, EventArgs e)
    {
      // Same rule as the static constructor, except that a nonzero SNError also keeps the overlay
      // path.
      var sni = SnapImport.SnapMapping.GetSNI();
      if (sni.SNState != 1 || sni.SNError != 0 || sni.InstallMode != 1)
        Project.OverlayPath = AppEnvironment.AppDataPath + Path.DirectorySeparatorChar + AppEnvironment.OverlayFileName;
      else
        Project.OverlayPath = null;
    }
    private void MainWindow_Activated(object sender, EventArgs e)
    {
      // The flag is cleared before the question, so the prompt appears once; answering Yes turns
      // GUI effects on.
      if (Properties.Settings.Default.AskForGuiEffects)
      {
        Properties.Settings.Default.AskForGuiEffects = false;
        Properties.Settings.Default.EnableGUIEffects =
          MessageBox.Show(StringTableHelper.GetString(typeof(MainWindow), "AskForGuiEffects"),
                          Properties.Settings.Default.ApplicationName,
                          MessageBoxButton.YesNo) == MessageBoxResult.Yes;
      }

      // Applied on every activation, so a change made in the options window takes effect when the
      // window regains focus.
      SetValue(TransitionableGrid.IsTransitionEnabledProperty, Properties.Settings.Default.EnableGUIEffects);

    }
    private bool CheckForUpdate()
    {
      bool bRet = false;

      return bRet;
    }
    #endregion


    #region Properties

    /// <summary>
    /// Read-only access to the current project; the returned object changes whenever New or Open
    /// replaces `_project`.
    /// </summary>
    public Project Project
    {
      get { return _project; }
    }
    public UsbDeviceWizard.UsbDeviceControl UsbDeviceControl { get; set; }
    public WelcomeWizard.WelcomeControl WelcomeControl { get; set; }
    public EasyMovieCreator.EasyMovieCreatorControl EasyMovieControl { get; set; }

    /// <summary>
    /// Turning easy mode on clears USB mode but leaves welcome mode set; UpdateEasyContainer gives
    /// easy mode priority over welcome mode.
    /// </summary>
    public bool EasyMode
    {
      get
      {
        return _easyMode;
      }
      set
      {
        _easyMode = value;
        if(_easyMode)
        {
          _usbDeviceMode = false;
        }
        UpdateEasyContainer();
      }
    }

    /// <summary>
    /// Turning USB mode on clears easy mode only; USB mode has the highest priority in
    /// UpdateEasyContainer.
    /// </summary>
    public bool UsbDeviceMode
    {
      get
      {
        return _usbDeviceMode;
      }
      set
      {
        _usbDeviceMode = value;
        if (_usbDeviceMode)
        {
          _easyMode = false;
        }
        UpdateEasyContainer();
      }
    }

    /// <summary>
    /// Turning welcome mode on clears easy mode but not USB mode.
    /// </summary>
    public bool WelcomeMode
    {
      get
      {
        return _welcomeMode;
      }
      set
      {
        _welcomeMode = value;
        if (_welcomeMode)
        {
          _easyMode = false;
        }
        UpdateEasyContainer();
      }
    }

    //there's two mode, the normal UI and the Easy Mode
    //the normal UI mode is displayed when EasyMode = false
    //the easy mode content is loaded only when the user needs it 
    //the MainContainer container is the normal UI
    //the EasyUIContainer container is the destination for the Easy Mode


    private void UpdateEasyContainer()
    {
      // Before InitializeComponent these named elements are null, so any mode change made then
      // only stores the flags.
      if (MainContainer == null || EasyContainer == null)
      {
        return;
      }

      // The normal UI is hidden only in easy mode (Hidden keeps its layout space); the easy
      // container shows whenever any of the three flags is set.
      MainContainer.Visibility = _easyMode ? Visibility.Hidden : Visibility.Visible;
      EasyContainer.Visibility = _easyMode || _usbDeviceMode || _welcomeMode ? Visibility.Visible : Visibility.Collapsed;

      // Detaches the current child first, because a WPF element can have only one parent when it
      // is assigned again below.
      EasyContainer.Child = null;

      // Checked in the order USB, easy, welcome; with both USB and welcome flags set, the USB
      // control is shown.
      if (_usbDeviceMode)
      {
        //clear EasyMode content
        EasyMovieControl = null;

        //load if needed
        if (UsbDeviceControl == null)
        {
          // Built lazily and reused while the reference is kept; it takes the current DataContext
          // and whatever add-ins exist at that moment.
          UsbDeviceControl = new UsbDeviceWizard.UsbDeviceControl();
          UsbDeviceControl.DataContext = DataContext;
          UsbDeviceControl.Addins = _addins;
        }
        EasyContainer.Child = UsbDeviceControl;
      }
      else if (_easyMode)
      {
        //clear UsbDevice content
        UsbDeviceControl = null;
        // Easy mode drops both other controls, so each is rebuilt with fresh state the next time
        // its mode is chosen.
        WelcomeControl = null;

        //load if needed
        if (EasyMovieControl == null)
        {
          EasyMovieControl = new EasyMovieCreatorControl();
          EasyMovieControl.DataContext = DataContext;
          EasyMovieControl.Addins = _addins;
        }
        EasyContainer.Child = EasyMovieControl;
      }
      else if (_welcomeMode)
      {
        //clear content
        EasyMovieControl = null;

        //load if needed
        if (WelcomeControl == null)
        {
          // Built lazily like the other controls; only the easy control is dropped when this
          // branch runs.
          WelcomeControl = new WelcomeWizard.WelcomeControl();
          WelcomeControl.DataContext = DataContext;
          WelcomeControl.Addins = _addins;
        }
        EasyContainer.Child = WelcomeControl;
      }

      return;
    }
    #endregion


    #region Methods


    //if the project is modified asks the user for a save
    internal bool SaveIfModified()
    {
      //check if project modified and ask for save
      if (_project.IsModified)
      {

        // Cancel returns false. Yes saves and returns false if there is still no file name,
        // meaning the save dialog was cancelled. No returns true without saving.
        MessageBoxResult res = MessageBox.Show(StringTableHelper.GetString(typeof(MainWindow), "AskForSave"), _project.Name, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        if (res == MessageBoxResult.Cancel)
          return false;

        if (res == MessageBoxResult.Yes)
        {
          SaveProject();
          if (_project.FileName == null)
            return false;
        }
      }
      return true;
    }

    //create a new project
    internal void NewProjectSilent()
    {

      //first unload the old project
      _project.Unload();

      // The old project is unloaded before the replacement is made; RefreshDataContext then hands
      // the new one to add-ins and bindings.
      _project = Project.NewProject();

      //rset the data context
      RefreshDataContext();
    }

    internal void NewProject()
    {
      NewProjectSilent();
      // The wizard and output folder handling run only when the project type setting is "Video".
      if (Properties.Settings.Default.ProjectType.Equals("Video"))
      {
        // Empty output folders default to the user's Personal (documents) folder and are saved
        // immediately.
        if (string.IsNullOrEmpty((string)Properties.Settings.Default["AuthorOutputFolder"]))
        {
          Properties.Settings.Default["AuthorOutputFolder"] = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
          Properties.Settings.Default.Save();
        }
        if (string.IsNullOrEmpty((string)Properties.Settings.Default["ExportOutputFolder"]))
        {
          Properties.Settings.Default["ExportOutputFolder"] = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
          Properties.Settings.Default.Save();
        }

        _project.DirectoryName = (string)Properties.Settings.Default["ExportOutputFolder"];
        NewProjectWindow wizard = new NewProjectWindow { Owner = this };

        wizard.DataContext = _project;
        wizard.Addins = _addins;
        wizard.ShowDialog();
        // Builds the project file from the wizard's folder and name: folder C:\Movies, name Trip
        // and extension "mvp" give C:\Movies\Trip.mvp. ChangeExtension replaces any dotted suffix,
        // so the name "Trip.v2" also gives Trip.mvp.
        string fullName = System.IO.Path.ChangeExtension(Path.Combine(_project.DirectoryName, _project.Name), Properties.Settings.Default.ProjectFileExtension);

        // Both output folders follow the folder of the new project file.
        Properties.Settings.Default["AuthorOutputFolder"] = Path.GetDirectoryName(fullName);
        Properties.Settings.Default["ExportOutputFolder"] = Path.GetDirectoryName(fullName);
        Properties.Settings.Default.Save();

        _project.FileName = fullName;
      }
    }

    //open a project
    internal void OpenProject(string filename)
    {
      //first unload the project (if any)
      if (_project != null)
      {
        // Releases the current project before Project.Load replaces it.
        _project.Unload();
      }

      //call the static load method of the project class
      _project = Project.Load(filename);

      //add to mru
      _mru.AddItem(filename);

      //rset the data context
      RefreshDataContext();

      //file name for demo scene
      #region Normalize media file paths
      string curFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      string path = Path.Combine(curFolder, @"Data\Scenes");

      foreach (var title in _project.Titles)
      {
        foreach (var track in title.Tracks)
        {
          foreach (var source in track.Sources)
          {
            Clip clip = source as Clip;
            if (clip.SourcePath != null)
            {
              // Relative clip paths are resolved against the project file's folder, except for
              // Anim clips: D:\P\a.prj with "media\x.avi" gives D:\P\media\x.avi.
              if (!Path.IsPathRooted(clip.SourcePath) && !(clip is Anim))
              {
                clip.SourcePath = Path.Combine(Path.GetDirectoryName(filename), clip.SourcePath);
              }
            }
          }
        }
      }
      #endregion

      #region Normalize menu paths
      if (_project.Menu != null)
      {
        // Menu paths containing "Menu\" are joined to the project folder; Path.Combine returns a
        // rooted second path unchanged.
        if (_project.Menu.Background.SourcePath != null && _project.Menu.Background.SourcePath.Contains("Menu\\"))
          _project.Menu.Background.SourcePath = Path.Combine(Path.GetDirectoryName(filename), _project.Menu.Background.SourcePath);


        if (_project.Menu.Background.VideoSourcePath != null && _project.Menu.Background.VideoSourcePath.Contains("Menu\\"))
          _project.Menu.Background.VideoSourcePath = Path.Combine(Path.GetDirectoryName(filename), _project.Menu.Background.VideoSourcePath);

        if (_project.Menu.IntroductoryVideo != null && _project.Menu.IntroductoryVideo.Contains("Menu\\"))
          _project.Menu.IntroductoryVideo = Path.Combine(Path.GetDirectoryName(filename), _project.Menu.IntroductoryVideo);

        if (_project.Menu.BackgroundMusic != null && _project.Menu.BackgroundMusic.Contains("Menu\\"))
          _project.Menu.BackgroundMusic = Path.Combine(Path.GetDirectoryName(filename), _project.Menu.BackgroundMusic);
      }

      #endregion



      // The progress dialog is shown only when the project has media to load.
      int total = _project.MultimediaCount;

      if (total > 0)
      {
        // Every UI update inside the action goes through Dispatcher.Invoke, so the action can run
        // off the UI thread. Each LoadMedias callback increments count; with total 4, the third
        // callback shows 0.75.
        ProgressAction action = (ProgressInfo progressInfo) =>
        {
          Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
          {
            progressInfo.Label = StringTableHelper.GetString(typeof(MainWindow), "LoadingProject");
          }));
          int count = 0;
          _project.LoadMedias(() =>
            {
              ++count;

              Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
              {
                progressInfo.Progress = (double)count / total;
              }));
            });

          // Sets the final ratio after LoadMedias returns.
          Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => progressInfo.Progress = (double)count / total));
        };
        ProgressDialog progress = new ProgressDialog(action)
        {
          IsCancelVisible = false,
          Owner = this
        };
        // Modal, so OpenProject returns only after media loading finishes.
        progress.ShowDialog();
      }

    }

    //one module selected, show the addin
    private void ModulesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      ShowAddIn(ModulesList.SelectedIndex);
    }

    //show/hide the addins
    private void ShowAddIn(int index)
    {
      MainModuleHostView addIn = LoadAddIn(index);

      if (addIn != null)
      {
        AddInUIHost.SelectedItem = addIn.ModuleUI;
      }

    }

    //load an addinf from the file
    private MainModuleHostView LoadAddIn(int index)
    {
      // Out-of-range indexes, including -1 when nothing is selected, yield null and ShowAddIn does
      // nothing.
      if (index < 0 || index >= _addins.Count)
        return null;

      MainModuleHostView addIn = null;

      try
      {
        addIn = _addins[index];
      }
      catch (Exception e)
      {
        Trace.WriteLine("Error : Could not load addin : " + e.Message);

        addIn = null;
      }

      if (addIn != null)
      {
        // Settings are handed over on every selection, not just the first.
        addIn.AppSettings = Properties.Settings.Default;

        // Only the first time an add-in is shown does it get the project and have its UI added to
        // the host; the cursor is set to Wait before that.
        if (!AddInUIHost.TransitionableChildren.Contains(addIn.ModuleUI))
        {
          Application.Current.MainWindow.Cursor = Cursors.Wait;
          addIn.Project = _project;

          AddInUIHost.TransitionableChildren.Add(addIn.ModuleUI);
        }
      }

      return addIn;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      if (Application.Current == null)
        return;

      // Opens the document stored under "OpenDocument" in the application properties, if one is
      // present.
      if (!String.IsNullOrEmpty(Application.Current.Properties["OpenDocument"] as string))
        OpenProject(Application.Current.Properties["OpenDocument"] as string);
    }

    #endregion
    private void MainWindow_StateChanged(object sender, EventArgs e)
    {
      // Minimizing leaves the flag unchanged, so the last normal or maximized state is the one
      // restored.
      if (WindowState == WindowState.Maximized)
        Properties.Settings.Default.WindowMaximized = true;
      else if (WindowState == WindowState.Normal)
        Properties.Settings.Default.WindowMaximized = false;
    }
    private void ClosingStartMenu_Completed(object sender, EventArgs e)
    {

    }

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      // Applies the saved maximized state before the window is first shown.
      if (Properties.Settings.Default.WindowMaximized)
        WindowState = WindowState.Maximized;
      else
        WindowState = WindowState.Normal;
    }
    private void RefreshDataContext()
    {
      // When add-ins are not loaded, nothing below runs, including the DataContext update.
      if (_addins == null || _addins.Modules == null)
        return;

      foreach (MainModuleHostView addIn in _addins.Modules)
      {
        addIn.Project = _project;
      }


      // Of the mode controls, only the easy control is given the new project here.
      if (EasyMovieControl != null)
        EasyMovieControl.DataContext = _project;

      DataContext = _project;

    }

    #region Commands

    /// <summary>
    /// Save is always available.
    /// </summary>
    private void CommandSave_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    private void Command_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    //command executed
    private void Command_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // The localized filter is formatted with the project extension in upper and lower case.
      string filer = string.Format(StringTableHelper.GetString(typeof(MainWindow), "DocumentFileFilter"),
                    Properties.Settings.Default.ProjectFileExtension.ToUpper(), Properties.Settings.Default.ProjectFileExtension.ToLower());
      // Dispatches on the command object; New and Open first call SaveIfModified and stop if it
      // returns false.
      if (e.Command == PelbeTro.Video.Utilities.Commands.New)
      {
        if (!SaveIfModified())
          return;

        NewProject();
      }
      else if (e.Command == PelbeTro.Video.Utilities.Commands.Open)
      {
        if (!SaveIfModified())
          return;

        OpenFileDialog dialog = new OpenFileDialog();
        dialog.RestoreDirectory = true;
        dialog.Filter = filer;

        if (!dialog.ShowDialog().Value)
        {
          return;
        }


        OpenProject(dialog.FileName);
      }
      else if (e.Command == PelbeTro.Video.Utilities.Commands.Save)
      {
        SaveProject();
      }
      else if (e.Command == PelbeTro.Video.Utilities.Commands.SaveAs)
      {
        SaveFileDialog dialog = new SaveFileDialog();
        dialog.RestoreDirectory = true;
        dialog.Filter = filer;

        if (dialog.ShowDialog().Value)
        {
          // Save As writes to the chosen file and adds it to the recent files.
          Project.Save(_project, dialog.FileName);
          _mru.AddItem(dialog.FileName);
        }
      }
      else if (e.Command == PelbeTro.Video.Utilities.Commands.Close)
      {
        Application.Current.Shutdown();
      }
      else if (e.Command == PelbeTro.Video.Utilities.Commands.Properties)
      {
        OptionsWindow dialog = new OptionsWindow() { Owner = this };
        dialog.ShowDialog();

        // Re-reads auto-save settings in case the options window changed them.
        UpdateAutoSaveConfiguration();
      }
      else if (e.Command == PelbeTro.Video.Utilities.Commands.Help)
      {
        // Looks for the help file under the UI culture folder, then under the neutral resources
        // culture folder.
        string path = AppEnvironment.AppPath
          + Path.DirectorySeparatorChar + CultureInfo.CurrentUICulture
          + Path.DirectorySeparatorChar + Properties.Settings.Default.HelpFile;

        if (!File.Exists(path))
        {
          NeutralResourcesLanguageAttribute custAttr = Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(NeutralResourcesLanguageAttribute)) as NeutralResourcesLanguageAttribute;
          if (custAttr != null)
          {
            path = AppEnvironment.AppPath + Path.DirectorySeparatorChar + custAttr.CultureName + Path.DirectorySeparatorChar + Properties.Settings.Default.HelpFile;
          }
        }
        try
        {
          // Opens the file through the shell; a failure is only traced.
          Process.Start(path);
        }
        catch (Exception exc)
        {
          Trace.WriteLine("Failed to launch help :" + exc.Message);
        }
      }
      else if (e.Command == PelbeTro.Video.Utilities.Commands.Register)
      {
        // Same SNState and InstallMode test as at startup decides between the serial dialog and
        // online registration.
        SnapImport.SNInfo sni = SnapImport.SnapMapping.GetSNI();
        if (sni.SNState != 1 || sni.InstallMode != 1)
        {
          SerialNumberDialog dialog = new SerialNumberDialog(new SerialNumberViewModel()) { Owner = this };
          dialog.SetAppTitle(Properties.Settings.Default.ApplicationName);
          dialog.ShowDialog();
        }
        else
        {
          new AlraVik.OLR(Properties.Settings.Default.SNAPKeyName).OnLineRegister(true);
        }
      }
    }


    //save the project
    private void SaveProject()
    {
      string filer = string.Format(StringTableHelper.GetString(typeof(MainWindow), "DocumentFileFilter"),
                    Properties.Settings.Default.ProjectFileExtension.ToUpper(), Properties.Settings.Default.ProjectFileExtension.ToLower());
      // With no file name the user picks one; if they cancel, nothing is saved and FileName stays
      // null, which SaveIfModified checks.
      if (_project.FileName == null)
      {
        SaveFileDialog dialog = new SaveFileDialog();
        dialog.RestoreDirectory = true;
        dialog.Filter = filer;

        if (dialog.ShowDialog().Value)
        {
          Project.Save(_project, dialog.FileName);
        }
      }
      else
      {
        Project.Save(_project, _project.FileName);
      }

      _mru.AddItem(_project.FileName);

      // Restarting the running timer makes the next auto-save come a full interval after this
      // save.
      if (_autoSaveTimer.IsEnabled)
      {
        _autoSaveTimer.Stop();
        _autoSaveTimer.Start();
      }
    }
    #endregion

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Cancelling the save prompt keeps the window open.
      if (!SaveIfModified())
      {
        e.Cancel = true;
        return;
      }

      SaveGraphFilters();

      if (_addins != null && _addins.Modules != null)
      {
        // Removes add-in UI elements one at a time from the front until the host is empty.
        while (AddInUIHost.Children.Count > 0)
        {
          AddInUIHost.Children.Remove(AddInUIHost.Children[0]);
        }
      }

      if (Application.Current != null)
      {
        // Closes every other open window of the application.
        foreach (Window window in Application.Current.Windows)
        {
          if (window != this)
            window.Close();
        }
      }

      // The trial window is shown only when a trial file is configured.
      if (Properties.Settings.Default.TrialFile != null && Properties.Settings.Default.TrialFile.Length > 0)
      {
        TrialWindow trialDialog = new TrialWindow() { Owner = this };
        trialDialog.ShowDialog();
      }
    }

    private void MainWindow_Closed(object sender, EventArgs e)
    {
      // Releases the COM initialization made in MainWindow_Loaded.
      CoUninitialize();
    }

    void WelcomeScreen_Selected(object sender, RoutedEventArgs e)
    {
      // The welcome screen item opens USB mode when App.UsbDeviceWizard is set, otherwise welcome
      // mode.
      if (App.UsbDeviceWizard)
        UsbDeviceMode = true;
      else
        WelcomeMode = true;
    }

    void SupportMenuItem_Selected(object sender, RoutedEventArgs e)
    {
      // Opens the configured support address through the shell.
      Process.Start(Properties.Settings.Default.SupportUrl);
    }

    void UpdateMenuItem_Selected(object sender, RoutedEventArgs e)
    {
      var wih = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow);
      // Starts a manual update with the main window's handle.
      new LiveUpdateEx(Properties.Settings.Default.SNAPKeyName, wih.Handle).OnLiveUpdateManual(1);
    }

    void UpdateConfigMenuItem_Selected(object sender, RoutedEventArgs e)
    {
      App.LU.OnLiveUpdateConfiguration();
    }

    void ActivateMenuItem_Selected(object sender, RoutedEventArgs e)
    {
      ActivateDialog actDlg = new ActivateDialog(new SerialNumberViewModel()) { Owner = Application.Current.MainWindow };
      actDlg.ShowDialog();
    }

    private void AboutButton_Click(object sender, RoutedEventArgs e)
    {
      AboutWindow dialog = new AboutWindow() { Owner = this };
      dialog.ShowDialog();
    }


    /// <summary>
    /// Any exception from mapping the loaded filter names is swallowed, so closing goes on.
    /// </summary>
    private static void SaveGraphFilters()
    {
      try
      {
        GraphFilters.MapLoadedFilterNames();
      }
      catch (Exception)
      {
        return;
      }
    }

    private static void LoadBannedFilters()
    {
      // A banned-filter file in the local data folder takes precedence over the one in the
      // application data folder.
      string path = Path.Combine(AppEnvironment.LocalDataPath, "banned_filters.xml");
      if (!File.Exists(path))
      {
        path = Path.Combine(AppEnvironment.AppDataPath, "banned_filters.xml");
      }

      GraphFilters.LoadBannedFilters(path);
    }

   private void EasyMode_Checked(object sender, RoutedEventArgs e)
    {
      bool bEasyMode = (bool)((CheckBox)sender).IsChecked;
    }

    /// <summary>
    /// Mode flags read by UpdateEasyContainer; the window starts in welcome mode unless the
    /// constructor's assignments change it.
    /// </summary>
    private bool _easyMode;
    private bool _usbDeviceMode;
   private bool _welcomeMode = true;
  }
}
