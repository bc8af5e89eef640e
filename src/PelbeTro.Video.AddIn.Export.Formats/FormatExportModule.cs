using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows;

using PelbeTro.Video.AddIn.View;
using PelbeTro.Video.Controls.Export;
using PelbeTro.Video.Core;
using PelbeTro.Video.Project;

namespace PelbeTro.Video.AddIn.Export
{
    /// <summary>
    /// Base of the format export add-ins: lists the format's profiles and hands the export module
    /// the format's renderer set to the chosen profile. Each add-in assembly builds it in, because
    /// System.AddIn reads an add-in's base classes only from its own folder and the add-in views.
    /// </summary>
    public abstract class FormatExportModule : ExportModuleAddInView
    {
        private readonly FileRenderer _renderer;
        private EncodingProfilesBrowserControl _ui;

        protected FormatExportModule(FileRenderer renderer)
        {
            _renderer = renderer;
        }

        /// <summary>
        /// The format's profiles of Content.AvailableContent.
        /// </summary>
        protected abstract IEnumerable<EncodingProfileContentObject> Profiles { get; }

        public override FrameworkElement UI
        {
            get
            {
                // The list selects the project's output format when it is one of these profiles;
                // the project comes as the DataContext of the export module that hosts this UI.
                if (_ui == null)
                {
                    _ui = new EncodingProfilesBrowserControl { ContentSource = Profiles };
                    _ui.ProfilesList.DisplayMemberPath = "Description";
                }
                return _ui;
            }
        }

        public override ApplicationSettingsBase AppSettings
        {
            set { }
        }

        /// <summary>
        /// The renderer, set to the profile of ProfileContent.
        /// </summary>
        public override object Encoder
        {
            get
            {
                EncodingProfileContentObject profileContent = ProfileContent as EncodingProfileContentObject;
                if (profileContent != null)
                {
                    // A Windows Media profile is filled from its system profile or profile file
                    // first.
                    WmvEncodingProfile wmvProfile = profileContent.Content as WmvEncodingProfile;
                    if (wmvProfile != null)
                    {
                        WmvEncodingProfile.ProfilesFolder = WmvProfileContentObject.ProfilesFolderPath;
                        wmvProfile.LoadProfile();
                    }
                    _renderer.Profile = profileContent.Content as EncodingProfile;
                }
                return _renderer;
            }
        }

        /// <summary>
        /// The profile picked in the list, else the format's first profile (the simple export
        /// never shows the list).
        /// </summary>
        public override object ProfileContent
        {
            get
            {
                if (_ui != null && _ui.ProfilesList.SelectedItem != null)
                    return _ui.ProfilesList.SelectedItem;
                return Profiles.FirstOrDefault();
            }
        }

        public override void PostProd(string encodedFilePath)
        {
        }
    }
}
