/*
 * Saves a photo to disk through a save-file dialog and the imaging codecs. OpenSaveDialog returns
 * the chosen path and the filter index, and SavePhoto uses that index to pick an extension and
 * image format. Formats that need options go through ImageSavingWindow first. The photo is
 * rendered with its effects and comment metadata is read from its output file. When
 * OptionsCentral.IsActivated is false, a watermark brush is drawn over the image before saving.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Leadtools;
using Leadtools.Codecs;
using PelbeTro.Controls.Dialogs;
using PelbeTro.Graphics;
using PelbeTro.Photos;
using PelbeTro.Plugin;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Extensions;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Controls
{
    public static class FileDialog
    {
        public static string OpenSaveDialog(List<FilterEntry> filters, out int filterIndex)
        {
            var dialog = new CommonDialog
                             {
                                 DefaultExtension = ".jpg",
                                 Filter = filters
                             };
            dialog.ShowSave(Application.Current.MainWindow);
            filterIndex = dialog.FilterIndex;
            return dialog.FileName;
        }
        
        public static bool SavePhoto(LPhoto Photo, string path, List<FilterEntry> Filters, int filterIndex, RasterCodecs Codecs)
        {
            string ext = string.Empty;

            if (!string.IsNullOrEmpty(path))
            {
                // The index is treated as 1-based and clamped at zero: filterIndex 2 selects
                // Filters[1], while 0 or 1 both select Filters[0].
                ext = Filters[System.Math.Max(0, filterIndex - 1)].Extention;
                RasterImageFormat format = LeadtoolsHelper.GetFormatFromExtension(ext);
                bool isSupportedAndNeedsOptions = ImageSavingWindow.IsSupportedAndNeedsOptions(format);
                bool goToSave = true;
                // Only formats that need options open the window. Cancelling there skips saving
                // and returns false; OK replaces the codecs and format with the window's choices.
                if (isSupportedAndNeedsOptions)
                {
                    ImageSavingWindow isw = new ImageSavingWindow { Codecs = Codecs, RasterImageFormat = format };
                    isw.Owner = Application.Current.MainWindow;
                    isw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    isw.ShowDialog();
                    goToSave = isw.DialogResult.Value;
                    if (goToSave)
                    {
                        Codecs = isw.Codecs;
                        format = isw.RasterImageFormat;
                    }
                }
                if (goToSave)
                {
                    // Both save paths below start from this Bgra32 copy of the photo with its
                    // effects applied.
                    BitmapSource exportBitmapSource = (((Photo)Photo).LoadImageSourceWithEffects() as BitmapSource).ToBgra32();
                    var outputFilePath = Photo.OutputFilePath;
                    // Metadata stays null if the output path is invalid or reading it throws, and
                    // saving then proceeds without it.
                    RasterCollection<RasterCommentMetadata> metadatas = null;
                    try
                    {
                        if (FileHelper.IsValidFilePath(outputFilePath))
                        {
                            metadatas = LeadtoolsHelper.GetMetadatas(Codecs, outputFilePath);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    if (!OptionsCentral.IsActivated)
                    {
                        try
                        {
                            // Converts the pixel size to device-independent units so the drawing
                            // fills the bitmap exactly: at 300 DPI, 3000 pixels × 96/300 = 960
                            // units, which the 300 DPI render target turns back into 3000 pixels.
                            var mx = 96.0 / exportBitmapSource.DpiX;
                            var my = 96.0 / exportBitmapSource.DpiY;
                            DrawingVisual visual = new DrawingVisual();
                            DrawingContext drawingContext = visual.RenderOpen();
                            // Bitmap
                            drawingContext.DrawImage(exportBitmapSource, new Rect(new Size(exportBitmapSource.PixelWidth * mx, exportBitmapSource.PixelHeight * my)));
                            // Watermark
                            if (DynamicResourceLoader.Load("VisualBrush_Watermark") is VisualBrush visualBrush)
                            {
                                // The watermark brush is stretched over the whole image; if the
                                // resource is not a VisualBrush, only the bitmap is drawn.
                                drawingContext.DrawRectangle(visualBrush, null, new Rect(new Size(exportBitmapSource.PixelWidth * mx, exportBitmapSource.PixelHeight * my)));
                            }
                            // The context has to be closed before Render so the visual's drawing
                            // is committed.
                            drawingContext.Close();
                            // Create a target bitmap to hold the combined image
                            RenderTargetBitmap combinedImage = new RenderTargetBitmap(exportBitmapSource.PixelWidth,
                                                                                      exportBitmapSource.PixelHeight,
                                                                                      exportBitmapSource.DpiX,
                                                                                      exportBitmapSource.DpiY,
                                                                                      PixelFormats.Pbgra32);
                            combinedImage.Render(visual);
                            // A false result here falls through to the plain save below, whereas
                            // an exception returns false.
                            if (combinedImage.Save(path, Codecs, format, metadatas))
                            {
                                return true;
                            }
                        }
                        catch (Exception e)
                        {
                            e.TraceException();
                            return false;
                        }
                    }
                    if (exportBitmapSource.Save(path, Codecs, format, metadatas))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
