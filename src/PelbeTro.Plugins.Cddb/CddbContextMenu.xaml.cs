namespace PelbeTro.Plugins
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using PelbeTro.Utilities;

    /// <summary>
    /// Interaction logic for CddbContextMenu.xaml
    /// </summary>
    public partial class CddbContextMenu : UserControl
    {
        /// <summary>
        /// Gets or sets the RichTextBox content.
        /// </summary>
        public RichTextBox RichTextBox { get; set; }

        /// <summary>
        /// Initializes a new instance of the CddbContextMenu class.
        /// Add additional Runs to a RichTextBox.
        /// </summary>
        public CddbContextMenu()
        {
            InitializeComponent();

            // The title lookup runs from visibility changes rather than at construction, so the
            // query happens when the panel is shown, not when it is created.
            IsVisibleChanged += CddbContextMenu_IsVisibleChanged;
        }

        #region Event Handlers

        #region Update CDDB Title

        // Query CDDB and show the title of the first result.
        private void UpdateCDDBTitle()
        {
            // A new wrapper is created on each lookup, so no state carries over between showings.
            CDDBWrapper cddb = new CDDBWrapper();
            CddbQueryResult result = new CddbQueryResult();
            List<CddbQueryResult> results = new List<CddbQueryResult>();
            // Query fills the list passed by reference. Only the first match is read below, and
            // any further matches are ignored.
            if (cddb.Query(ref results))
            {
                CddbRecord r = new CddbRecord();
                if (cddb.Read(results[0], ref r))
                {
                    // The box stays editable. insert_Click reads its text at click time, so a
                    // title typed by the user replaces the looked-up one.
                    cddbTitle.Text = r.Title;
                }
            }
        }

        #endregion

        #region Visibility Changed

        /// <summary>
        /// Fires when the visibility of the control changes.
        /// </summary>
        /// <param name="sender">control sending the event.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#", Justification = "Reviewed, no problems found.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1#", Justification = "Reviewed, no problems found.")]
        private void CddbContextMenu_IsVisibleChanged(
            object sender,
            System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged carries a bool in NewValue. Only the change to visible triggers a
            // lookup, so hiding the panel never queries, and every new showing queries again.
            if ((bool)e.NewValue == true)
            {
                UpdateCDDBTitle();
            }
        }

        #endregion

        #region Insert

        /// <summary>
        /// Fires when the insert button is clicked
        /// Inserts the selected CddbInline items into the RichTextBox.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">RoutedEventArgs</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#", Justification = "Reviewed, no problems found.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1#", Justification = "Reviewed, no problems found.")]
        private void insert_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Show a wait cursor.
            this.Cursor = Cursors.Wait;

            // Capture the initial caret position in the RichTextBox. 
            // Each Insert operation reassigns the caret position and
            // nothing is inserted anywhere except where the caret resides.
            string titleText = cddbTitle.Text;
            // The caret is normalized to an insertion position looking forward, so the first item
            // lands where text can actually be inserted. Every later item is placed relative to
            // this pointer, not to the live caret.
            TextPointer caretPosition = RichTextBox.CaretPosition.GetInsertionPosition(LogicalDirection.Forward);

            // Indicate the anything is inserted.
            bool next = false;

            // Artist.
            if (artist.IsChecked.Value == true)
            {
                // Each item is placed at caretPosition, and the pointer then moves to the end of
                // the item's content. This keeps the items in the order artist, album title, track
                // list, whatever order the boxes were ticked in.
                CddbInline cddbArtistInline = new CddbInline("Artist", titleText, caretPosition);
                cddbArtistInline.EditMode = true;

                // Update caretPosition.
                caretPosition = cddbArtistInline.Content.ContentEnd;

                // Update nextParagraph, we just inserted an item.
                next = true;
            }

            // Album title.
            if (title.IsChecked.Value == true)
            {
                // Except the first insertion, advance caretPosition to the next paragraph.
                if (next == true)
                {
                    // A newline Run separates this item from the previous one. Moving the pointer
                    // to ElementEnd puts the next item after the break instead of before it.
                    Run run = new Run("\n", caretPosition);
                    caretPosition = run.ElementEnd;
                    next = false;
                }

                CddbInline cddbTitleInline = new CddbInline("AlbumTitle", titleText, caretPosition);
                cddbTitleInline.EditMode = true;

                // Update caretPosition.
                caretPosition = cddbTitleInline.Content.ContentEnd;

                // Update nextParagraph, we just inserted an item.
                next = true;
            }

            // Track list.
            if (trackList.IsChecked.Value == true)
            {
                // Except the first insertion, advance caretPosition to the next paragraph.
                if (next == true)
                {
                    Run run = new Run("\n", caretPosition);
                    caretPosition = run.ElementEnd;
                    next = false;
                }

                // Name.
                string name = string.Empty;

                if (trackNumber.IsChecked.Value == true)
                {
                    // Ticked fields join into one name with underscores in a fixed order. For
                    // example, ticking Track Title and then Track Number still gives
                    // "TrackNumber_TrackTitle".
                    name += (name.Length > 0 ? "_" : string.Empty) + "TrackNumber";
                }

                if (albumTitle.IsChecked.Value == true)
                {
                    name += (name.Length > 0 ? "_" : string.Empty) + "AlbumTitle";
                }

                if (trackArtist.IsChecked.Value == true)
                {
                    name += (name.Length > 0 ? "_" : string.Empty) + "TrackArtist";
                }

                if (trackTitle.IsChecked.Value == true)
                {
                    name += (name.Length > 0 ? "_" : string.Empty) + "TrackTitle";
                }

                if (trackLength.IsChecked.Value == true)
                {
                    name += (name.Length > 0 ? "_" : string.Empty) + "TrackLength";
                }

                // If Track List is ticked but none of its fields are, no inline is inserted. Only
                // the separating newline, if there was one, is added.
                if (name.Length > 0)
                {
                    CddbInline cddbInline = new CddbInline(name, titleText, caretPosition);
                    cddbInline.EditMode = true;

                    // Update caretPosition.
                    caretPosition = cddbInline.Content.ContentEnd;
                }

                // next is set even when nothing was inserted for the track list. This is the last
                // section, so nothing reads it afterwards.
                next = true;
            }

            // Move the caret to the end of the inserted items.
            RichTextBox.CaretPosition = caretPosition;

            // Restore the cursor.
            this.Cursor = Cursors.Arrow;
        }
        #endregion

        #region any_Click
        /// <summary>
        /// Fires when a CheckBox is clicked.
        /// </summary>
        /// <param name="sender">CheckBox</param>
        /// <param name="e">RoutedEventArgs</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#", Justification = "Reviewed, no problems found.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1#", Justification = "Reviewed, no problems found.")]
        private void any_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion
        #endregion
    }
}
