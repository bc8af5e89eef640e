/*
 * Builds the about dialog's list and serial number. Each AboutList setting entry is split at its
 * first '|' into a logo path under the app data About folder and display text, and the serial box
 * shows the KeyString from SnapMapping.GetSNI(). Dragging with the left button moves the window,
 * and OK closes it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace MovieCreator
{
    public partial class AboutWindow : Window
    {
        private List<AboutItem> _about = new List<AboutItem>();

        public List<AboutItem> About { get { return _about; } }

        public AboutWindow()
        {
            InitializeComponent();

            foreach (string i in Properties.Settings.Default.AboutList)
            {
                // With no '|', pos is -1, so Logo is empty and Substring(0) keeps the whole entry
                // as Text; "a.png|Credits" gives Logo "…\About\a.png" and Text "Credits".
                int pos = i.IndexOf('|');
                _about.Add(new AboutItem { Logo = pos < 0 ? "" : AppEnvironment.AppDataPath + @"\About\" + i.Substring(0, pos), Text = i.Substring(pos+1) });
            }

            {
                var sn = SnapImport.SnapMapping.GetSNI();
                SerialNumber.Text = sn.KeyString;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    public class AboutItem
    {
        public string Logo { get; set; }
        public string Text { get; set; }
    }
}
