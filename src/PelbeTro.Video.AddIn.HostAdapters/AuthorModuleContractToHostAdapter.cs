/*
 * Adapts an authoring add-in contract to the host's view through the System.AddIn pipeline, and
 * each member here passes straight to the contract with no conversion or checks. The host sets
 * settings and a burning device, queries formats and their capabilities, selects a format, runs
 * Author and then CleanUp. The estimation members report an expected output size.
 */
using System.AddIn.Pipeline;
using PelbeTro.Video.AddIn.Contracts;
using PelbeTro.Video.AddIn.Host.View;
using System.Configuration;
using System.Collections.Generic;
using System.Windows;

namespace PelbeTro.Video.AddIn.Host.Adapters
{
    [HostAdapter]
    public partial class AuthorModuleContractToHostAdapter : AuthorModuleHostView
    {
        public AuthorModuleContractToHostAdapter(IAuthorModuleContract contract)
        {
            _contract = contract;
            // The ContractHandle takes a lifetime token on the stored contract, which keeps the
            // add-in side alive for as long as this adapter holds it.
            _handle = new ContractHandle(_contract);
        }

        /// <summary>
        /// The setting is write-only, so the host can push settings to the add-in but never read
        /// them back through this view.
        /// </summary>
        public override ApplicationSettingsBase AppSettings
        {
            set { _contract.AppSettings = value; }
        }

        public override FrameworkElement UI
        {
            get { return _contract.UI; }
        }

        public override List<object> Formats
        {
            get { return _contract.Formats; }
        }

        public override DataTemplate Template
        {
            get { return _contract.Template; }
        }

        public override object GetCapsForFormat(object format)
        {
            return _contract.GetCapsForFormat(format);
        }

        public override void SelectFormat(object format)
        {
            _contract.SelectFormat(format);
        }

        public override object BurningDevice
        {
            set { _contract.BurningDevice = value; }
        }

        public override object BurningVolume
        {
            get { return _contract.BurningVolume; }
        }

        public override void Author(object Output, object Project)
        {
            _contract.Author(Output, Project);
        }

        public override void CleanUp()
        {
            _contract.CleanUp();
        }

        public override List<object> EstimationFormats
        {
            get { return _contract.EstimationFormats; }
        }

        public override DataTemplate EstimationTemplate
        {
            get { return _contract.EstimationTemplate; }
        }

        public override bool HasEstimation
        {
            get { return _contract.HasEstimation; }
        }

        /// <summary>
        /// Format and duration reach the add-in unchanged, and the returned size comes back as
        /// given.
        /// </summary>
        public override long GetEstimatedSize(object format, double duration)
        {
            return _contract.GetEstimatedSize(format,duration);
        }
    }
}
