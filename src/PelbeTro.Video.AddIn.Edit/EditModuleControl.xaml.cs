/*
 * Builds the editing screen. It gives the movie editor the preview control and the shared
 * settings, loads the edit add-ins from the configured folder into a list, and shows the UI of the
 * selected add-in. A class-wide PlayPause command, bound to Space, toggles the preview between
 * playing and paused.
 */
namespace PelbeTro.Video.AddIn.Edit
{
	using System;
	using System.Diagnostics;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using PelbeTro.Controls.Transitionable;
	using PelbeTro.Video.AddIn.Host.View;
	using PelbeTro.Video.Controls.Edit;
	using PelbeTro.Video.Utilities;

	public partial class EditModuleControl : UserControl
	{
		private AddInCollection<EditModuleHostView> _addins;

		public EditModuleControl() 
		{
			InitializeComponent();
			MovieEditControl.PreviewControl = PreviewControl;
			// EditModule.Settings must already be set here, because InitializeAddins reads
			// LocalAddinsPath from it.
			MovieEditControl.AppSettings = EditModule.Settings;

			this.InitializeAddins();

			this.Loaded += new RoutedEventHandler(EditModuleControl_Loaded);
		}

		static EditModuleControl()
		{
			Type thisType = typeof(EditModuleControl);

			// Registered in the static constructor, so the handler and the Space binding apply
			// once to every instance of the class.
			RoutedCommand PlayPauseCommand = new RoutedCommand("PlayPause", thisType);
			EditModuleControl.PlayPause = PlayPauseCommand;
			CommandHelpers.RegisterCommandHandler(thisType, PlayPauseCommand, new ExecutedRoutedEventHandler(OnPlayPauseCommand), Key.Space);
		}

		public static RoutedCommand PlayPause { get; private set; }

		private static void OnPlayPauseCommand(object sender, ExecutedRoutedEventArgs e)
		{
			EditModuleControl ctxControl = (EditModuleControl)sender;
			if (ctxControl != null)
			{
				ctxControl.OnPlayPause();
			}
		}

		protected virtual void OnPlayPause()
		{
			if (this.PreviewControl != null)
			{
				if (this.PreviewControl.IsPlaying)
				{
					this.PreviewControl.Pause();
				}
				else
				{
					this.PreviewControl.Play();
				}
			}
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		void EditModuleControl_Loaded(object sender, RoutedEventArgs e)
		{
			Application.Current.MainWindow.Cursor = Cursors.Arrow;
		}

		private void ModulesList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			ShowAddIn(ModulesList.SelectedIndex);
		}

		private void InitializeAddins()
		{
			if (_addins != null)
			{
				return;
			}

			string localAddinsPath = EditModule.Settings["LocalAddinsPath"] as string;
			try
			{
				_addins = new AddInCollection<EditModuleHostView>(localAddinsPath);
			}
			catch (Exception ex)
			{
				// A missing or unreadable folder is logged instead of thrown, which leaves the
				// list without items.
				Trace.TraceError("Could not find edition addins ({0})", ex.Message);
				return;
			}

			ModulesList.ItemsSource = _addins;

			if (_addins.Count > 0)
			{
				// Selecting the first add-in raises SelectionChanged, which shows its UI straight
				// away.
				ModulesList.SelectedIndex = 0;
			}
		}

		private void ShowAddIn(int index)
		{
			// SelectedIndex is -1 when nothing is selected. That value and any other out-of-range
			// index are ignored.
			if (index < 0 || index >= _addins.Count)
			{
				return;
			}

			EditModuleHostView addinHost = _addins[index];

			if (addinHost != null)
			{
				// The settings are handed over and the UI is added only the first time. Selecting
				// the add-in again just switches to its existing child.
				if (!AddInUIHost.TransitionableChildren.Contains(addinHost.UI))
				{
					addinHost.AppSettings = EditModule.Settings;
					AddInUIHost.TransitionableChildren.Add(addinHost.UI);
				}
			}

			AddInUIHost.SelectedItem = addinHost.UI;
		}
	}
}
