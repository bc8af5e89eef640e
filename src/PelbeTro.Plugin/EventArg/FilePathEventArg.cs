/*
 * Event data carrying one file path, used by IReturningObjectPlugin.FilePath.
 */
using System;

namespace PelbeTro.Plugin.EventArg
{
    public class FilePathEventArg: EventArgs
    {
        public string FilePath { get; set; }
        public FilePathEventArg(string path)
        {
            FilePath = path;
        }
    }
}
