/*
 * Specialises the generic document for print containers and exposes one rendered page as a
 * bindable preview. The static constructor sets shared base options before any instance exists,
 * and UpdatePreview renders the pages, chooses the page to show and then raises a change
 * notification.
 */
using PelbeTro.Project;
using System.Windows.Media;
using System.Windows;

namespace PelbeTro.Print.Core
{
    public class PrintDocument : Document<PrintContainerEntity>
    {
        static PrintDocument()
        {
            // These are statics of Document<PrintContainerEntity>, so they apply to every document
            // of that closed type.
            Document<PrintContainerEntity>.ForceLargeImage = true;
            Document<PrintContainerEntity>.UseCachedPages = true;
        }

        public new static PrintDocument Current
        {
            // Returns null when the current document is some other subclass.
            get { return Document<PrintContainerEntity>.Current as PrintDocument; }
            set { Document<PrintContainerEntity>.Current = value; }
        }


        private UIElement _pagePreview;
        public UIElement PagePreview 
        { 
            get
            {
                return _pagePreview; 
            }
            set
            {
                _pagePreview = value;
            }
        }

        public void UpdatePreview()
        {
            UpdatePreview(0);
        }
        public void UpdatePreview(int currentDocElement)
        {
            var previewPages = this.Render(Brushes.Black, 5, false);

            if (previewPages.Count > 0)
            {
                // The preview starts at the selected element's first page only when this is the
                // current document and the index is valid; an index of -1, or 3 with two elements,
                // falls back to page 0.
                var startPage = Current == this && currentDocElement < DocElements.Count &&currentDocElement>=0 ? DocElements[currentDocElement].FirstPage : 0;

                PagePreview = previewPages[startPage];
                // LayoutTransform makes layout use the rotated size.
                if (IsLandscape)
                {
                    ((FrameworkElement)PagePreview).LayoutTransform = new RotateTransform( 90 );
                }
            }
            // The notification is raised even when nothing rendered, in which case the old preview
            // remains.
            RaisePropetyChanged("PagePreview");
        }

    }
}
