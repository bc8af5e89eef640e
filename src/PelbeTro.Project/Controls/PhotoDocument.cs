/*
 * Prints a photo document one scene at a time through a temporary XPS file. Print shows the print
 * dialog, applies its ticket, covers the main window with a progress overlay, collects the pages
 * and sends the first one. PrintScene renders the current page into a new XPS file, advances the
 * page index and spools the file asynchronously to the chosen queue. writer_WritingCompleted
 * deletes that file and either prints the next scene, finishes the job, or for recto-verso asks
 * the user to turn the paper and prints the backs in descending order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PelbeTro.Photos;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Media;
using System.Windows;
using System.Windows.Xps.Packaging;
using System.IO.Packaging;
using System.Windows.Xps;
using System.Printing;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using PelbeTro.Utilities;
using PelbeTro.Controls;
using PelbeTro.Utilities.Extensions;
using PelbeTro.Utilities.Converters;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Project.Controls;
using PelbeTro.Controls.Utilities;
using System.Windows.Threading;
using PelbeTro.Controls.Popups;
using PelbeTro.Design;

namespace PelbeTro.Project.Controls
{
  public class PhotoDocument : Document<PaperScene>
  {
    private List<string> _tempfiles = new List<string>();
    // The temp file name
    private string _tempfilename;
    // The print adorner layer
    private AdornerLayer _printAdornerLayer;
    // The print adorner
    private PrintingAdorner _printAdorner;
    // Pages array
    private List<Page> _pages;
    // The current page index
    private int _ipage;
    // The border brush
    private Brush _borderBrush;
    // The border thickness
    private double _borderThickness;
    // Is reverse mode
    private bool _reverseMode;
    // Old page index
    private int _oldIndex;
    // Xps writer
    private XpsDocumentWriter _writer;
    // The print dialog
    private PrintDialog _dlg;
    // Is the verso side being printed
    private bool _reverseTime;

    /// <summary>
    /// The print control whose page index, recto-verso flag and restore methods the printing steps
    /// drive.
    /// </summary>
    public PhotoPrintControl Control { get; set; }

    public PhotoCollection Photos { get; set; }

    public bool AdaptToContainer = true;

    public bool AutomaticRotation = true;

    public bool ShowDecoupe = true;

    /// <summary>
    /// Called when a scene's file has been spooled; it drives every scene after the first.
    /// </summary>
    void writer_WritingCompleted(object sender, WritingCompletedEventArgs e)
    {
      #region Delete

      // Delete
      if (!String.IsNullOrEmpty(_tempfilename))
      {
        Trace.Write("Deleting........");
        try
        {
          File.Delete(_tempfilename);
        }
        catch (Exception exc)
        {
          exc.TraceException();
        }
        TraceHelper.Done();
      }

      #endregion

      // Normal case
      if ((!_reverseTime && _ipage < _pages.Count)
        || (_reverseTime && _ipage > 0))
      {
        // Detached from the finished writer; PrintScene attaches the handler to the new writer it
        // creates for the next scene.
        _writer.WritingCompleted -= new WritingCompletedEventHandler(writer_WritingCompleted);
        PrintScene(_borderBrush, _borderThickness, _reverseMode);
      }
      // The last scene has been printed
      else if (!Control.RectoVerso || _reverseTime || _pages.Count == 1)
      {
        // Reached after the last front in single-sided mode, after the backs in recto-verso mode,
        // or when there is only one page.
        _writer.WritingCompleted -= new WritingCompletedEventHandler(writer_WritingCompleted);
        TraceHelper.Separator();
        TraceHelper.Title(" LAST SCENE HAS BEEN SENT TO THE PRINTER ");

        Control.RestoreAfterPrint();

        _printAdornerLayer.Remove(_printAdorner);
      }
      else
      {
        // Normal recto-verso waiting
        if (_pages.Count > 1)
        {
          string message = StringTableHelper.GetString(typeof(PhotoDocument), "str_messageRV");
          string title = StringTableHelper.GetString(typeof(PhotoDocument), "str_titleRV");
          string button = StringTableHelper.GetString(typeof(PhotoDocument), "str_buttonRV");
          MessageBoxes.ClassicMessageBox(message,
                                                  title,
                                                  button);
          // Switching to the reverse pass makes PrintScene step the index down by two.
          _reverseTime = true;
          // With five pages the fronts 0, 2 and 4 leave the index at 6; 6 - 2 equals the last
          // index 4, so the backs go 3 then 1 and the index ends at -1, finishing the job. With
          // four pages the fronts 0 and 2 leave 4, and 4 - 2 is not 3, so the backs again go 3
          // then 1.
          if (_ipage - 2 != _pages.Count - 1)
            _ipage = _pages.Count - 1;
          else
            _ipage = _pages.Count - 2;

          PrintScene(_borderBrush, _borderThickness, _reverseMode);
        }
      }
    }

    public override bool Print(Brush borderBrush, double borderThickness,
      bool reverseMode)
    {
      // Each call starts the front pass over from the first page.
      _ipage = 0;
      _reverseTime = false;

      // Tempfiles
      _tempfiles.Clear();

      _dlg = new PrintDialog();

      // Cancelling the dialog only restores the arrow cursor; the method returns false only for an
      // empty page list.
      if (_dlg.ShowDialog().Value)
      {
        // Print adorner layer
        _printAdornerLayer = AdornerLayer.GetAdornerLayer(Application.Current.MainWindow.Content as Visual);

        // Print adorner
        _printAdorner = new PrintingAdorner(Application.Current.MainWindow.Content as UIElement, true);
        _printAdornerLayer.Add(_printAdorner);


        // Save current page index in artboard
        _oldIndex = Control.CurrentPageIndex;
        _borderBrush = borderBrush;
        _borderThickness = borderThickness;
        _reverseMode = reverseMode;

        // Both the current job and the queue's user ticket take the settings chosen in the dialog.
        _dlg.PrintQueue.CurrentJobSettings.CurrentPrintTicket =
          _dlg.PrintTicket;
        _dlg.PrintQueue.UserPrintTicket = _dlg.PrintTicket;

        Application.Current.MainWindow.Cursor = Cursors.Wait;
        Control.IsPrinting = true;
        Control.InvalidateVisual();

        _pages = GetPages();
        // With no pages the control is restored and the overlay removed before returning.
        if (_pages.Count == 0)
        {
          Control.RestoreAfterPrint();
          _printAdornerLayer.Remove(_printAdorner);
          return false;
        }

        TraceHelper.Separator();
        TraceHelper.Title("STARTING PROCESS");
        TraceHelper.Separator();

        TraceHelper.Title("CLEANING OF PAGES");
        Control.UnloadPreviouslyLoadedPage();
        TraceHelper.Separator();

        try
        {
          // Only the first scene is sent here; each later one is started from
          // writer_WritingCompleted.
          PrintScene(_borderBrush,
            _borderThickness, _reverseMode);
        }
        catch (Exception exc)
        {
          // A failure on the first scene ends printing: the control is restored and the overlay
          // removed.
          exc.TraceException();
          Control.RestoreAfterPrint();
          _printAdornerLayer.Remove(_printAdorner);
        }
      }
      else
      {
        Control.RestoreArrowCursor();
      }
      return true;
    }

    private void PrintScene(Brush borderBrush, double borderThickness,
      bool reverseMode)
    {
      string tracePrefix = " --- PrintScene " + _ipage + " ---";
      TraceHelper.Title(tracePrefix);
      TraceHelper.Title("TEMPFILE GENERATION");
      string path = "XPS_document_page_" + _ipage;
      Trace.WriteLine(path);
      string temp = Application.Current.GetTempFolder();
      if (!Directory.Exists(temp))
        Directory.CreateDirectory(temp);
      // Kept in a field so the completion handler can delete this file once it has been spooled.
      _tempfilename = Application.Current.GetTempFilename(".xps");

      // Package
      Package package = Package.Open(_tempfilename, FileMode.Create);

      // Xps document
      XpsDocument xps = new XpsDocument(package);

      // Xps writer
      XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(xps);

      // The fixed document
      FixedDocument _document = new FixedDocument();

      // Page
      TraceHelper.Title("UPDATE OF PAGE TO PRINT");
      // The control switches to the page being printed and updates its artboard before that page
      // is rendered.
      Control.CurrentPageIndex = _ipage;

      Control.UpdateArtboardPage();

      TraceHelper.Separator();
      Trace.Write("PrintPage.......");
      PrintPage(_pages[_ipage], _document, borderBrush, borderThickness, reverseMode);
      Trace.Write("............done\n");

      // Write XPS
      try
      {
        Trace.Write("xps.Write.........");
        writer.Write(_document);
        Trace.Write(".........done\n");

        xps.Close();
        package.Close();
      }
      catch (Exception exc)
      {
        exc.TraceException();
      }

      _document = null;

      // Without a temp file name nothing is spooled and the index stays put; otherwise the index
      // moves forward by two in recto-verso mode (fronts 0, 2, 4), by one in single-sided mode,
      // and back by two on the reverse pass.
      if (String.IsNullOrEmpty(_tempfilename))
        return;

      // PagesQueue configuration
      TraceHelper.Separator();

      // Next page index
      if (!_reverseTime)
        _ipage += Control.RectoVerso ? 2 : 1;
      else
        _ipage -= 2;

      // Send to the printer
      TraceHelper.Title("Sending to printer");

      try
      {
        // A new writer on the dialog's queue is made for each scene and the file is written
        // asynchronously, so the next scene starts only from the completion event.
        XpsDocumentWriter writer2 = PrintQueue.CreateXpsDocumentWriter(_dlg.PrintQueue);
        _writer = writer2;
        _writer.WritingCompleted +=
          new WritingCompletedEventHandler(writer_WritingCompleted);
        writer2.WriteAsync(_tempfilename);
      }
      catch (Exception exc)
      {
        // If spooling cannot start, the control is restored and the overlay removed, ending the
        // job.
        exc.TraceException();
        Control.RestoreAfterPrint();
        _printAdornerLayer.Remove(_printAdorner);
      }
      _document = null;
    }
  }
}
