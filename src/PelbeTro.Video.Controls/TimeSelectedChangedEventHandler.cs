/*
 * Handler signature for a time-selection change, receiving its routed event arguments.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Video.Controls
{
    public delegate void TimeSelectedChangedEventHandler(object sender, TimeSelectedChangedRoutedEventArgs e);
}
