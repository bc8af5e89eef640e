using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using PelbeTro.Print.Core;
using PelbeTro.Design;
using PelbeTro.Project;
using PelbeTro.Controls.Text;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Plugin;
using PelbeTro.Print.Plugin;
using PelbeTro.Photos;

namespace PelbeTro.Print
{
	/// <summary>
	/// Interaction logic for EditControl.xaml
	/// </summary>
	public partial class EditControl : UserControl, IModuleControl
	{
		/// <summary>
		/// Path handed over by the welcome screen; consumed and cleared the next time this control
		/// becomes visible, so it loads only once.
		/// </summary>
		public static string FileToLoad { get; set; }
		/// <summary>
		/// When set, New skips the paper dialog and reuses the saved paper id, recto-verso and
		/// orientation settings; cleared after the first automatic new document.
		/// </summary>
		public static bool FastLoading { get; set; }
		public static bool DefaultModule { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="EditControl"/> class.
		/// </summary>
		public EditControl()
		{
			// An empty unit setting falls back to the localized default unit string before any
			// binding reads it.
			if (Properties.Settings.Default.CurrentUnit.Length == 0)
			{
				Properties.Settings.Default.CurrentUnit = StringTableHelper.GetString(typeof(EditControl), "unit");
			}
			LPhoto.Startup();

			InitializeComponent();

			TextPath.AlignmentModeV2 = true;
			
			DocumentManager.Current.SceneChanged += OnSceneChanged;
			Loaded += (s,e) => PelbeTro.Controls.DragListView.HandCursor = Cursors.Hand;

			// Visibility is the trigger for the first document: a pending file is loaded,
			// otherwise a new document is created only when none is open.
			IsVisibleChanged += delegate(object sender, DependencyPropertyChangedEventArgs e)
			{
				if (IsLoaded)
				{
					if ((bool)e.NewValue)
					{
						// New document or load document
						if (FileToLoad != null)
						{
							Load(FileToLoad);
							FileToLoad = null;
						}
						else if (DocumentManager.Current.Documents.Count == 0)
						{
							NewExecuted(null, null);
							FastLoading = false;
						}
						
						// Runs after either branch so the main control reflects whichever document
						// is now current.
						MainControl.Update(false);
					}
				}
			};
		}

		private void UndoManager_UndoManagerChanged(object sender)
		{
			// Any undo stack change marks the current document dirty, and the title gains its " *"
			// marker.
			PrintDocument.Current.NeedToSave = true;
			UpdateWindowTitle();
		}

		/// <summary>
		/// Determines whether has document to load.
		/// </summary>
		/// <returns></returns>
		public bool HasDocumentToSave()
		{
			foreach (PrintDocument doc in DocumentManager.Current.Documents)
			{
				if (doc.NeedToSave)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Saves all documents.
		/// </summary>
		public bool SaveAllDocuments()
		{
			bool result = true;
			foreach (PrintDocument doc in DocumentManager.Current.Documents)
			{
				if (doc.NeedToSave)
				{
					// Every dirty document asks for a new file name; the prior filename is
					// overwritten by the dialog result before saving.
					string filename = PrintDocument.Current.Filename;
					Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
					sfd.Filter = "FKG (*" + Infos.Extension + ")|*.fkg";
					sfd.RestoreDirectory = true;
					bool? showResult = sfd.ShowDialog(Application.Current.MainWindow);

					if (showResult.HasValue && showResult.Value)
					{
						filename = sfd.FileName;
					}
					else
					{
						// A cancelled dialog leaves that document unsaved and makes the whole call
						// return false, but the remaining documents are still offered.
						result = false;
						continue;
					}
					
					doc.Save(filename);
					// A failed save leaves the document dirty, and the call then returns false.
					if (doc.NeedToSave)
						result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Handles the Executed event of the CloseExecuted control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void CloseExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Closing asks for confirmation only when the current document has unsaved changes.
			if (!DocumentManager.Current.Documents[DocumentManager.Current.CurrentDocument].NeedToSave ||
				MessageBox.Show(Resources["closeWarning"] as string, Resources["removeElementTitle"] as string, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				DocumentManager.Current.Documents.RemoveAt(DocumentManager.Current.CurrentDocument);
				// The index is clamped after removal; when the last document was removed the count
				// is zero and the index becomes -1.
				DocumentManager.Current.CurrentDocument = DocumentManager.Current.CurrentDocument >= DocumentManager.Current.Documents.Count
															? DocumentManager.Current.Documents.Count - 1
															: DocumentManager.Current.CurrentDocument;

				// if all documents are closed
				if (DocumentManager.Current.CurrentDocument == -1)
				{
					if (designer.HorizontalRuler != null)
						designer.HorizontalRuler.Visibility = Visibility.Collapsed;

					if (designer.VerticalRuler != null)
						designer.VerticalRuler.Visibility = Visibility.Collapsed;

					if (Scene.Current != null)
						Scene.Current.Children.Clear();

					designer.Content = null;
					Scene.Current = null;

					// create a new document
					NewExecuted(null, null);
				}
			}
		}

		/// <summary>
		/// Handles the CanExecute event of the CloseCanExecute control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void CloseCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (Scene.Current != null);
		}

		/// <summary>
		/// Handles the Executed event of the NewExecuted control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void NewExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			New();
		}

		/// <summary>
		/// Handles the CanExecute event of the NewCanExecute control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void NewCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// Creates a new document.
		/// </summary>
		public void New()
		{
			// Creation stops if the user cancels the save prompt for the open document.
			if (!CloseDocument())
				return;

			PrintDocument doc = new PrintDocument();
			doc.Paper = null;

			if (Properties.Settings.Default.PaperId >= 0)
			{
				// A stored paper id of zero or more becomes the dialog's preselected paper.
				Paper.DefaultId = Properties.Settings.Default.PaperId;
			}

			if (FastLoading && Properties.Settings.Default.PaperId >= 0)
			{
				doc.Paper = Paper.Load(Properties.Settings.Default.PaperId);
				doc.RectoVerso = Properties.Settings.Default.IsRectoVerso;
				doc.IsLandscape = Properties.Settings.Default.IsLandscape;
			}
			else if (!SelectPaper(doc))
			{
				return;
			}

			// Pads the document until the element count is a positive multiple of the paper's zone
			// count; for 4 zones and 0 elements it adds zones 0 to 3.
			while (doc.DocElements.Count == 0 || doc.DocElements.Count % doc.Paper.Zones.Count != 0)
				doc.AddElement(doc.DocElements.Count % doc.Paper.Zones.Count);

			DocumentManager.Current.Documents.Add(doc);
			// The new document becomes current, appended at the end of the list.
			DocumentManager.Current.CurrentDocument = DocumentManager.Current.Documents.Count - 1;

			if (MainControl.CurrentModule != this)
				MainControl.Current.SetCurrentModule(this);
		}

		/// <summary>
		/// Closes the document.
		/// </summary>
		/// <returns></returns>
		private bool CloseDocument()
		{
			// Prompts only when some document is dirty; with none dirty nothing is removed and the
			// caller proceeds.
			bool canContinue = true;

			if (DocumentManager.Current.Documents.Count > 0)
			{
				if (HasDocumentToSave())
				{
					switch (MessageBox.Show(Resources["saveWarning"] as string, Resources["removeElementTitle"] as string, MessageBoxButton.YesNoCancel))
					{
						case MessageBoxResult.Yes:
							// Yes continues only if every dirty document was actually saved.
							canContinue = SaveAllDocuments();
							break;
						case MessageBoxResult.No:
							canContinue = true;
							break;
						case MessageBoxResult.Cancel:
							canContinue = false;
							break;
					}

					if (canContinue)
					{
						// Only the current document is removed, even though all documents were
						// checked for unsaved changes.
						DocumentManager.Current.Documents.RemoveAt(DocumentManager.Current.CurrentDocument);
					}
				}
			}

			return canContinue;
		}

		/// <summary>
		/// Handles the Executed event of the LoadExecuted control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void LoadExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Load();
		}

		/// <summary>
		/// Loads this instance.
		/// </summary>
		public void Load()
		{
			Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
			ofd.Filter = "FKG (*" + Infos.Extension + ")|*.fkg";
			ofd.RestoreDirectory = true;
			ofd.Multiselect = false;

			bool? result = ofd.ShowDialog(Application.Current.MainWindow);

			if (result.HasValue && result.Value)
			{
				Load(ofd.FileName);
			}
		}

		/// <summary>
		/// Loads the specified file name.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		public void Load(string fileName)
		{
			if (!CloseDocument())
				return;

			// Progress bar bindings target the new document before Load runs so load progress is
			// shown while reading.
			ProgressBar.Visibility = Visibility.Visible;
			PrintDocument doc = new PrintDocument();
			Binding binding = new Binding("ProgressMax");
			binding.Source = doc;
			ProgressBar.SetBinding(RangeBase.MaximumProperty, binding);
			binding = new Binding("ProgressValue");
			binding.Source = doc;
			ProgressBar.SetBinding(RangeBase.ValueProperty, binding);
			doc.Load(fileName);
			DocumentManager.Current.Documents.Add(doc);
			DocumentManager.Current.CurrentDocument = DocumentManager.Current.Documents.Count - 1;

			if (MainControl.CurrentModule != this)
				MainControl.Current.SetCurrentModule(this);

			// The bar is hidden only after the document is added and the module switched.
			ProgressBar.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Selects the paper.
		/// </summary>
		private bool SelectPaper(PrintDocument document)
		{
			// A document that already has a paper with a positive id preselects that paper in the
			// dialog.
			if (document != null&&document.Paper != null && document.Paper.Id > 0)
			{
				Paper.DefaultId = document.Paper.Id;
			}

			PelbeTro.Print.Dialog.PaperDialog pd = new PelbeTro.Print.Dialog.PaperDialog();
			pd.Owner = Application.Current.MainWindow;
			bool? showResult = pd.ShowDialog();

			if (showResult.HasValue && showResult.Value)
			{
				int currentId = pd.GetCurrentId();
				Paper.DefaultId = currentId;
				// The chosen paper and orientation are persisted so a later fast new document
				// reuses them.
				Properties.Settings.Default.PaperId = currentId;
				Properties.Settings.Default.IsLandscape = pd.IsLandscape;
				Properties.Settings.Default.Save();
				Paper paper = Paper.Load(currentId);
				document.Paper = paper;
				document.IsLandscape = pd.IsLandscape;
				return true;
			}
			else
			{
				// On cancel, a document without paper gets a fixed fallback paper; false is
				// returned only if that also fails to load.
				if (document.Paper == null)
					document.Paper = Paper.Load(25114);

				return document.Paper != null;
			}
		}

		/// <summary>
		/// Selects the paper executed.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		public void SelectPaperExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			SelectPaper(PrintDocument.Current);

			// After a paper change the element count is padded back to a multiple of the new zone
			// count, then the first element is selected.
			while (PrintDocument.Current.DocElements.Count == 0 || PrintDocument.Current.DocElements.Count % PrintDocument.Current.Paper.Zones.Count != 0)
				PrintDocument.Current.AddElement(PrintDocument.Current.DocElements.Count % PrintDocument.Current.Paper.Zones.Count);

			DocumentManager.Current.CurrentDocElement = 0;
		}

		/// <summary>
		/// Undoes the executed.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void UndoExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			object[] array = Scene.Current.UndoManager.Undo();
			if (array is Entity[])
			{
				// Undo returns the affected objects; when they are entities they are reselected.
				Core.Designer.CurrentDesigner.SelectionAdorner.Select((Design.Entity[])(array as Entity[]));

				// refresh photos
				Entity[] entities = (array as Entity[]);
				foreach (Entity entity in entities)
				{
					if (entity.Photo != null)
					{
						// call that method for correct undo thumbnail
						entity.Photo.InvalidateEffects();
					}
				}
			}
		}

		/// <summary>
		/// Undoes the can execute.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void UndoCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (Scene.Current != null && Scene.Current.UndoManager.CanUndo);
		}

		/// <summary>
		/// Redoes the executed.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void RedoExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			object[] array = Scene.Current.UndoManager.Redo();
			if (array is Entity[])
			{
				Core.Designer.CurrentDesigner.SelectionAdorner.Select((Design.Entity[])(array as Entity[]));
			}
		}

