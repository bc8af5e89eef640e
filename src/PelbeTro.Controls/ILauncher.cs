using System.Windows;

namespace PelbeTro.Controls
{
    /// <summary>
    /// A control that raises Launch when the user starts the action on its collection.
    /// </summary>
    public interface ILauncher
    {
        event RoutedEventHandler Launch;
    }
}
