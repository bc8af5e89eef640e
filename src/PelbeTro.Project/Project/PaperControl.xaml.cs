using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace PelbeTro.Project
{
	/// <summary>
	/// Interaction logic for PaperControl.xaml
	/// </summary>
	public partial class PaperControl : UserControl
	{
		#region Property

		/// <summary>
		/// Gets the recto/verso mode
		/// </summary>
		public bool IsRectoVerso
		{ 
			get
			{
				// This throws if the checkbox is ever in the indeterminate state, because
				// IsChecked would then be null.
				return rectoVerso.IsChecked.Value;
			}
		}

		/// <summary>
		/// Gets the Landscape/Portrait
		/// </summary>
		public bool IsLandscape
		{
			get
			{
				// The combo items are in the order Portrait, Landscape, so index 1 means
				// landscape.
				return orientation.SelectedIndex == 1;
			}
		}

		#endregion // Property

		#region Create

		private CollectionViewSource _listingCategories;
		private CollectionViewSource _listingPapers;

		/// <summary>
		/// Initializes a new instance of the <see cref="PaperControl" /> class.
		/// </summary>
		public PaperControl()
		{
			// Required to initialize variables
			InitializeComponent();
			
			// Source
			_listingCategories = (CollectionViewSource)Resources["listingCategories"];
			_listingPapers = (CollectionViewSource)Resources["listingPapers"];			
			_listingCategories.Source = new ObservableCollection<string>(Paper.LoadCategories());

			// Load default paper
			Paper paper = Paper.Load(Paper.DefaultId);
			// Selecting the default paper's category raises SelectionChanged, which fills the
			// paper list.
			listBox.SelectedItem = paper.Category;

			// Key
			idToSearch.KeyDown += new KeyEventHandler(idToSearch_KeyDown);
		}

		#endregion // Create

		#region Search

		/// <summary>
		/// On key down for search
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		void idToSearch_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				FindReference();
				idToSearch.SelectAll();
				e.Handled = true;
			}
		}

		/// <summary>
		/// On click
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void ok_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			FindReference();
		}

		/// <summary>
		/// Find the current reference in the current database
		/// </summary>
		private void FindReference()
		{
			try
			{
				// Find the paper
				Paper paper = Paper.Load(idToSearch.Text, true);
				if (paper != null)
				{
					// Changing the category reloads the paper list from it, so the match is
					// searched in the reloaded items. The match is exact and case-sensitive.
					listBox.SelectedItem = paper.Category;
					foreach (Paper p in paperListBox.Items)
					{
						if (p.Reference.CompareTo(idToSearch.Text) == 0)
						{
							paperListBox.SelectedItem = p;
							paperListBox.ScrollIntoView(p);
							paperListBox.Focus();
							break;
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		#endregion // Search

		#region EventHandler

		/// <summary>
		/// On selection changed
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			_listingPapers.Source = new ObservableCollection<Paper>(Paper.Load("", (listBox.SelectedItem as string)));
		}

		#endregion // EventHandler

		#region Get

		/// <summary>
		/// Gets the id of the current item
		/// </summary>
		/// <returns>Id</returns>
		public int GetCurrentId()
		{
			// This reads the current item of the view that the Detail pane shows. It throws if no
			// paper is current.
			return (((Detail.Content as ListCollectionView).CurrentItem as Paper).Id);
		}

		#endregion // Get
	}
}
