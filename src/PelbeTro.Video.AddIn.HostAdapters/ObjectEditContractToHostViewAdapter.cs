/*
 * Bridges an object-editing add-in contract to the host's view. The host sets settings and a file
 * path, reads the editing type, reads or writes the InOut string, and opens a modal editor, all by
 * direct forwarding.
 */
using System.AddIn.Pipeline;
using System.Configuration;
using System.Windows;
using PelbeTro.Video.AddIn.Contracts;
using PelbeTro.Video.AddIn.Host.View;


namespace PelbeTro.Video.AddIn.Host.Adapters
{
    [HostAdapter]
    public partial class ObjectEditContractToHostViewAdapter : ObjectEditHostView
    {
        public ObjectEditContractToHostViewAdapter(IObjectEditContract contract)
        {
            _contract = contract;
            _handle = new ContractHandle(_contract);
        }

        public override ApplicationSettingsBase AppSettings
        {
            set { _contract.AppSettings = value; }
        }

        public override string EditingType
        {
            get { return _contract.EditingType; }
        }

        public override string FilePath
        {
            set { _contract.FilePath = value; }
        }

        public override string InOut
        {
            get
            {
                return _contract.InOut;
            }
            set
            {
                _contract.InOut = value;
            }
        }
        /// <summary>
        /// The call returns only when the add-in's modal editor does, and its bool result passes
        /// back unchanged, with owner handed through as given.
        /// </summary>
        public override bool DoModal(Window owner)
        {
            return _contract.DoModal(owner);
        }
    }
}
