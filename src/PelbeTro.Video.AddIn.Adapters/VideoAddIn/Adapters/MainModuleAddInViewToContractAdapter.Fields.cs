/*
 * Holds the main module add-in view behind this adapter's IMainModuleContract implementation.
 */
using PelbeTro.Video.AddIn.Contracts;
using PelbeTro.Video.AddIn.View;

namespace PelbeTro.VideoAddIn.Adapters
{
    partial class MainModuleAddInViewToContractAdapter : IMainModuleContract
    {
        private MainModuleAddInView _view;
    }
}
