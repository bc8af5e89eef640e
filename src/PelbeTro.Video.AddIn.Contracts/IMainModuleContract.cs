using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Configuration;
using System.Windows;

namespace PelbeTro.Video.AddIn.Contracts
{
    /// <summary>
    /// Contract of a main module (edit, export, author...): its full and simple UI, the project and
    /// the shared settings it is handed.
    /// </summary>
    [AddInContract]
    public interface IMainModuleContract : IContract
    {
        FrameworkElement ModuleUI { get; }
        FrameworkElement SimpleModuleUI { get; }
        object Project { set; }
        ApplicationSettingsBase AppSettings { set; }
    }
}
