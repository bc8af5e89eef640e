/*
 * Holds the capture add-in view behind this adapter's ICaptureModuleContract implementation.
 */
using PelbeTro.Video.AddIn.Contracts;
using PelbeTro.Video.AddIn.View;

namespace PelbeTro.Video.AddIn.Adapters
{
    partial class CaptureAddInViewToContractAdapter : ICaptureModuleContract
    {
        private CaptureModuleAddInView _view;
    }
}
