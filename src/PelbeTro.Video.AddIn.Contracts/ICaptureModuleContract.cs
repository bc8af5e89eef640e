using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Configuration;
using System.Windows;

namespace PelbeTro.Video.AddIn.Contracts
{
    /// <summary>
    /// Contract of a capture module, with a full and a simple UI.
    /// </summary>
    [AddInContract]
    public interface ICaptureModuleContract : IContract
    {
        FrameworkElement UI { get; }
        FrameworkElement SimpleUI { get; }
        ApplicationSettingsBase AppSettings { set; }
    }
}
