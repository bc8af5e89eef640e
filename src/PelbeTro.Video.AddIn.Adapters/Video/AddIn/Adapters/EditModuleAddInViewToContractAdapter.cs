/*
 * Adapts an edit-module add-in view to a pipeline contract. The host reads the view's UI and
 * pushes application settings into it, and each member forwards directly to the stored view.
 */
using System.AddIn.Pipeline;
using System.Configuration;
using System.AddIn.Contract;

using System.Windows;
using PelbeTro.Video.AddIn.View;

namespace PelbeTro.Video.AddIn.Adapters
{
    [AddInAdapter]
    public partial class EditModuleAddInViewToContractAdapter : ContractBase, IContract
    {
        public EditModuleAddInViewToContractAdapter(EditModuleAddInView view) 
        {
            _view = view;
        }

        public FrameworkElement UI
        {
            get { return _view.UI; }
        }

        public ApplicationSettingsBase AppSettings
        {
            set { _view.AppSettings = value; }
        }
    }
}
