using System;
using PelbeTro.Plugin.EventArg;
using PelbeTro.Plugin.Interfaces;

namespace PelbeTro.Plugin.FileDialog
{
    /// <summary>
    /// File dialog plug-in launched by PelbeTro.Print when a device is inserted: the static RunPlugin
    /// (found by name) gives a new instance, and Launch shows PhotoImportWnd on the device. After
    /// Import the checked photos go to FileOpening; after Cancel nothing is raised.
    /// </summary>
    [FileDialogPlugin(Name = "PhotoImport", Description = "Photo import")]
    public class PhotoImportPlugin : IFileDialogPlugin
    {
        public event EventHandler FileOpening;

        public string LastPath { get; set; }

        public static IFileDialogPlugin RunPlugin()
        {
            return new PhotoImportPlugin();
        }

        public void Launch(string pID)
        {
            Launch(pID, true);
        }

        public void Launch(string pID, bool resultUsingFilesystem)
        {
            PhotoImportWnd window = new PhotoImportWnd(pID);
            bool? result = window.ShowDialog();
            LastPath = window.LastPath;
            if (result == true && FileOpening != null)
                FileOpening(this, new StringArrayEventArg(window.GetCheckedFiles(resultUsingFilesystem).ToArray()));
        }
    }
}
