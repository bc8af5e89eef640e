using System;
using System.Windows;
using System.Windows.Controls;
using PelbeTro.Print.Core;

namespace PelbeTro.AldeTro
{
	/// <summary>
	/// Logique d'interaction pour About.xaml
	/// </summary>
	public partial class LB4About : System.Windows.Window
	{
		/// <summary>
		/// Name shown in the window title and the bold heading; read from Infos on each access, not
		/// cached.
		/// </summary>
		public string ApplicationName
		{
			get
            {
				return Infos.GetApplicationName();
            }
		}

		public string Version
		{
			get
            {
				// Version of the assembly that defines the running Application subclass, which may
				// differ from this dialog's assembly.
				return Application.Current.GetType().Assembly.GetName().Version.ToString();
			}
		}

		public LB4About()
		{
			InitializeComponent();
			// Converts the application's default icon into a bitmap and assigns it to the image
			// object on the About box.
			this.icon.Source = Infos.Icon;
            // IconWindow
            this.Icon = Infos.IconWindow;

            // The XAML title "About" becomes "About <name>".
            Title = Title + " " + ApplicationName;
            // The trailing spaces widen the heading inside the SizeToContent window.
            AboutApplicationTitle.Text = AboutApplicationTitle.Text + ApplicationName + "     ";
			// Gets the version of the current (this) Assembly object. This property retrieves the
			// value of the AssemblyVersionAttribute property for the executing assembly.
			this.versionTextBlock.Text = Version;
		}

		private void Ok_Click(object sender, RoutedEventArgs e)
		{
			// Closes the form
			DialogResult = true;
		}
	}
}
