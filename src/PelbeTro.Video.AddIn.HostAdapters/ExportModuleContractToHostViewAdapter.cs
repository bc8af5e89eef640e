/*
 * Presents an export add-in contract as the host's export view. The host reads the UI, the encoder
 * and the profile content as plain objects, then calls PostProd with the encoded file's path, and
 * each call is forwarded unchanged.
 */
using System.AddIn.Pipeline;
using System.Configuration;
using System.Windows;
using PelbeTro.Video.AddIn.Contracts;
using PelbeTro.Video.AddIn.Host.View;


namespace PelbeTro.Video.AddIn.Host.Adapters
{
    [HostAdapter]
    public partial class ExportModuleContractToHostViewAdapter : ExportModuleHostView
    {
        public ExportModuleContractToHostViewAdapter(IExportModuleVideoFormatContract contract)
        {
            _contract = contract;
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

        public override object Encoder
        {
            get { return _contract.Encoder; }
        }
        
        public override object ProfileContent
        {
            get { return _contract.ProfileContent; }
        }

        /// <summary>
        /// Any path the host passes, including null or empty, reaches the add-in without a check.
        /// </summary>
        public override void PostProd(string encodedFilePath)
        {
            _contract.PostProd(encodedFilePath);
        }
    }
}
