using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelbeTro.Print.Core;
using PelbeTro.Print.Plugin;

namespace PelbeTro.Print
{
    /// <summary>
    /// Module showing the pages of the current document as they will be printed, with the Print
    /// and Close buttons.
    /// </summary>
    public partial class PreviewControl : UserControl, IModuleControl
    {
        public PreviewControl()
        {
            InitializeComponent();
        }

        private void PrintExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Prints the pages rendered for the preview (the document keeps them cached).
            PrintDocument.Current.Print();
        }

        #region IModuleControl Members

        public bool CanExecute()
        {
            return PrintDocument.Current != null;
        }

        /// <summary>
        /// The print set-up plug-ins (such as mailings) run first, so the pages shown, and then
        /// printed, are the ones they prepared.
        /// </summary>
        public void Activate()
        {
            Plugins.ExecuteSetupPrintPlugin();

            pages.Items.Clear();
            foreach (UIElement page in PrintDocument.Current.Render())
            {
                pages.Items.Add(new Viewbox { Child = page, Height = 500, Margin = new Thickness(10) });
            }
        }

        public void Deactivate()
        {
            pages.Items.Clear();
        }

        /// <summary>
        /// Another document goes back to the editor, as these pages are the previous one's.
        /// </summary>
        public bool StayOnDocument()
        {
            return false;
        }

        #endregion
    }
}
