using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using PelbeTro.Controls;

namespace PelbeTro.Print
{
	/// <summary>
	/// Welcome message.
	/// </summary>
	public partial class WelcomeControl : UserControl
	{
		/// <summary>
		/// Gets the URL.
		/// </summary>
		/// <value>The URL.</value>
		public static Uri Url
		{
			get
			{
				// Looks for a Welcome folder for the UI culture first, then for "en-US"; null when
				// neither exists.
				string path = Path.Combine(Path.Combine(Environment.CurrentDirectory, CultureInfo.CurrentUICulture.Name), "Welcome");
				if (!Directory.Exists(path))
				{
					path = Path.Combine(Path.Combine(Environment.CurrentDirectory, "en-US"), "Welcome");
				}
				if (!Directory.Exists(path))
				{
					return null;
				}

				// The page path is built by appending to the folder path, not via Path.Combine.
				path += "/Welcome.html";
				return new Uri(path);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WelcomeControl"/> class.
		/// </summary>
		public WelcomeControl()
		{
			InitializeComponent();
			welcomeControl.Url = Url;
			welcomeControl.Open += new RoutedEventHandler(welcomeControl_Open);
			welcomeControl.Close += new RoutedEventHandler(welcomeControl_Close);
			welcomeControl.Command += new CommandEventHandler(welcomeControl_Command);
		}

		/// <summary>
		/// Handles the Command event of the welcomeControl control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CommandEventArgs"/> instance containing the event data.</param>
		private void welcomeControl_Command(object sender, CommandEventArgs e)
		{
			switch (e.Command)
			{
				case "fastnew":
					// A fast new document reuses the saved paper settings instead of asking for a
					// paper.
					EditControl.FastLoading = true;
					welcomeControl.RaiseEvent(new RoutedEventArgs(PelbeTro.Controls.WelcomeControl.NewEvent));
					break;
				default:
					// nothing
					break;
			}
		}

		/// <summary>
		/// Handles the Click event of the welcomeControl_Close button.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void welcomeControl_Close(object sender, RoutedEventArgs e)
		{
			Application.Current.Shutdown();
		}

		/// <summary>
		/// Handles the Click event of the welcomeControl_Open button.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void welcomeControl_Open(object sender, RoutedEventArgs e)
		{
			Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
			ofd.Filter = "FKG (*" + Core.Infos.Extension + ")|*.fkg";
			ofd.RestoreDirectory = true;
			ofd.Multiselect = false;

			bool? result = ofd.ShowDialog(Application.Current.MainWindow);

			if (result.HasValue && result.Value)
			{
				// The file is not loaded here; EditControl picks it up when it becomes visible
				// after the New event switches to it.
				EditControl.FileToLoad = ofd.FileName;
				welcomeControl.RaiseEvent(new RoutedEventArgs(PelbeTro.Controls.WelcomeControl.NewEvent));
			}
		}

		/// <summary>
		/// Handles the New event of the welcomeControl control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void welcomeControl_New(object sender, RoutedEventArgs e)
		{
		}
	}
}
