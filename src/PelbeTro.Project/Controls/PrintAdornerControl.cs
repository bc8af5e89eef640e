using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Project.Controls
{
    /// <summary>
    /// The print progress overlay: the page being printed out of the pages to print. Its look
    /// comes from the resource it is loaded from.
    /// </summary>
    public class PrintAdornerControl : System.Windows.Controls.Control
    {
        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register("CurrentPage", typeof(int), typeof(PrintAdornerControl), new FrameworkPropertyMetadata(0));

        public static readonly DependencyProperty PagesToPrintProperty =
            DependencyProperty.Register("PagesToPrint", typeof(int), typeof(PrintAdornerControl), new FrameworkPropertyMetadata(0));

        public int CurrentPage
        {
            get { return (int)GetValue(CurrentPageProperty); }
            set { SetValue(CurrentPageProperty, value); }
        }

        public int PagesToPrint
        {
            get { return (int)GetValue(PagesToPrintProperty); }
            set { SetValue(PagesToPrintProperty, value); }
        }
    }
}
