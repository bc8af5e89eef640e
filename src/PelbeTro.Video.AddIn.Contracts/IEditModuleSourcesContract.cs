using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Configuration;
using System.Windows;

namespace PelbeTro.Video.AddIn.Contracts
{
    /// <summary>
    /// Contract of a sources module shown inside the edit module.
    /// </summary>
    [AddInContract]
    public interface IEditModuleSourcesContract : IContract
    {
        FrameworkElement UI { get; }
        ApplicationSettingsBase AppSettings { set; }
    }
}
