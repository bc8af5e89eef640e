/*
 * A plain data holder pairing a rendered bitmap with a count of cases; it has no behavior of its
 * own.
 */
using PelbeTro.Photos;
using System.Windows;
using System.Windows.Xps.Packaging;
using System.IO.Packaging;
using System.Windows.Xps;
using System.Printing;
using System.Windows.Controls;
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
using System.Windows.Media.Imaging;

namespace PelbeTro.Project.Controls
{
  public class PageTemplateItem
  {
    /// <summary>
    /// Has no default, so it stays null until a caller assigns a rendered image.
    /// </summary>
    public RenderTargetBitmap Bitmap { get; set; }
    public int NumberOfCases { get; set; }
  }
}
