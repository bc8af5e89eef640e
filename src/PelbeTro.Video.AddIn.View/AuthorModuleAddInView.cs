/*
 * Defines what an authoring add-in exposes to the host through the System.AddIn pipeline: injected
 * settings, a UI, output formats with a display template and capabilities, a burning device and
 * volume, authoring with cleanup, and size estimation.
 */
using System.AddIn.Pipeline;
using System.Configuration;
using System.Windows;
using System.Collections.Generic;

namespace PelbeTro.Video.AddIn.View
{
    [AddInBase()]
    public abstract class AuthorModuleAddInView
    {
        public abstract ApplicationSettingsBase AppSettings { set; }

        public abstract FrameworkElement UI {get;}

        public abstract List<object> Formats { get;}
        public abstract DataTemplate Template { get;}
        public abstract object GetCapsForFormat(object format);
        
        public abstract void SelectFormat(object format);
        
        public abstract object BurningDevice {set;}
        public abstract object BurningVolume {get;}

        /// <summary>
        /// Output and Project are typed as object, so implementations cast them to the types they
        /// expect.
        /// </summary>
        public abstract void Author(object Output, object Project);
        public abstract void CleanUp();

        public abstract List<object> EstimationFormats { get; }
        public abstract DataTemplate EstimationTemplate { get; }
        public abstract bool HasEstimation { get; }

        public abstract long GetEstimatedSize(object format, double duration);
    }
}