		/// <summary>
		/// Redoes the can execute.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void RedoCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (Scene.Current != null && Scene.Current.UndoManager.CanRedo);
		}

		/// <summary>
		/// Adds the element executed.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void AddElementExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// A page adds one element per zone at the end; the first new element becomes current
			// and is previewed.
			int offset = PrintDocument.Current.DocElements.Count;

			for (int i = 0; i < PrintDocument.Current.Paper.Zones.Count; ++i)
			{
				PrintDocument.Current.AddElement(i);
			}

			DocumentManager.Current.CurrentDocElement = offset;
			PrintDocument.Current.UpdatePreview(offset);
			PrintDocument.Current.NeedToSave = true;
		}

		/// <summary>
		/// Removes the element executed.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void RemoveElementExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Removal needs more than one page's worth of elements, so at least one full page
			// always remains.
			if (PrintDocument.Current.DocElements.Count > PrintDocument.Current.Paper.Zones.Count && DocumentManager.Current.CurrentDocElement < PrintDocument.Current.DocElements.Count)
			{
				bool result = MessageBox.Show(Resources["removeElementWarning"] as string, Resources["removeElementTitle"] as string, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
				if (result)
				{
					int offset = DocumentManager.Current.CurrentDocElement;
					for (int i = 0; i < PrintDocument.Current.Paper.Zones.Count; ++i)
					{
						// The last page is removed, not the page holding the current element; the
						// index is then clamped to the new end.
						PrintDocument.Current.DocElements.RemoveAt(PrintDocument.Current.DocElements.Count - 1);
					}

					DocumentManager.Current.CurrentDocElement = offset < PrintDocument.Current.DocElements.Count ? offset : PrintDocument.Current.DocElements.Count - 1;
				}
			}
		}

		/// <summary>
		/// Removes the element can execute.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void RemoveElementCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Mirrors the guard in RemoveElementExecuted, with null checks for no document or
			// paper.
			e.CanExecute = (PrintDocument.Current != null && PrintDocument.Current.Paper != null && PrintDocument.Current.DocElements.Count > PrintDocument.Current.Paper.Zones.Count &&
				DocumentManager.Current.CurrentDocElement < PrintDocument.Current.DocElements.Count);
		}

		private void PreviousElementExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			DocumentManager.Current.CurrentDocElement--;
		}

		private void PreviousElementCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = DocumentManager.Current.CurrentDocElement > 0;
		}

		private void NextElementExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			DocumentManager.Current.CurrentDocElement++;
		}

		private void NextElementCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = PrintDocument.Current != null && PrintDocument.Current.DocElements.Count - 1 > DocumentManager.Current.CurrentDocElement;
		}

		/// <summary>
		/// Sets the cursor.
		/// </summary>
		/// <param name="cursor">The cursor.</param>
		private void SetCursor(Cursor cursor)
		{
			// update current cursor
			Cursor = cursor;

			// update tool cursor
			Core.Designer.CurrentDesigner.CreateObjectAdorner.DefaultCursor = cursor;
		}

		/// <summary>
		/// Selects the rectangle.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void RectangleExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			tools.controlsPanel.SetExplorer(null);
			tools.AddObject(typeof(PelbeTro.Project.Design.Entities.Rectangle));
		}

		/// <summary>
		/// Selects the ellipse.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void EllipseExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			tools.controlsPanel.SetExplorer(null);
			tools.AddObject(typeof(PelbeTro.Project.Design.Entities.Ellipse));
		}

		/// <summary>
		/// Selects the triangle.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void TriangleExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			tools.controlsPanel.SetExplorer(null);
			tools.AddObject(typeof(PelbeTro.Project.Design.Entities.Triangle));
		}
		
		/// <summary>
		/// Selects the Rich Text.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void RichTextExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			SetCursor(Cursors.Arrow);
			tools.controlsPanel.SetExplorer(null);
			tools.AddObject(typeof(PelbeTro.Project.Design.Entities.RichText));
		}

		/// <summary>
		/// Updates the window title.
		/// </summary>
		private void UpdateWindowTitle()
		{
			// Strips a previous " [name]" suffix, including the space before the bracket, so the
			// suffix is not appended twice.
			if (Application.Current.MainWindow.Title.IndexOf('[') >= 0)
			{
				Application.Current.MainWindow.Title = Application.Current.MainWindow.Title.Substring(0, Application.Current.MainWindow.Title.IndexOf('[') - 1);
			}

			// Shows the file name without extension, or the paper title for an unsaved document,
			// plus " *" when dirty.
			Application.Current.MainWindow.Title += " [" + (PrintDocument.Current.Filename != null && PrintDocument.Current.Filename.Length > 0 ? Path.GetFileNameWithoutExtension(PrintDocument.Current.Filename) : PrintDocument.Current.Paper.Title) +
													(PrintDocument.Current.NeedToSave ? " *" : "") 
													+ "]";
		}

		/// <summary>
		/// Called when [scene changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void OnSceneChanged(object sender, EventArgs e)
		{
			UpdateWindowTitle();

			if (MainControl.CurrentModule == this)
			{
				// The handler moves from the old scene's undo manager to the new one, so only the
				// displayed scene marks the document dirty.
				if (designer.Content != null && designer.Content is Scene)
				{
					((Scene)designer.Content).UndoManager.UndoManagerChanged -= UndoManager_UndoManagerChanged;
				}
				designer.Content = DocumentManager.Current.Scene;
				if (Scene.Current != null)
				{
					Scene.Current.UndoManager.UndoManagerChanged += UndoManager_UndoManagerChanged;
				}
				
				if (designer.ClipAdorner != null)
				{
					designer.ClipAdorner.InvalidateVisual();
				}
			}

			// update layer control
			editControl.tools.contextPanel.layerControl.UpdateContent();
		}
		#region IModuleControl Membres

		/// <summary>
		/// Determines whether this instance can execute.
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if this instance can execute; otherwise, <c>false</c>.
		/// </returns>
		public bool CanExecute()
		{
			return true;
		}

		/// <summary>
		/// Activate this frame.
		/// </summary>
		public void Activate()
		{
			designer.Content = DocumentManager.Current.Scene;
		}

		/// <summary>
		/// Deavtivates this frame.
		/// </summary>
		public void Deactivate()
		{
			// Leaving the module resets the tool to selection and detaches the scene from the
			// designer.
			Design.ToolManager.Current.ActiveTool = editControl.designer.SelectionAdorner;
			designer.Content = null;
		}
		
		/// <summary>
		/// Determines whether this instance can stay on document.
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if this instance can stay on document; otherwise, <c>false</c>.
		/// </returns>
		public bool StayOnDocument()
		{
			return true;
		}

		#endregion
		public ProgressBar ProgressBar
		{
			get;
			set;
		}
	}
}
