/*
 * Holds the author add-in view behind this adapter's IAuthorModuleContract implementation.
 */
using PelbeTro.Video.AddIn.Contracts;
using PelbeTro.Video.AddIn.View;

namespace PelbeTro.Video.AddIn.Adapters
{
    partial class AuthorAddInViewToContractAdapter : IAuthorModuleContract
    {
        private AuthorModuleAddInView _view;
    }
}
