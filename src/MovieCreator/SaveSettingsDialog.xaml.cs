/*
 * Shows a save prompt that also edits the auto-save settings, which are copied from application
 * settings into the controls on Loaded. Yes and No both write the checkbox and duration back and
 * save them, differing only in SaveNow; Cancel leaves the stored settings unchanged. The caller
 * should read SaveNow only after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;

namespace MovieCreator
{
	/// <summary>
	/// Interaction logic for SaveSettingsDialog.xaml
	/// </summary>
	public partial class SaveSettingsDialog : Window
	{
		public SaveSettingsDialog()
		{
			InitializeComponent();
			Loaded += new RoutedEventHandler(SaveSettingsDialog_Loaded);
		}

		void SaveSettingsDialog_Loaded(object sender, RoutedEventArgs e)
		{
			AutoSave.IsChecked = MovieCreator.Properties.Settings.Default.AutoSave;
			AutoSaveDuration.Value = MovieCreator.Properties.Settings.Default.AutoSaveDuration;
		}

		public bool SaveNow { get; set; }

		private void Yes_Click(object sender, RoutedEventArgs e)
		{
			MovieCreator.Properties.Settings.Default.AutoSave = AutoSave.IsChecked.Value;
			MovieCreator.Properties.Settings.Default.AutoSaveDuration = AutoSaveDuration.Value;
			MovieCreator.Properties.Settings.Default.Save();

			SaveNow = true;
			// Setting DialogResult closes the dialog, so SaveNow must be assigned first for the
			// caller to see it.
			DialogResult = true;
		}

		private void No_Click(object sender, RoutedEventArgs e)
		{
			MovieCreator.Properties.Settings.Default.AutoSave = AutoSave.IsChecked.Value;
			MovieCreator.Properties.Settings.Default.AutoSaveDuration = AutoSaveDuration.Value;
			MovieCreator.Properties.Settings.Default.Save();

			SaveNow = false;
			DialogResult = true;
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			// The control values are not written back, so any edits are lost.
			DialogResult = false;
		}
	}
}
