/*
 * Defines what an export add-in exposes: a UI, write-only settings, the encoder and profile
 * content as untyped objects, and a post-production step taking a file path.
 */
using System.AddIn.Pipeline;
using System.Configuration;
using System.Windows;

namespace PelbeTro.Video.AddIn.View
{
    [AddInBase()]
    public abstract class ExportModuleAddInView
    {
        public abstract FrameworkElement UI {get;}

        public abstract ApplicationSettingsBase AppSettings { set; }

        public abstract object Encoder{ get;}
        public abstract object ProfileContent{ get; }

        public abstract void PostProd(string encodedFilePath);
    }
}
