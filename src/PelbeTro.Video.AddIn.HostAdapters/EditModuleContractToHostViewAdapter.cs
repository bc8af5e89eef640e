/*
 * Wraps an editing add-in contract as the host's edit view, and forwards its UI and its write-only
 * settings directly.
 */
using System.AddIn.Pipeline;
using System.Configuration;
using System.Windows;
using PelbeTro.Video.AddIn.Contracts;
using PelbeTro.Video.AddIn.Host.View;


namespace PelbeTro.Video.AddIn.Host.Adapters
{
    [HostAdapter]
    public partial class EditModuleContractToHostViewAdapter : EditModuleHostView
    {
        public EditModuleContractToHostViewAdapter(IEditModuleSourcesContract contract)
        {
            _contract = contract;
            // The handle keeps a lifetime token on the contract, so the contract is not released
            // while this adapter lives.
            _handle = new ContractHandle(_contract);
        }

        public override FrameworkElement UI
        {
            get { return _contract.UI; }
        }

        public override ApplicationSettingsBase AppSettings
        {
            set { _contract.AppSettings = value; }
        }
    }
}
