/*
 * Adapts a capture-module add-in view for the host side of a System.AddIn pipeline. It passes the
 * full UI, the simpler UI and the settings straight through to the stored view. Unlike the other
 * adapters, this class is internal.
 */
using System.AddIn.Pipeline;
using System.Configuration;
using System.AddIn.Contract;

using System.Windows;

using PelbeTro.Video.AddIn.View;
namespace PelbeTro.Video.AddIn.Adapters
{
    [AddInAdapter]
    internal partial class CaptureAddInViewToContractAdapter : ContractBase, IContract
    {
        public CaptureAddInViewToContractAdapter(CaptureModuleAddInView view)
        {
            _view = view;
        }

        public FrameworkElement UI
        {
            get { return _view.UI; }
        }

        public FrameworkElement SimpleUI
        {
            get { return _view.SimpleUI; }
        }

        public ApplicationSettingsBase AppSettings
        {
            set { _view.AppSettings = value; }
        }

    }
}
