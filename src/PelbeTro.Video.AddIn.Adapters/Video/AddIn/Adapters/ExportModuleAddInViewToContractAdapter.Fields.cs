/*
 * Holds the export module add-in view behind this adapter's IExportModuleVideoFormatContract
 * implementation.
 */
using PelbeTro.Video.AddIn.Contracts;
using PelbeTro.Video.AddIn.View;

namespace PelbeTro.Video.AddIn.Adapters
{
    partial class ExportModuleAddInViewToContractAdapter : IExportModuleVideoFormatContract
    {
        private ExportModuleAddInView _view;
    }
}
