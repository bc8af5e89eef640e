/*
 * Code-behind for a WPF window laid out in XAML, whose left-button handler lets the user drag the
 * window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelbeTro.Controls.Popups
{
    /// <summary>
    /// ProgressWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which is true inside this handler.
            base.DragMove();
        }
    }
}
