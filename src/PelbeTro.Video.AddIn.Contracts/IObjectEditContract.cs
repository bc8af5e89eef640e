using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Configuration;
using System.Windows;

namespace PelbeTro.Video.AddIn.Contracts
{
    /// <summary>
    /// Contract of a clip editor run as a modal dialog.
    /// </summary>
    [AddInContract]
    public interface IObjectEditContract : IContract
    {
        ApplicationSettingsBase AppSettings { set; }
        string EditingType { get; }
        string FilePath { set; }
        string InOut { get; set; }
        bool DoModal(Window owner);
    }
}
