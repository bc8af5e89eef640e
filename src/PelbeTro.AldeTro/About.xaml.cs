using System;
using System.Windows;
using System.Windows.Controls;
using PelbeTro.Print.Core;

namespace PelbeTro.AldeTro
{
	/// <summary>
	/// Logique d'interaction pour About.xaml
	/// </summary>
	public partial class About : System.Windows.Window
	{
		public About()
		{
			InitializeComponent();

			// Converts the application's default icon into a Bitmap
			// and assigns it to the Image object on the About Box.
			this.icon.Source = Infos.Icon;
            // IconWindow
            this.Icon = Infos.IconWindow;

            // The name is read once and reused for the title and the heading.
            string an = Infos.GetApplicationName();
            appVersion.Text = Application.Current.GetType().Assembly.GetName().Version.ToString();
            Title = Title + " " + an;
            // The heading starts empty, so this yields " <name> " with a space on each side.
            AboutApplicationTitle.Text = AboutApplicationTitle.Text + " " + an + " ";
		}

		private void Ok_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes the modal dialog, so ShowDialog returns true.
			DialogResult = true;
		}
	}
}
