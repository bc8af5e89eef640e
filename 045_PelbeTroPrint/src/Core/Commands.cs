using System.Windows.Input;

namespace PelbeTro.Print.Core
{
    /// <summary>
    /// The editor commands as the panels of PelbeTro.Print.Core see them: the same command objects
    /// as PelbeTro.Print.Commands, so a binding on either reaches the other's sources.
    /// </summary>
    public static class Commands
    {
        public static readonly RoutedUICommand ChangeCulture = PelbeTro.Print.Commands.ChangeCulture;
        public static readonly RoutedUICommand Insert = PelbeTro.Print.Commands.Insert;
        public static readonly RoutedUICommand DataEditTool = PelbeTro.Print.Commands.DataEditTool;
    }
}
