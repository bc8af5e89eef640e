/*
 * Shows a download window for the first entry in Updates: WebClient saves DownloadURL to
 * LocalPath, a progress bar and percentage label follow the transfer, and an optional banner page
 * is shown. Setting DialogResult ends the dialog, with true on success and false after an error or
 * a cancel. Closing before a result exists cancels the download and keeps the window open until
 * the completion handler sets the result.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows;
using JalroZo;

using System.Collections.Generic;

namespace PelbeTro.Print
{
	/// <summary>
	/// Interaction logic for NovaUpdateWindow.xaml
	/// </summary>

	public partial class NovaUpdateWindow : Window
	{
		WebClient _client = new WebClient();
		bool canceling = false;
		public NovaUpdateWindow(List<UpdateDesc> updates)
		{
			this.InitializeComponent();
			this.Updates = updates;
		}

		public List<UpdateDesc> Updates { get; private set; }

		void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Updates must be non-empty, and only entry 0 is downloaded. The handlers are attached
			// before DownloadFileAsync starts, so no event is missed.
			var update = Updates[0];

			lblUpdateName.Text = update.Name;
			progress.Minimum = 0;
			progress.Maximum = 100;
			progress.Value = 0;
			UpdatePercentage();

			bool bannerDefined = !String.IsNullOrEmpty(update.BannerURL);
            banner.Visibility = bannerDefined ? Visibility.Visible : Visibility.Collapsed;
			if (bannerDefined)
			{
				banner.Navigate(new Uri(update.BannerURL));
			}

			_client.DownloadProgressChanged += this._client_DownloadProgressChanged;
			_client.DownloadFileCompleted += this.client_DownloadFileCompleted;
			_client.DownloadFileAsync(new Uri(update.DownloadURL), update.LocalPath);
		}

		private void _client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			progress.Minimum = 0;
			progress.Maximum = 100;
			progress.Value = e.ProgressPercentage;
			UpdatePercentage();
		}

		private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			_client.DownloadProgressChanged -= this._client_DownloadProgressChanged;
			_client.DownloadFileCompleted -= this.client_DownloadFileCompleted;

			var update = Updates[0];
			update.IsFinished = e.Error == null;

			// The canceling flag forces the result to false even when the completion reports no
			// error.
			DialogResult = !canceling && e.Error == null;
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			if (!DialogResult.HasValue)
			{
				CancelDownload();
				e.Cancel = true;
			}
		}
		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			CancelDownload();
		}
		private void CancelDownload()
		{
			canceling = true;
			lblState.Text = "Canceling...";
			lblUpdateName.Text = "";
			foreach (UpdateDesc update in Updates)
			{
				update.WannaCancel = true;
			}
			_client.CancelAsync();
		}

		private void UpdatePercentage()
		{
			// A Value of 50 over a Maximum of 100 gives 0.5, shown as "50%".
			percentage.Text = String.Format("{0}%", System.Math.Round(progress.Value / progress.Maximum, 3) * 100);
		}
	}
}
