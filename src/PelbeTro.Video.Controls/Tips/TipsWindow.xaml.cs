using System.Windows;

namespace PelbeTro.Video.Controls.Tips
{
    /// <summary>
    /// A tip shown once an action happens (a drop on the timeline...), while ShowTips is true; the
    /// user can turn the tips off from the tip itself or from the options.
    /// </summary>
    public partial class TipsWindow : Window
    {
        public TipsWindow()
        {
            InitializeComponent();
        }

        /// <summary>Whether tips are shown; the program keeps it in its settings.</summary>
        public static bool ShowTips { get; set; } = true;

        /// <summary>Shows the tip over owner unless tips are turned off.</summary>
        public static void Show(Window owner, string title, string text)
        {
            if (!ShowTips)
                return;

            TipsWindow window = new TipsWindow() { Title = title };
            window.TipText.Text = text;
            if (owner != null && owner.IsVisible)
                window.Owner = owner;
            window.ShowDialog();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (HideTipsCheck.IsChecked == true)
                ShowTips = false;
            Close();
        }
    }
}
