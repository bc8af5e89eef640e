/*
 * Defines an object-editing add-in: it reports its editing type, takes a file path, reads and
 * writes an InOut string, and shows a modal dialog over an owner window.
 */
using System.AddIn.Pipeline;
using System.Configuration;
using System.Windows;

namespace PelbeTro.Video.AddIn.View
{
    [AddInBase()]
    public abstract class ObjectEditAddInView
    {
        public abstract ApplicationSettingsBase AppSettings { set; }

        public abstract string EditingType {get;}
        public abstract string FilePath {set;}
        public abstract string InOut {get;set;}
        public abstract bool DoModal(Window owner);
    }
}
