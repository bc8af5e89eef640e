/*
 * Plugs the export feature into the host as a main-module add-in. The host pushes in a project and
 * the application settings through write-only properties, and asks for two lazily created views.
 * The project is kept in a field and given to each view as its DataContext, whether the views are
 * created before or after it arrives.
 */
using System.AddIn;
using System.Windows;

using PelbeTro.Video.AddIn.View;
using PelbeTro.Video.Project;
using System.AddIn.Pipeline;

namespace PelbeTro.Video.AddIn.Export
{
    [AddIn("Export", Version = "1.0.0.0", Description = "Video export module", Publisher = "Northwind Studio")]
    [QualificationData("Priority", "200")]
    [QualificationData("AddInFolderName", "AddIn.Export")]
    public class ExportModule : MainModuleAddInView
    {
        Project.Project _project;

        #region Override methods, properties..

        /// <summary>
        /// Static so ExportModuleControl can read it as ExportModule.Settings; it stays null until
        /// the host sets AppSettings.
        /// </summary>
        static internal System.Configuration.ApplicationSettingsBase Settings;

        ExportModuleControl _ui;
        SimpleExportModuleControl _simpleui;

        /// <summary>
        /// Returns the Visual model. 
        /// If it's not initialized, initialize it.
        /// </summary>
        public override FrameworkElement ModuleUI
        {
            get
            {
                if (_ui == null)
                {
                    _ui = new ExportModuleControl();
                    _ui.DataContext = _project;
                }

                return _ui;
            }
        }
        public override FrameworkElement SimpleModuleUI
        {
            get
            {
                if (_simpleui == null)
                {
                    _simpleui = new SimpleExportModuleControl();
                    _simpleui.DataContext = _project;
                }

                return _simpleui;
            }
        }

        /// <summary>
        /// Sets the Project.
        /// </summary>
        public override object Project
        {
            set
            {
                // A value that is not a Project becomes null through 'as', and that null is also
                // pushed to any existing view.
                _project = value as Project.Project;
                if (_ui != null)
                    _ui.DataContext = _project;
                if (_simpleui != null)
                    _simpleui.DataContext = _project;
            }
        }

        public override System.Configuration.ApplicationSettingsBase AppSettings
        {
            set { Settings = value; }
        }


        #endregion Override
    }
}
