/*
 * Defines what a disc authoring add-in offers the host across the System.AddIn boundary: its
 * settings, UI, formats with their capabilities, the burning device and volume, authoring with
 * cleanup, and size estimates. Formats, output and project are typed as object, so both sides must
 * agree on their real types.
 */
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Collections.Generic;
using System.Configuration;
using System.Windows;

namespace PelbeTro.Video.AddIn.Contracts
{
    /// <summary>
    /// Contract of a disc authoring module: formats, burning and size estimates.
    /// </summary>
    [AddInContract]
    public interface IAuthorModuleContract : IContract
    {
        ApplicationSettingsBase AppSettings { set; }
        FrameworkElement UI { get; }
        List<object> Formats { get; }
        DataTemplate Template { get; }
        object GetCapsForFormat(object format);
        void SelectFormat(object format);
        object BurningDevice { set; }
        object BurningVolume { get; }
        void Author(object Output, object Project);
        void CleanUp();
        List<object> EstimationFormats { get; }
        DataTemplate EstimationTemplate { get; }
        bool HasEstimation { get; }
        long GetEstimatedSize(object format, double duration);
    }
}
