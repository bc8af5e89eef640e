/*
 * Effect contract whose Apply takes width, height and pixels by ref, so it may hand back a new
 * size and buffer.
 */
using System.Windows;

namespace PelbeTro.Plugin
{
    public interface IBitmapEffectPlugin : IPlugin
    {
        void Apply(ref int width, ref int height, ref byte[] pixels);

        event DependencyPropertyChangedEventHandler ParameterChanged;
        event System.EventHandler<ProgressEventArgs> Progress;
    }
}
