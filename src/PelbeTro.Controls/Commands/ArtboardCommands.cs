using System.Windows.Input;

namespace PelbeTro.Controls.Commands
{
    /// <summary>
    /// The view commands of an artboard (see Artboard2).
    /// </summary>
    public static class ArtboardCommands
    {
        public static readonly RoutedUICommand ZoomIn = new RoutedUICommand("Zoom in", "ZoomIn", typeof(ArtboardCommands));
        public static readonly RoutedUICommand ZoomOut = new RoutedUICommand("Zoom out", "ZoomOut", typeof(ArtboardCommands));
        public static readonly RoutedUICommand ActualSize = new RoutedUICommand("Actual size", "ActualSize", typeof(ArtboardCommands));
        public static readonly RoutedUICommand FitToScreen = new RoutedUICommand("Fit to screen", "FitToScreen", typeof(ArtboardCommands));
    }
}
