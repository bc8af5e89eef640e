/*
 * File dialog contract launched by an id string, with an optional filesystem flag, a LastPath and
 * a FileOpening event.
 */
using System;

namespace PelbeTro.Plugin.Interfaces
{
    public interface IFileDialogPlugin : IPlugin
    {
        event EventHandler FileOpening;
        void Launch(String pID, Boolean resultUsingFilesystem);
        void Launch(String pID);
        String LastPath { get; set; }
    }
}
