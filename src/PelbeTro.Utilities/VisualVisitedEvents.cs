/*
 * Handler signature pairing a sender with VisualVisitedEventArgs, in the standard event pattern.
 */
using System.Windows;

namespace PelbeTro.Utilities
{
    public delegate void VisualVisitedEventHandler(object sender, VisualVisitedEventArgs e);
}
