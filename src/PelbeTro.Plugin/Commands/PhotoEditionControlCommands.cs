/*
 * Declares three WPF routed UI commands. Each is created once in the static constructor, with this
 * class as its owner.
 */
using System.Windows.Input;

namespace PelbeTro.Plugin.Commands
{
    public static class PhotoEditionControlCommands
    {
        public readonly static RoutedUICommand BitmapEffectTool;
        public readonly static RoutedUICommand BitmapEditTool;
        public readonly static RoutedUICommand OpenEffectCommand;

        static PhotoEditionControlCommands()
        {
            // The first argument is the display text and the second is the command name. Handlers
            // bind to these exact instances, and readonly keeps them fixed.
            BitmapEffectTool = new RoutedUICommand("BitmapEffectTool", "bitmapEffectTool", typeof(PhotoEditionControlCommands));
            BitmapEditTool = new RoutedUICommand("BitmapEditTool", "bitmapEditTool", typeof(PhotoEditionControlCommands));
            OpenEffectCommand = new RoutedUICommand("OpenEffectCommand", "OpenEffectCommand", typeof(PhotoEditionControlCommands));
        }
    }
}
