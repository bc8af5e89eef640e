/*
 * Adapts an export-module add-in view to a pipeline contract. It forwards the UI, the encoder and
 * profile content objects, the settings and the post-production call directly to the stored view,
 * with no conversion.
 */
using System.AddIn.Pipeline;
using System.Configuration;
using System.Text;
using System.Windows;
using System.AddIn.Contract;
using PelbeTro.Video.AddIn.View;

namespace PelbeTro.Video.AddIn.Adapters
{
    [AddInAdapter]
    public partial class ExportModuleAddInViewToContractAdapter : ContractBase, IContract
    {
        public ExportModuleAddInViewToContractAdapter(ExportModuleAddInView view)
        {
            _view = view;
        }

        public FrameworkElement UI
        {
            get { return _view.UI; }
        }

        public object Encoder
        {
            get { return _view.Encoder; }
        }

        public object ProfileContent
        {
            get { return _view.ProfileContent; }
        }

        public ApplicationSettingsBase AppSettings
        {
            set { _view.AppSettings = value; }
        }

        /// <summary>
        /// The encoded file path goes to the view unchanged, and any post-processing of that file
        /// is done by the view.
        /// </summary>
        public void PostProd(string encodedFilePath)
        {
            _view.PostProd(encodedFilePath);
        }
    }
}
