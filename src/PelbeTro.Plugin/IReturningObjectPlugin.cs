/*
 * Plugin contract that raises FilePath with a FilePathEventArg carrying a path.
 */
using System;
using PelbeTro.Plugin.EventArg;

namespace PelbeTro.Plugin
{
    public interface IReturningObjectPlugin : IPlugin
    {
        event EventHandler<FilePathEventArg> FilePath;
    }
}
