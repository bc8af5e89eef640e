/*
 * Routed event arguments that carry a command string. The shorter constructors chain to the full
 * one, passing null for the routed event and source they omit.
 */
using System.Windows;

namespace PelbeTro.Controls
{
    public class CommandEventArgs : RoutedEventArgs
    {
        public string Command { get; set;}

        public CommandEventArgs(string command, RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
            Command = command;
        }

        public CommandEventArgs(string command, RoutedEvent routedEvent) : this(command, routedEvent, null) { }

        public CommandEventArgs(string command):this(command, null, null) { }
    }
}
