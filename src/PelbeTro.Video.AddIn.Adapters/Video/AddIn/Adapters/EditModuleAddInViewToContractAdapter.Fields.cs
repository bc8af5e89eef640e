/*
 * Holds the edit module add-in view behind this adapter's IEditModuleSourcesContract
 * implementation.
 */
using PelbeTro.Video.AddIn.Contracts;
using PelbeTro.Video.AddIn.View;

namespace PelbeTro.Video.AddIn.Adapters
{
    partial class EditModuleAddInViewToContractAdapter : IEditModuleSourcesContract
    {
        private EditModuleAddInView _view;
    }
}
