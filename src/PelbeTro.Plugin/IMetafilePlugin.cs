/*
 * Metafile source contract that loads a file URI as a WPF element or a thumbnail bitmap, opens an
 * explorer, tracks folder paths and accepts a drag adorner.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace PelbeTro.Plugin
{
    public interface IMetafilePlugin : IPlugin
    {
        string FolderPath { get; set; }
        FrameworkElement Load(Uri fileUri);
        BitmapSource GetThumbNail(Uri fileUri);
        void SetDragAdorner(Adorner adorner);
        void SetLastFolder(string folder);
        string OpenExplorer();
        string GetLastFolder();
    }
}
