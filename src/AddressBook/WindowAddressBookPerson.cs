/*
 * Edits one address-book person in a modal WPF dialog and writes it to the People database. The
 * constructor fills the title list and, before anything else runs, calls `ExistField` for "etat"
 * and "setat" on a short-lived database connection. It then shows the state picker only when the
 * localized state table has content. A caller sets `_olePerson` and `_boolNew`, then calls `Show`,
 * which copies the stored logo and photo bytes into the window's own fields. OK copies every
 * control and both byte arrays back into `_olePerson`, then inserts it or updates it on a new
 * connection.
 */
#region Using Directives

using System;
using PelbeTro.Project;
using PelbeTro.Design;
using System.IO;
using PelbeTro.People;

using PelbeTro.Controls;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Media.Imaging;
#endregion

namespace AddressBook
{
  /// <summary>
  /// Person Properties.
  /// </summary>
  public partial class WindowAddressBookPerson : Window
  {
    #region Fields

    /// <summary>
    /// The record being edited; `buttonOk_Click` dereferences it with no null check, so it must be
    /// assigned before the user can press OK.
    /// </summary>
    public OlePerson _olePerson = null;
    /// <summary>
    /// When true, OK inserts `_olePerson` unless `Exist` reports a match; when false, OK updates
    /// the existing row.
    /// </summary>
    public bool _boolNew = false;
    /// <summary>
    /// Raw logo file bytes. `Show` seeds this from `_olePerson.Logo`, import replaces it, clear
    /// sets it to null, and OK writes it back whatever its state.
    /// </summary>
    byte[] byteLogoArray = null;
    byte[] bytePhotoArray = null;

    #endregion
		
		public WindowAddressBookPerson ()
    {
      InitializeComponent();

      // Titles come from the localized string table, so `comboBoxQuality.Text` stores the
      // displayed, language-dependent text rather than a key.
      comboBoxQuality.Items.Add(
        StringTableHelper.GetString(
          typeof(WindowAddressBookPerson),
          "idQualityMr"));
      comboBoxQuality.Items.Add(
        StringTableHelper.GetString(
          typeof(WindowAddressBookPerson),
          "idQualityMrs"));
      comboBoxQuality.Items.Add(
        StringTableHelper.GetString(
          typeof(WindowAddressBookPerson),
          "idQualityMiss"));
      comboBoxQuality.Items.Add(
        StringTableHelper.GetString(
          typeof(WindowAddressBookPerson),
          "idTitleDoctor"));
      comboBoxQuality.Items.Add(
        StringTableHelper.GetString(
          typeof(WindowAddressBookPerson),
          "idTitleProfessor"));

      // Could not set in Xaml because it does not know how to link the Table with the current interface
      // Add Field "etat" to People.mdb if not exists
      OleDbPeople olePeople = new OleDbPeople();

      if (olePeople != null)
      {
        olePeople.OpenDB();

        // Both `ExistField` calls run only when the connection actually opened; otherwise the
        // schema check is skipped silently and the dialog still opens.
        if (olePeople.IsOpened())
        {
          bool bResultState = olePeople.ExistField(
            "etat",
            "char(50)",
            true);
          bool bResultSState = olePeople.ExistField(
            "setat",
            "char(50)",
            true);

          olePeople.CloseDB();
        }
      }

      // State display
      string[] straStates = StringTableHelper.GetStrings(
        typeof(WindowAddressBookPerson), new[] {
        "idState1",
        "idState2",
        "idState3",
        "idState4",
        "idState5",
        "idState6",
        "idState7",
        "idState8",
        "idState9",
        "idState10",
        "idState11",
        "idState12",
        "idState13",
        "idState14",
        "idState15",
        "idState16",
        "idState17",
        "idState18",
        "idState19",
        "idState20",
        "idState21",
        "idState22",
        "idState23",
        "idState24",
        "idState25",
        "idState26",
        "idState27",
        "idState28",
        "idState29",
        "idState30",
        "idState31",
        "idState32",
        "idState33",
        "idState34",
        "idState35",
        "idState36",
        "idState37",
        "idState38",
        "idState39",
        "idState40",
        "idState41",
        "idState42",
        "idState43",
        "idState44",
        "idState45",
        "idState46",
        "idState47",
        "idState48",
        "idState49",
        "idState50",
        "idState51"
      });

      // A first entry of "**" marks a locale with no state list, and the state label and combo
      // then keep the visibility set in XAML.
      if (((straStates[0]) != null) &&
           (straStates[0] != "**"))
      {
        textBlockState.Visibility = Visibility.Visible;
        comboBoxState.Visibility = Visibility.Visible;

        int i = 0;

        // Adds entries in order until the first "**" marker or all 51 are taken. For example, a
        // table whose eleventh entry is "**" yields ten states.
        while ((i < 51) &&
                 (straStates[0] != null) &&
                 (straStates[i] != "**"))
        {
          comboBoxState.Items.Add(straStates[i]);
          i++;
        }
      }
    }

