/*
 * Presents the export formats supplied by add-ins and, when one is clicked, encodes the project's
 * titles into a folder the user picks. The Loaded handler fills the format list once from the
 * add-in collection, and the click handler relies on that collection to find the add-in whose
 * ProfileContent is the clicked button's Tag. Each export builds one VideoTimeline, hands it to
 * the add-in's FileRenderer, and runs a progress dialog whose action rebuilds that shared timeline
 * for each checked title before encoding. Project data and bindings are touched through
 * Dispatcher.Invoke, while the royalties and activation dialogs are queued with BeginInvoke.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.IO;

using PelbeTro.Video.Core;
using PelbeTro.Video.Project;
using PelbeTro.Video.Controls;
using PelbeTro.Video.Controls.Utilities;
using PelbeTro.Video.AddIn.Host.View;
using PelbeTro.Utilities.Helpers;
using SnapImport;
using Microsoft.Win32;
using PelbeTro.Video.Utilities;
using System.Diagnostics;
using System.Windows.Threading;
using System.Security.Permissions;
using PelbeTro.Video.Controls.Views;
using Microsoft.Win32.SafeHandles;
using PelbeTro.Video.Controls.ViewModels;

namespace PelbeTro.Video.AddIn.Export
{
	public partial class SimpleExportModuleControl : UserControl
	{
		#region Data Members

		/// <summary>
		/// Stays null until the first Loaded event; add-ins without an EncodingProfileContentObject
		/// are left out of the displayed list, so positions here can differ from list positions.
		/// </summary>
		private AddInCollection<ExportModuleHostView> _addins;

		/// <summary>
		/// Seeded from the saved setting or the user's Personal folder, replaced by the folder
		/// picker, and written back to settings before encoding starts.
		/// </summary>
		private string OutputFolder;
		#endregion

		public SimpleExportModuleControl()
		{
			InitializeComponent();
			this.Loaded += new RoutedEventHandler(SimpleExportModuleControl_Loaded);
		}

		private void SimpleExportModuleControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (!string.IsNullOrEmpty((string)ExportModule.Settings["ExportOutputFolder"]))
			{
				OutputFolder = (string)ExportModule.Settings["ExportOutputFolder"];
			}
			else
			{
				OutputFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			}

			// Loaded can fire again when the control re-enters the visual tree; this guard keeps
			// the add-ins from being reloaded.
			if (_addins == null)
				InitializeAddins();
		}

		private void InitializeAddins()
		{
			ObservableCollection<object> list = new ObservableCollection<object>();
			// The `as` cast yields null when the setting is missing or is not a string.
			string local = ExportModule.Settings["LocalAddinsPath"] as string;

			try
			{
				_addins = new AddInCollection<ExportModuleHostView>(local);

				// APPTV-5523 remove the special command export only on the simple export mode
				foreach (PelbeTro.Video.Utilities.AddIn<ExportModuleHostView> export in _addins)
                {
					// Breaking right after Remove is required, because continuing the foreach over
					// a modified collection would invalidate its enumerator.
					if (export.FullName.Equals("PelbeTro.Video.AddIn.Export.YouTube.YouTubeExportModule"))
                    {
						_addins.Remove(export);
						break;
					}
                }

				for (int i = 0; i < _addins.Count; i++)
				{
					EncodingProfileContentObject pco = _addins[i].ProfileContent as EncodingProfileContentObject;
					if (pco != null)
					{
						pco.Icon = _addins.GetAt(i).Icon;
						list.Add(pco);
					}
				}
			}
			catch (Exception ex)
			{
				// If the collection constructor throws, _addins stays null and the next Loaded
				// event tries again; the list's ItemsSource is not set either way.
				Trace.TraceError("Could not find export addins ({0})", ex.Message);
				return;
			}

			lbExportFormats.ItemsSource = list;
		}

		private string ReadRegistryKey(string strPath, string name)
		{
			// Reads from HKEY_LOCAL_MACHINE; both values read later are only passed to the
			// royalties window.
			RegistryKey regkey = Registry.LocalMachine.OpenSubKey(strPath);
			return (string)regkey.GetValue(name);
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Allow the user to select the output directory.
			System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
			dialog.Description = FolderPickerDescriptionText.Text;
			dialog.ShowNewFolderButton = true;

			// The previous folder is preselected only if it still exists on disk.
			if (Directory.Exists(OutputFolder))
			{
				dialog.SelectedPath = OutputFolder;
			}

			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				OutputFolder = dialog.SelectedPath;
			}
			else
			{
				// Cancelling the picker ends the click with nothing encoded or saved.
				return;
			}

			// The addin whose ProfileContent is the clicked item's Tag is picked by index.
			int addinIndex = 0;
			while (addinIndex < _addins.Count)
			{
				// This is a reference comparison between the add-in's ProfileContent and the Tag
				// of the clicked button.
				if (_addins[addinIndex].ProfileContent == (sender as Button).Tag)
				{
					break;
				}
				addinIndex++;
			}

			// Couple of objects that we'll need for the remainder of this method.
			ExportModuleHostView ev = _addins[addinIndex];
			// One timeline per click, shared by every title; it is disposed on the validation exit
			// and after the progress dialog closes.
			VideoTimeline timeline = new VideoTimeline(false);
			FileRenderer renderer = ev.Encoder as FileRenderer;
			EncodingProfileContentObject encodingProfileContentObject = ev.ProfileContent as EncodingProfileContentObject;
			string prodRef = ReadRegistryKey(ExportModule.Settings["SNAPKeyName"] as string, "ProdRef");
			string uid = ReadRegistryKey(ExportModule.Settings["SNAPKeyName"] as string, "Serial");

			// Validate settings.
			if (renderer == null || renderer.Profile == null)
			{
				MessageBox.Show(Application.Current.MainWindow,
				                 StringTableHelper.GetString(typeof(ExportModuleControl), "EncodingProfileNotSelected"),
				                  "", MessageBoxButton.OK, MessageBoxImage.Hand);
				timeline.Dispose();
				return;
			}
			
			// Setup rendering properties.
			timeline.OutputWidth = renderer.OutputWidth;
			timeline.OutputHeight = renderer.OutputHeight;
			timeline.OutputFps = renderer.OutputFps;
			renderer.Timeline = timeline;
			// Resetting Position to 0 makes the Position-bound progress start from zero.
			renderer.Position = 0;

			string Path = OutputFolder;
			if (!Directory.Exists(Path))
				return;
			
			ExportModule.Settings["ExportOutputFolder"] = Path;

			// Get (and convert) our project.
			Project.Project proj = DataContext as Project.Project;
			// Only successful encodes count; the folder is opened afterwards only when this is
			// above zero.
			int encodedCount = 0;

			ProgressAction progressAction = delegate(ProgressInfo progressInfo)
			{
				bool result;

				progressInfo.Cancelled += delegate
				{
					renderer.CancelEncode();
				};

                // The loop condition is evaluated on the dispatcher each pass, so proj.Titles is
                // read there every time rather than cached.
                for (int index = 0; (bool)Dispatcher.Invoke(DispatcherPriority.Normal, new ValidateConditionDelegate(delegate { return index < proj.Titles.Count; })); index++)
				{
					// Loop through the titles in the project.
					ValidateConditionDelegate timelineValidator = delegate
					{
						Title title = proj.Titles[index] as Title;
						// A title that is unchecked or has zero duration is skipped without
						// encoding, but the cancellation check below still runs for it.
						if (!(bool)title.GetValue(ExportObjectState.IsCheckedProperty) || title.Duration == 0)
						{
							return false;
						}
						else
						{

							title.BuildTimeline(timeline);
							Binding binding = new Binding();
							binding.Path = new PropertyPath("Position");
							binding.Source = renderer;
							binding.Mode = BindingMode.OneWay;
							// The percentage converter gets the renderer duration read right after
							// the timeline is built for this title, so each title reports its own
							// 0 to 1 range.
							binding.ConverterParameter = renderer.Duration;
							binding.Converter = new PositionToPercentConverter();

							BindingOperations.SetBinding(progressInfo, ProgressInfo.ProgressProperty, binding);
						}

						// Characters invalid in file names split the title and are rejoined with
						// underscores, so "A:B" becomes "A_B" followed by the renderer's
						// extension.
						renderer.OutputFilePath = Path + System.IO.Path.DirectorySeparatorChar + string.Join("_", title.Name.Split(System.IO.Path.GetInvalidFileNameChars())) + "." + renderer.OutputExtension;
						renderer.OutputFilePath = PathUtilities.GetNextFilePath(renderer.OutputFilePath);
						progressInfo.Label = String.Format(StringTableHelper.GetString(typeof(ExportModuleControl), "EncodingProgressMessage"), title.Name);
						return true;
					};

					result = (bool)Dispatcher.Invoke(DispatcherPriority.Normal, timelineValidator);

					if (result)
					{
						// Any non-zero result stops the whole export; later titles are not
						// encoded.
						int error = renderer.Encode();
						if (error != 0)
						{
							// When this check passes, the royalties window is queued, and
							// accepting it reruns the entire click handler, including the folder
							// picker.
							if (SnapMapping.Check())
							{
								Dispatcher.BeginInvoke(DispatcherPriority.Render, new System.Action(delegate()
								{
									DlRoyaltiesServiceWindow dlRoyaltiesService = new DlRoyaltiesServiceWindow() 
									{ 
										Owner = Application.Current.MainWindow,
										CodecName = encodingProfileContentObject.Name,
										UID = uid,
										ProdRef = prodRef,
										ModRef = encodingProfileContentObject.Ref
									};

									bool? dlgResult = dlRoyaltiesService.ShowDialog();
									if (dlgResult.HasValue && dlgResult.Value == true)
									{
										this.Button_Click(sender, e);
									}
								}));
								// Returning ends the progress action, which closes the progress
								// dialog before the queued window appears.
								return;
							}

							// When false, short-circuiting skips both the message dialog and the
							// activation dialog and goes straight to the royalties window.
							bool activateToDownloadCodec = (bool)ExportModule.Settings["ActivateToDownloadCodec"];
							this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new System.Action(() =>
							{
								MessageDialog dlg = new MessageDialog(StringTableHelper.GetString(typeof(ActivateDialog), activateToDownloadCodec ? "trialCodecMessage" : "trialCodecMessageAlt"),
									StringTableHelper.GetString(typeof(ActivateDialog), "trialCodecActivateNow"),
									StringTableHelper.GetString(typeof(ActivateDialog), "trialCodecCancel"),
									!activateToDownloadCodec);
								dlg.Owner = Application.Current.MainWindow;
								
								if (!activateToDownloadCodec || dlg.ShowDialog().Value)
                                {
									ActivateDialog activateDlg = new ActivateDialog(new SerialNumberViewModel());
									activateDlg.Owner = Application.Current.MainWindow;
									
									if(activateToDownloadCodec)
										activateDlg.ShowDialog();
									
									// With activation required, the royalties window opens only if
									// the check passes after the activation dialog closes.
									if (!activateToDownloadCodec || SnapMapping.Check())
									{
										DlRoyaltiesServiceWindow dlRoyaltiesService = new DlRoyaltiesServiceWindow()
										{
											Owner = Application.Current.MainWindow,
											CodecName = encodingProfileContentObject.Name,
											UID = uid,
											ProdRef = prodRef,
											ModRef = encodingProfileContentObject.Ref
										};

										bool? dlg2Result = dlRoyaltiesService.ShowDialog();
										if (dlg2Result.HasValue && dlg2Result.Value == true)
										{
											this.Button_Click(sender, e);
										}
									}
								}
							}));
          
							return;
						}
						else
						{
							encodedCount++;
						}
					}

					// Cancellation is checked after each title; only the file at the current
					// OutputFilePath is deleted, any delete error is ignored, and resetting the
					// count keeps the folder from opening.
					if (progressInfo.IsCancelled)
					{
						// Cleanup any files that were just exported
						encodedCount = 0;
						try
						{
							File.Delete(renderer.OutputFilePath);
						}
						catch (Exception) { }
						break;
					}
				}
			};

			// Perform the export.
			ProgressDialog dialog1 = new ProgressDialog(progressAction);
			dialog1.Owner = Application.Current.MainWindow;
			// ShowDialog blocks until the progress action returns, so the code below sees its
			// final count and output path.
			dialog1.ShowDialog();

			// PostProd receives whatever OutputFilePath was set last, the file of the final title
			// that reached the naming step.
			ev.PostProd(renderer.OutputFilePath);

			// If no object could be exported, return.
			// Otherwise, open the destination directory.
			timeline.Dispose();
			if (encodedCount > 0)
			{
				System.Diagnostics.Process.Start(Path);
			}
		}

		/// <summary>
		/// Lets anonymous methods be passed to Dispatcher.Invoke and returned as a boxed bool.
		/// </summary>
		private delegate bool ValidateConditionDelegate();
	}
}
