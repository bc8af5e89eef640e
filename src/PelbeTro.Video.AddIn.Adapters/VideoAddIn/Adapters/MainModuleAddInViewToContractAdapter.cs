/*
 * Adapts a main-module add-in view to a pipeline contract. It exposes the full and simple module
 * UIs and accepts a project object and settings from the host, and every member forwards directly
 * to the stored view.
 */
using System.AddIn.Pipeline;
using System.Configuration;
using System.Windows;
using System.AddIn.Contract;

using PelbeTro.VideoAddIn.Adapters;
using PelbeTro.Video.AddIn.View;

namespace PelbeTro.VideoAddIn.Adapters
{
    [AddInAdapter]
    public partial class MainModuleAddInViewToContractAdapter : ContractBase, IContract
    {
        public MainModuleAddInViewToContractAdapter(MainModuleAddInView view) 
        {
            _view = view;
        }

        public FrameworkElement ModuleUI
        {
            get { return _view.ModuleUI; }
        }

        public FrameworkElement SimpleModuleUI
        {
            get { return _view.SimpleModuleUI; }
        }

        /// <summary>
        /// This property is write-only, so the host supplies the project but cannot read it back
        /// through this adapter.
        /// </summary>
        public object Project
        {
            set { _view.Project = value; }
        }

        public ApplicationSettingsBase AppSettings
        {
            set { _view.AppSettings = value; }
        }
    }
}