    private void buttonSend_Click(object sender, RoutedEventArgs e)
    {
      // An empty mail box does nothing. Otherwise the text is wrapped as a mailto URI and handed
      // to the shell, and any launch failure is swallowed.
      if ((textBoxMail.Text != null) &&
           (textBoxMail.Text.Length > 0))
      {
        String strArgument = string.Format(
          "mailto:{0}",
          textBoxMail.Text);

        try
        {
          System.Diagnostics.Process.Start(strArgument);
        }
        catch (Exception)
        {
        }
      }
    }

    private void buttonReach_Click(object sender, RoutedEventArgs e)
    {
      if ((textBoxSite.Text != null) &&
           (textBoxSite.Text.Length > 0))
      {
        try
        {
          // The site text goes to the shell unchanged, so whatever handler is registered for it
          // opens it; failures are ignored.
          System.Diagnostics.Process.Start(textBoxSite.Text);
        }
        catch { }
      }
    }

    private void buttonImportLogo_Click(object sender, RoutedEventArgs e)
    {
      OpenFileDialog dlgOpenImage = new OpenFileDialog();

      dlgOpenImage.RestoreDirectory = true;
      dlgOpenImage.FileName = "";
      dlgOpenImage.Title = "Images";
      dlgOpenImage.Filter = "All Images|*.jpg; *.bmp; *.png";

      // `ShowDialog` returns a nullable bool, and `.Value` reads it directly; cancelling returns
      // false and leaves `byteLogoArray` untouched.
      if (dlgOpenImage.ShowDialog(this).Value == true)
      {
        // Memorize picture in database
        FileInfo file = new FileInfo(dlgOpenImage.FileName);
        using (FileStream fs = file.OpenRead())
        {
          // Sizes the buffer to the whole file and reads it in one call; the length is cast to int
          // before reading.
          byteLogoArray = new byte[fs.Length];
          int n = fs.Read(byteLogoArray, 0, (int)fs.Length);
        }

        BitmapImage image = new BitmapImage(new Uri(dlgOpenImage.FileName));
        ImageBrush ib = new ImageBrush(image);
      }
    }

    /// <summary>
    /// Only drops the pending bytes, so OK then stores null as the logo for this person.
    /// </summary>
    private void buttonClearLogo_Click(object sender, RoutedEventArgs e)
    {
      byteLogoArray = null;
    }

    private void buttonImportPhoto_Click(object sender, RoutedEventArgs e)
    {
      OpenFileDialog dlgOpenImage = new OpenFileDialog();

      dlgOpenImage.RestoreDirectory = true;
      dlgOpenImage.FileName = "";
      dlgOpenImage.Title = "Images";
      dlgOpenImage.Filter = "All Images|*.jpg; *.bmp; *.png";

      if (dlgOpenImage.ShowDialog(this).Value == true)
      {
        // Memorize picture in database
        FileInfo file = new FileInfo(dlgOpenImage.FileName);
        using (FileStream fs = file.OpenRead())
        {
          // Same flow as the logo import, but it fills `bytePhotoArray`, which OK saves as
          // `Photo`.
          bytePhotoArray = new byte[fs.Length];
          int n = fs.Read(bytePhotoArray, 0, (int)fs.Length);
        }

        BitmapImage image = new BitmapImage(new Uri(dlgOpenImage.FileName));
        ImageBrush ib = new ImageBrush(image);
      }
    }

