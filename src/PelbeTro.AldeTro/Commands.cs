/*
 * Declares one routed UI command, ChangeCulture, created once in the static constructor for
 * windows to bind.
 */
using System.Windows.Input;

namespace PelbeTro.AldeTro
{
    public static class Commands
    {
        static Commands()
        {
            ChangeCulture = new RoutedUICommand("Change Culture", "Changeculture", typeof(Commands));
        }

        public static readonly RoutedUICommand ChangeCulture;
    }
}
