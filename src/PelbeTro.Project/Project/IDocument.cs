/*
 * Contract for a paged document. It renders all pages, or one page at a given dpi, to bitmaps,
 * optionally with a transparent background. It also exposes page count and size, a margin, its
 * audio clips by index and a settable progress value.
 */
using PelbeTro.Project.Design.Animation;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace PelbeTro.Project
{
    public interface IDocument
    {
        List<RenderTargetBitmap> RenderToBitmap();

        List<RenderTargetBitmap> RenderElementToBitmap();
        List<RenderTargetBitmap> RenderElementToBitmap(bool transparent);

        int PageCount { get; }
        double PageWidth { get; }
        double PageHeight { get; }

        RenderTargetBitmap RenderElementToBitmap(int pageNumber, int dpi);

        Thickness Margin { get; set; }

        int AudioClipCount { get; }
        AudioClip GetAudioClip(int i);

        double ProgressValue { get; set; }

    }
}
