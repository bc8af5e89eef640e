/*
 * Delegate signature carrying only the sender, with no event arguments.
 */
using System.Windows;

namespace PelbeTro.Utilities
{
    public delegate void UndoManagerChangedEvent(object sender);
}
