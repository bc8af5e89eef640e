/*
 * Lets the host drive a main add-in module through its contract. The host reads the full and
 * simple UI elements and pushes in the project and settings, both of which are write-only here.
 */
using System.AddIn.Pipeline;
using System.Configuration;
using System.Windows;
using PelbeTro.Video.AddIn.Contracts;
using PelbeTro.Video.AddIn.Host.View;


namespace PelbeTro.Video.AddIn.Host.Adapters
{
    [HostAdapter]
    public partial class MainModuleContractToHostViewAdapter : MainModuleHostView
    {
        public MainModuleContractToHostViewAdapter(IMainModuleContract contract)
        {
            _contract = contract;
            // Passing the parameter rather than the field refers to the same object, and the
            // handle holds that contract's lifetime token while this adapter lives.
            _handle = new ContractHandle(contract);
        }

        public override FrameworkElement ModuleUI
        {
            get { return _contract.ModuleUI; }
        }

        public override FrameworkElement SimpleModuleUI
        {
            get { return _contract.SimpleModuleUI; }
        }

        public override object Project
        {
            set { _contract.Project = value; }
        }

        public override ApplicationSettingsBase AppSettings
        {
            set { _contract.AppSettings = value; }
        }
    }
}
