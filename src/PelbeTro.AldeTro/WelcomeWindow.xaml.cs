using System;
using System.Windows;
using PelbeTro.Print.Core;

namespace PelbeTro.AldeTro
{
	/// <summary>
	/// Welcome screen shown at startup when a Welcome page exists for the culture. A new or opened
	/// document on it, or a file given on the command line, opens the editor window in its place.
	/// </summary>
	public partial class WelcomeWindow : System.Windows.Window
	{
		/// <summary>
		/// The Welcome page of the UI culture (else en-US); null when there is none.
		/// </summary>
		public static Uri Url
		{
			get { return PelbeTro.Print.WelcomeControl.Url; }
		}

		public WelcomeWindow()
		{
			InitializeComponent();
			// IconWindow
			this.Icon = Infos.IconWindow;
			Title += Infos.GetApplicationName();

			// New and Open on the welcome page bubble up as the New event.
			AddHandler(PelbeTro.Controls.WelcomeControl.NewEvent, new RoutedEventHandler(welcomeControl_New));
		}

		private void welcomeControl_New(object sender, RoutedEventArgs e)
		{
			LaunchApplication();
		}

		/// <summary>
		/// Opens the editor window as the main window and closes the welcome screen. Called by
		/// App.OnStartup for a file given at start, before Run has shown this window: the editor
		/// is then opened once this window is loaded, so Run does not show a closed window.
		/// </summary>
		public void LaunchApplication()
		{
			if (IsLoaded)
				OpenEditor();
			else
				Loaded += delegate { OpenEditor(); };
		}

		private void OpenEditor()
		{
			Window1 window = new Window1();
			Application.Current.MainWindow = window;
			window.Show();
			// The plug-ins the editor loaded were owned to this window, the main one then (the monitoring
			// plug-in's window): they go to the editor, or they would close with this one.
			for (int i = OwnedWindows.Count - 1; i >= 0; i--)
				OwnedWindows[i].Owner = window;
			Close();
		}
	}
}
