using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PelbeTro.Design;

namespace PelbeTro.Project.Controls
{
    /// <summary>
    /// Shows the pages of a photo document one at a time on an artboard, and is driven page by
    /// page by the document while it prints.
    /// </summary>
    public class PhotoPrintControl : ContentControl
    {
        public static readonly DependencyProperty CurrentPageIndexProperty =
            DependencyProperty.Register("CurrentPageIndex", typeof(int), typeof(PhotoPrintControl), new FrameworkPropertyMetadata(0));

        public static readonly DependencyProperty IsPrintingProperty =
            DependencyProperty.Register("IsPrinting", typeof(bool), typeof(PhotoPrintControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        private PhotoArtboard _artboard = new PhotoArtboard();
        private int _savedPageIndex;

        public PhotoPrintControl()
        {
            Content = _artboard;
        }

        /// <summary>
        /// The document shown.
        /// </summary>
        public PhotoDocument Document { get; set; }

        public PhotoArtboard Artboard
        {
            get { return _artboard; }
        }

        /// <summary>
        /// Index of the page shown, among the laid-out pages of the document.
        /// </summary>
        public int CurrentPageIndex
        {
            get { return (int)GetValue(CurrentPageIndexProperty); }
            set { SetValue(CurrentPageIndexProperty, value); }
        }

        /// <summary>
        /// Set while the document prints; the page shown when printing started is put back after.
        /// </summary>
        public bool IsPrinting
        {
            get { return (bool)GetValue(IsPrintingProperty); }
            set
            {
                if (value && !IsPrinting)
                {
                    _savedPageIndex = CurrentPageIndex;
                }
                SetValue(IsPrintingProperty, value);
            }
        }

        /// <summary>
        /// Whether the document prints on both sides of the sheet.
        /// </summary>
        public bool RectoVerso
        {
            get { return Document != null && Document.RectoVerso; }
        }

        /// <summary>
        /// Shows the page of CurrentPageIndex, drawn on its paper.
        /// </summary>
        public void UpdateArtboardPage()
        {
            if (Document == null)
            {
                _artboard.Content = null;
                return;
            }
            List<Page> pages = Document.GetPages();
            _artboard.Content = (CurrentPageIndex >= 0 && CurrentPageIndex < pages.Count)
                ? pages[CurrentPageIndex].Render(Brushes.White, null, 0.0, Document.IsLandscape, false)
                : null;
            _artboard.UpdateLayout();
        }

        /// <summary>
        /// Takes the shown page off the artboard and lets the photos of its entities free their
        /// large images.
        /// </summary>
        public void UnloadPreviouslyLoadedPage()
        {
            _artboard.Content = null;
            if (Document == null)
            {
                return;
            }
            foreach (DocElement element in Document.DocElements)
            {
                foreach (IEntity entity in element.Entities)
                {
                    Entity e = entity as Entity;
                    if (e == null)
                    {
                        continue;
                    }
                    foreach (Entity child in e.GetChildren())
                    {
                        if (child.Photo != null)
                        {
                            child.Photo.CleanUp(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends printing: the page shown before is shown again and the cursor comes back.
        /// </summary>
        public void RestoreAfterPrint()
        {
            IsPrinting = false;
            CurrentPageIndex = _savedPageIndex;
            UpdateArtboardPage();
            RestoreArrowCursor();
            InvalidateVisual();
        }

        public void RestoreArrowCursor()
        {
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.Cursor = Cursors.Arrow;
            }
        }
    }
}
