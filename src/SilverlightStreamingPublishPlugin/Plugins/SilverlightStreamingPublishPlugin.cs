/*
 * Export plugin that opens a modal dialog for an IDocument and keeps its options in a Settings
 * object. LoadSettings and SaveSettings walk the public instance fields of Settings in the order
 * reflection returns them, reading or writing one element per field, so saved XML reads back only
 * while that field set and order stay the same.
 */
using System;
using System.Reflection;
using System.Windows;
using PelbeTro.Plugin;
using PelbeTro.Project;
using System.Xml;

namespace PelbeTro.Plugins
{
  [ExportPlugin(
      Name = "SLSName", Description = "SLSToolTip",
      Author = "Jane Roe", Version = "1.0.0.0",
      ToolTip = "SLSToolTip", Icon = "SLSIcon")]
  public class SilverlightStreamingPublishPlugin : IExportPlugin
  {
    public bool Export(object o)
    {
      return Export(o, true);
    }

    /// <summary>
    /// Anything other than an IDocument returns false without a dialog; otherwise the result is
    /// whether the dialog closed with true.
    /// </summary>
    public bool Export(object o, bool showUI)
    {
      IDocument doc = o as IDocument;
      if (doc != null)
      {
        ExportDialog dialog = new ExportDialog(doc, _settings);
        dialog.Owner = Application.Current.MainWindow;
        dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

        dialog.exportSoundtrack.IsEnabled = doc.AudioClipCount > 0;
                        
        dialog.ShowInTaskbar = false;
        if (dialog.ShowDialog().Value)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Each element is parsed by field type: int and bool through Parse, which throws on malformed
    /// text, strings as they are; a field of any other type receives null.
    /// </summary>
    public void LoadSettings(XmlReader reader)
    {
      reader.ReadStartElement("Configuration");
      foreach (FieldInfo info in _settings.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
      {
        string val = reader.ReadElementString(info.Name);
        object t = null;
        if (info.FieldType == typeof(int))
          t = int.Parse(val);
        else if (info.FieldType == typeof(bool))
          t = bool.Parse(val);
        else if (info.FieldType == typeof(string))
          t = val;
        info.SetValue(_settings, t);
      }
      reader.ReadEndElement();
    }

    public void SaveSettings(XmlWriter writer)
    {
      writer.WriteStartElement("Configuration");
      foreach (FieldInfo info in _settings.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
      {
        writer.WriteElementString(info.Name, info.GetValue(_settings).ToString());
      }
      writer.WriteEndElement();
    }

    /// <summary>
    /// The same instance is passed to ExportDialog, so edits made there are what SaveSettings
    /// writes; these defaults hold until LoadSettings runs.
    /// </summary>
    public Settings _settings = new Settings();

    public class Settings
    {
      public bool Grayscale = false;
      public string AccountID = "";
      public string AccountKey = "";
      public string ApplicationName = "";
      public string SiteTitle = "";
      public string AlbumTitle = "";
      public string AlbumDescription = "";
      public string ContactInfo = "";
      public string ContactLink = "";
      public bool ExportSoundtrack = true;
      public int Quality = 90;
    }
  }
}
