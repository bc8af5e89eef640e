/*
 * Exposes a capture add-in contract as the host's capture view. It hands back the full and simple
 * UI elements, passes settings in, and forwards every call unchanged.
 */
using System.AddIn.Pipeline;
using System.Configuration;
using System.Windows;
using PelbeTro.Video.AddIn.Contracts;
using PelbeTro.Video.AddIn.Host.View;


namespace PelbeTro.Video.AddIn.Host.Adapters
{
    [HostAdapter]
    public partial class CaptureModuleContractToHostViewAdapter : CaptureModuleHostView
    {
        public CaptureModuleContractToHostViewAdapter(ICaptureModuleContract contract)
        {
            _contract = contract;
            // Holding the handle keeps the contract's lifetime token, so the add-in is not
            // released while this adapter is in use.
            _handle = new ContractHandle(_contract);
        }

        public override FrameworkElement UI
        {
            get { return _contract.UI; }
        }

        public override FrameworkElement SimpleUI
        {
            get { return _contract.SimpleUI; }
        }

        public override ApplicationSettingsBase AppSettings
        {
            set { _contract.AppSettings = value; }
        }
    }
}
