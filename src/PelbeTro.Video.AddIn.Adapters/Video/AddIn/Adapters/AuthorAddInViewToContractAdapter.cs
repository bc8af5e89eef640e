/*
 * Exposes an author-module add-in view to the host side of a System.AddIn pipeline. The
 * constructor keeps the view, and every member below forwards straight to it with no conversion,
 * so values and exceptions come from the view itself. The [AddInAdapter] attribute lets the
 * pipeline discover the class, and ContractBase provides the contract's lifetime handling.
 */
using System.AddIn.Pipeline;
using System.Configuration;
using System.AddIn.Contract;

using System.Windows;
using System.Collections.Generic;
using PelbeTro.Video.AddIn.View;

namespace PelbeTro.Video.AddIn.Adapters
{
    [AddInAdapter]
    public partial class AuthorAddInViewToContractAdapter : ContractBase, IContract
    {
        /// <summary>
        /// The view is stored without a null check, so a null view only fails when a member is
        /// first used.
        /// </summary>
        public AuthorAddInViewToContractAdapter(AuthorModuleAddInView view) 
        {
            _view = view;
        }

        public FrameworkElement UI
        {
            get { return _view.UI; }
        }

        public List<object> Formats
        {
            get { return _view.Formats; }
        }

        public DataTemplate Template
        {
            get { return _view.Template; }
        }

        public object GetCapsForFormat(object format)
        {
            return _view.GetCapsForFormat(format);
        }

        public void SelectFormat(object format)
        {
            _view.SelectFormat(format);
        }

        /// <summary>
        /// This property is write-only, so the host can hand over a burning device but cannot read
        /// it back through this adapter.
        /// </summary>
        public object BurningDevice
        {
            set { _view.BurningDevice = value; }
        }

        public object BurningVolume
        {
            get { return _view.BurningVolume; }
        }

        public void Author(object Output, object Project)
        {
            _view.Author(Output, Project);
        }

        public void CleanUp()
        {
            _view.CleanUp();
        }

        public List<object> EstimationFormats
        {
            get { return _view.EstimationFormats; }
        }

        public DataTemplate EstimationTemplate
        {
            get { return _view.EstimationTemplate; }
        }

        public bool HasEstimation
        {
            get { return _view.HasEstimation; }
        }

        /// <summary>
        /// The format and duration go to the view unchanged, and the estimated size comes entirely
        /// from the view.
        /// </summary>
        public long GetEstimatedSize(object format, double duration)
        {
            return _view.GetEstimatedSize(format, duration);
        }

        public ApplicationSettingsBase AppSettings 
        { 
            set { _view.AppSettings = value; }
        } 
    }
}
