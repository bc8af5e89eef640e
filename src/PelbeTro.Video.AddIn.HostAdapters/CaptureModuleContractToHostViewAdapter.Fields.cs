/*
 * Holds the capture module contract the adapter wraps, and a ContractHandle that holds that
 * contract's lifetime token.
 */
using System.AddIn.Pipeline;
using PelbeTro.Video.AddIn.Contracts;

namespace PelbeTro.Video.AddIn.Host.Adapters
{
    partial class CaptureModuleContractToHostViewAdapter
    {
        private ICaptureModuleContract _contract;
        private ContractHandle _handle;
    }
}
