/*
 * Adapts an object-edit add-in view to a pipeline contract. Through it the host learns the editing
 * type, sets a file path and settings, exchanges the InOut string in both directions and opens the
 * view as a modal dialog.
 */
using System.AddIn.Pipeline;
using System.Configuration;
using System.AddIn.Contract;
using System.Windows;
using PelbeTro.Video.AddIn.View;

namespace PelbeTro.Video.AddIn.Adapters
{
    [AddInAdapter]
    public partial class ObjectEditAddInViewToContractAdapter : ContractBase, IContract
    {
        public ObjectEditAddInViewToContractAdapter(ObjectEditAddInView view)
        {
            _view = view;
        }

        public string EditingType
        {
            get { return _view.EditingType; }
        }

        public string FilePath
        {
            set { _view.FilePath = value; }
        }

        public string InOut
        {
            get
            {
                return _view.InOut;
            }
            set
            {
                _view.InOut = value;
            }
        }

        /// <summary>
        /// The owner window and the returned flag pass through unchanged, so the result means
        /// whatever the view's dialog reports.
        /// </summary>
        public bool DoModal(Window owner)
        {
            return _view.DoModal(owner);
        }

        public ApplicationSettingsBase AppSettings
        {
            set { _view.AppSettings = value; }
        }
    }
}
