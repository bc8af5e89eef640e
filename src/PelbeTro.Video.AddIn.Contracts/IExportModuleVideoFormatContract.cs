using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Configuration;
using System.Windows;

namespace PelbeTro.Video.AddIn.Contracts
{
    /// <summary>
    /// Contract of a video format module of the export module: its UI, encoder, profile and
    /// post-production step.
    /// </summary>
    [AddInContract]
    public interface IExportModuleVideoFormatContract : IContract
    {
        FrameworkElement UI { get; }
        ApplicationSettingsBase AppSettings { set; }
        object Encoder { get; }
        object ProfileContent { get; }
        void PostProd(string encodedFilePath);
    }
}
