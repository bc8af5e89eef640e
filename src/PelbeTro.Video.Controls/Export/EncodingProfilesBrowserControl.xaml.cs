/*
 * Shows the encoding profiles supplied through ContentSource in a list and keeps the bound
 * project's output format selected in it. The project comes in as the DataContext. Each
 * DataContext change moves the OutputFormatChanged subscription from the old project to the new
 * one. After the first Loaded refresh, each such event repeats the refresh. Groups maps group
 * names to ContentGroup objects, whose Enabled flag decides what FilterOut lets through.
 */
using PelbeTro.Video.Controls.Edit;
using PelbeTro.Video.Project;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Video.Controls.Export
{
  /// <summary>
  /// Interaction logic for EncodingProfilesBrowserControl.xaml
  /// </summary>
  public partial class EncodingProfilesBrowserControl : UserControl
  {
    /// <summary>
    /// Has no default value, so it is null until set; if the value is not an IEnumerable, the list
    /// gets no items.
    /// </summary>
    public static readonly DependencyProperty ContentSourceProperty = DependencyProperty.Register("ContentSource", typeof(object), typeof(EncodingProfilesBrowserControl));

    public object ContentSource
    {
      get
      {
        return GetValue(ContentSourceProperty);
      }
      set
      {
        SetValue(ContentSourceProperty, value);
      }
    }

    public static readonly DependencyProperty ThumbnailProperty = DependencyProperty.Register("Thumbnail", typeof(System.Windows.Media.Brush), typeof(EncodingProfilesBrowserControl));

    public System.Windows.Media.Brush Thumbnail
    {
      get
      {
        return (System.Windows.Media.Brush)GetValue(ThumbnailProperty);
      }
      set
      {
        SetValue(ThumbnailProperty, value);
      }
    }

    /// <summary>
    /// RefreshOutputFormat sets this to null when there is no project or the output format is not
    /// an EncodingProfileContentObject.
    /// </summary>
    public static readonly DependencyProperty SelectedProfileProperty = DependencyProperty.Register("SelectedProfile", typeof(PelbeTro.Video.Project.EncodingProfileContentObject), typeof(EncodingProfilesBrowserControl));

    public PelbeTro.Video.Project.EncodingProfileContentObject SelectedProfile
    {
      get
      {
        return (PelbeTro.Video.Project.EncodingProfileContentObject)GetValue(SelectedProfileProperty);
      }
      set
      {
        SetValue(SelectedProfileProperty, value);
      }
    }

    /// <summary>
    /// Keyed by ContentObject.GroupName; FilterOut treats a missing key or a null entry as a
    /// disabled group.
    /// </summary>
    internal Dictionary<string, PelbeTro.Video.Controls.Edit.ContentGroup> _groups = new Dictionary<string, PelbeTro.Video.Controls.Edit.ContentGroup>();

    public Dictionary<string, PelbeTro.Video.Controls.Edit.ContentGroup> Groups 
    { 
      get 
      { 
        return _groups; 
      } 
    }

    public EncodingProfilesBrowserControl()
    {
      InitializeComponent();
      Loaded += new RoutedEventHandler(EncodingProfilesBrowserControl_Loaded);
      DataContextChanged += new DependencyPropertyChangedEventHandler(EncodingProfilesBrowserControl_DataContextChanged);
    }

    /// <summary>
    /// Stays false until the first Loaded refresh, so OutputFormatChanged events raised before then
    /// are ignored.
    /// </summary>
    private bool _loaded = false;

    private void EncodingProfilesBrowserControl_Loaded(object sender, RoutedEventArgs e)
    {
      RefreshOutputFormat();
      _loaded = true;
    }

    private void Project_OutputFormatChanged(object sender, EventArgs e)
    {
      if (_loaded)
        RefreshOutputFormat();
    }

    private void GroupsSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Clears every selection at once. Setting -1 raises this handler again, but the check stops
      // a second reset.
      if (GroupsSelector.SelectedIndex > -1)
        GroupsSelector.SelectedIndex = -1;
    }

    private void EncodingProfilesBrowserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      PelbeTro.Video.Project.Project oldProject = e.OldValue as PelbeTro.Video.Project.Project;
      PelbeTro.Video.Project.Project newProject = e.NewValue as PelbeTro.Video.Project.Project;

      // A replaced project stops refreshing this control. Changing the project does not refresh
      // the list by itself; only Loaded or a later OutputFormatChanged does.
      if (oldProject != null)
      {
        oldProject.OutputFormatChanged -= new EventHandler(Project_OutputFormatChanged);
      }

      if (newProject != null)
      {
        newProject.OutputFormatChanged += new EventHandler(Project_OutputFormatChanged);
      }
    }

    /// <summary>
    /// Lists the profiles of ContentSource and selects the project's output format among them.
    /// </summary>
    private void RefreshOutputFormat()
    {
      PelbeTro.Video.Project.Project project = DataContext as PelbeTro.Video.Project.Project;
      ProfilesList.ItemsSource = ContentSource as System.Collections.IEnumerable;
      SelectedProfile = project != null ? project.OutputFormat as EncodingProfileContentObject : null;
      // The list shows the profile as selected only if ItemsSource contains it; a null value
      // clears the list's selection.
      ProfilesList.SelectedItem = SelectedProfile;
    }

    private bool FilterOut(object obj)
    {
      try
      {
        // A non-ContentObject argument or an unknown group name throws, and the empty catch then
        // turns that into false.
        PelbeTro.Video.Controls.Edit.ContentGroup group = Groups[(obj as ContentObject).GroupName];
        if (group != null)
          return group.Enabled;
      }
      catch (Exception)
      {
      }
      return false;
    }
  }
}
