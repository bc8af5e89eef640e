/*
 * Selection tool contract that shares an InnerSelectionParameters object, raises SelectionDone,
 * toggles its toolbar and has Quit.
 */
using System.Windows;

namespace PelbeTro.Plugin
{
    public interface IInnerSelectionToolPlugin : IPlugin
    {
        event RoutedEventHandler SelectionDone;

        InnerSelectionParameters Parameters { get; set; }

        bool IsToolBarEnabled { get; set; }

        void Quit();
    }
}
