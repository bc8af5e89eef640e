/*
 * Observable list of export presets that raises change notifications for bound views.
 */
using System.Collections.ObjectModel;

namespace PelbeTro.Utilities
{
    public class ExportFormats : ObservableCollection<ExportFormat>
    { }
}