    private void buttonClearPhoto_Click(object sender, RoutedEventArgs e)
    {
      bytePhotoArray = null;
    }

    private void buttonOk_Click(object sender, RoutedEventArgs e)
    {
      // Both combo boxes are read through `Text`, so the displayed text is stored, not an item
      // index.
      _olePerson.Quality = comboBoxQuality.Text;
      _olePerson.Name = textBoxName.Text;
      _olePerson.Firstname = textBoxFirstname.Text;
      _olePerson.Address = textBoxAddress.Text;
      _olePerson.POBox = textBoxPOBox.Text;
      _olePerson.ZipCode = textBoxZipCode.Text;
      _olePerson.City = textBoxCity.Text;
      _olePerson.State = comboBoxState.Text;
      _olePerson.Country = textBoxCountry.Text;
      _olePerson.Mail = textBoxMail.Text;
      _olePerson.Site = textBoxSite.Text;
      _olePerson.Phone1 = textBoxPhoneNumber1.Text;
      _olePerson.Phone2 = textBoxPhoneNumber2.Text;
      _olePerson.Fax = textBoxFax.Text;
      _olePerson.Mobile = textBoxMobilePhone.Text;
      _olePerson.SAddress = textBoxSAddress.Text;
      // Unchanged, cleared or newly imported image bytes are all written, because `Show` preloaded
      // the stored values into these fields.
      _olePerson.Logo = byteLogoArray;
      _olePerson.Photo = bytePhotoArray;

      // Writes the new field in database:
      OleDbPeople olePeople = new OleDbPeople();

      if (olePeople != null)
      {
        olePeople.OpenDB();

        if (true == olePeople.IsOpened())
        {
          // In new mode a duplicate is not inserted; the user only sees the localized exists
          // message.
          if (_boolNew == true)
          {
            if (false == olePeople.Exist(_olePerson))
            {
              olePeople.Insert(_olePerson);
            }
            else
            {
              MessageBox.Show(
                StringTableHelper.GetString(
                  typeof(WindowAddressBookPerson),
                  "idExistMessage"),
                StringTableHelper.GetString(
                  typeof(WindowAddressBookPerson),
                  "idAdd"),
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            }
          }
          else
            olePeople.Update(_olePerson);

          olePeople.CloseDB();
        }
      }

      // Always closes with a true result, including after the duplicate message or when the
      // database failed to open.
      DialogResult = true;
    }

    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
    }

    private void buttonHelp_Click(object sender, RoutedEventArgs e)
    {
      throw new System.Exception("The method or operation is not implemented.");
    }

    /// <summary>
    /// Display the modal dialog for users to customize person properties.
    /// </summary>
    public void Show()
    {
      // convert the logo byte array into image
      if (_olePerson != null)
      {
        // Copies only non-null images, so fields already set on this window are kept when the
        // record has none.
        if (_olePerson.Logo != null)
          byteLogoArray = _olePerson.Logo;
        if (_olePerson.Photo != null)
          bytePhotoArray = _olePerson.Photo;
      }

      if (byteLogoArray != null)
      {
        BitmapImage image = new BitmapImage();
        image.BeginInit();
        // `OnLoad` makes `EndInit` decode the whole stream at once, so the image no longer needs
        // the `MemoryStream` afterwards.
        image.CacheOption = BitmapCacheOption.OnLoad;
        MemoryStream memoryStream = new MemoryStream(byteLogoArray);
        image.StreamSource = memoryStream;
        image.EndInit();
        ImageBrush ib = new ImageBrush(image);
      }

      if (bytePhotoArray != null)
      {
        BitmapImage image = new BitmapImage();
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        MemoryStream memoryStream = new MemoryStream(bytePhotoArray);
        image.StreamSource = memoryStream;
        image.EndInit();
        ImageBrush ib = new ImageBrush(image);
      }

      // Belong to Program start
      if (Owner == null)
        Owner = Application.Current.MainWindow;

      // Blocks until OK or Cancel sets `DialogResult`; the owner defaults to the main window so
      // the dialog stays on top of it.
      ShowDialog();
    }
  }
}
