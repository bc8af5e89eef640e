using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using PelbeTro.IO;
using PelbeTro.Project;

namespace PelbeTro.Plugins
{
  /// <summary>
  /// Publishes the document's pages as an album to the user's Silverlight Streaming account: the
  /// pages as JPEG photos (in grays when asked), the soundtrack when asked, and album.xml naming the
  /// site, album, contact and files, all in the folder of the application name. The fields show the
  /// plug-in's settings and are written back to them when publishing.
  /// </summary>
  public partial class ExportDialog : Window
  {
    private IDocument _document;
    private SilverlightStreamingPublishPlugin.Settings _settings;

    public ExportDialog(IDocument document, SilverlightStreamingPublishPlugin.Settings settings)
    {
      InitializeComponent();
      _document = document;
      _settings = settings;

      accountID.Text = settings.AccountID;
      accountKey.Password = settings.AccountKey;
      applicationName.Text = settings.ApplicationName;
      siteTitle.Text = settings.SiteTitle;
      albumTitle.Text = settings.AlbumTitle;
      albumDescription.Text = settings.AlbumDescription;
      contactInfo.Text = settings.ContactInfo;
      contactLink.Text = settings.ContactLink;
      quality.Value = settings.Quality;
      grayscale.IsChecked = settings.Grayscale;
      exportSoundtrack.IsChecked = settings.ExportSoundtrack;
      Account_Changed(null, null);
    }

    /// <summary>
    /// Publishing needs the account and the application (folder) name.
    /// </summary>
    private void Account_Changed(object sender, RoutedEventArgs e)
    {
      publish.IsEnabled = accountID.Text.Length > 0 && accountKey.Password.Length > 0 && applicationName.Text.Length > 0;
    }

    private void Publish_Click(object sender, RoutedEventArgs e)
    {
      _settings.AccountID = accountID.Text;
      _settings.AccountKey = accountKey.Password;
      _settings.ApplicationName = applicationName.Text;
      _settings.SiteTitle = siteTitle.Text;
      _settings.AlbumTitle = albumTitle.Text;
      _settings.AlbumDescription = albumDescription.Text;
      _settings.ContactInfo = contactInfo.Text;
      _settings.ContactLink = contactLink.Text;
      _settings.Quality = (int)quality.Value;
      _settings.Grayscale = grayscale.IsChecked == true;
      _settings.ExportSoundtrack = exportSoundtrack.IsChecked == true;

      IsEnabled = false;
      try
      {
        Publish();
      }
      catch (Exception ex)
      {
        // An application name the service cannot take as a folder name, a soundtrack file gone, or
        // an upload that did not reach the service.
        MessageBox.Show(this, ex.Message, Title);
        IsEnabled = true;
        return;
      }
      DialogResult = true;
    }

    private void Publish()
    {
      WebDAVFileSystem fileSystem = new WebDAVFileSystem(_settings.AccountID, _settings.AccountKey, "webdav://");
      string folder = _settings.ApplicationName;
      fileSystem.CreateDirectory(folder);

      List<RenderTargetBitmap> pages = _document.RenderToBitmap();
      List<string> soundtrack = new List<string>();
      if (exportSoundtrack.IsEnabled && _settings.ExportSoundtrack)
      {
        for (int i = 0; i < _document.AudioClipCount; i++)
          soundtrack.Add(_document.GetAudioClip(i).FileName);
      }

      progress.Maximum = pages.Count + soundtrack.Count + 1;
      progress.Value = 0;

      List<string> photos = new List<string>();
      for (int i = 0; i < pages.Count; i++)
      {
        BitmapSource source = pages[i];
        if (_settings.Grayscale)
          source = new FormatConvertedBitmap(source, PixelFormats.Gray8, null, 0);

        JpegBitmapEncoder encoder = new JpegBitmapEncoder();
        encoder.QualityLevel = _settings.Quality;
        encoder.Frames.Add(BitmapFrame.Create(source));
        MemoryStream stream = new MemoryStream();
        encoder.Save(stream);

        string name = "photo" + (i + 1) + ".jpg";
        fileSystem.Put(folder + "/" + name, stream.ToArray());
        photos.Add(name);
        Step();
      }

      List<string> sounds = new List<string>();
      foreach (string file in soundtrack)
      {
        string name = System.IO.Path.GetFileName(file);
        fileSystem.Put(folder + "/" + name, File.ReadAllBytes(file));
        sounds.Add(name);
        Step();
      }

      fileSystem.Put(folder + "/album.xml", AlbumXml(photos, sounds));
      Step();
      // Put reports its own errors and returns either way: the album is published once the service has it.
      if (!fileSystem.Find(folder + "/album.xml"))
        throw new IOException("The album was not published.");
    }

    /// <summary>
    /// The album's description: titles, contact and the published files in order.
    /// </summary>
    private byte[] AlbumXml(List<string> photos, List<string> sounds)
    {
      MemoryStream stream = new MemoryStream();
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.Indent = true;
      settings.Encoding = new UTF8Encoding(false);
      using (XmlWriter writer = XmlWriter.Create(stream, settings))
      {
        writer.WriteStartElement("Album");
        writer.WriteElementString("SiteTitle", _settings.SiteTitle);
        writer.WriteElementString("Title", _settings.AlbumTitle);
        writer.WriteElementString("Description", _settings.AlbumDescription);
        writer.WriteElementString("ContactInfo", _settings.ContactInfo);
        writer.WriteElementString("ContactLink", _settings.ContactLink);
        foreach (string photo in photos)
          writer.WriteElementString("Photo", photo);
        foreach (string sound in sounds)
          writer.WriteElementString("Soundtrack", sound);
        writer.WriteEndElement();
      }
      return stream.ToArray();
    }

    /// <summary>
    /// Moves the progress bar on and lets it draw before the next upload.
    /// </summary>
    private void Step()
    {
      progress.Value++;
      Dispatcher.Invoke(DispatcherPriority.Background, new NoArgumentDelegate(delegate { }));
    }
  }
}
