/*
 * Provides an in-place editor for a selected RichText element. The tool hosts its own
 * RichTextControl over that element and swaps it in while editing. On activation it copies the
 * source document into the editor through a XAML round trip, hides the source box and any text
 * effect, and switches IMacro elements in the copy into edit mode. Deactivation reverses those
 * steps and copies the edited document back. Toolbar extras come from plugin DLLs, loaded once
 * Loaded fires, and the editor is the tool's single visual and logical child.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;

using PelbeTro.Controls;
using PelbeTro.Design;
using PelbeTro.Plugin;
using PelbeTro.Project.Design.Entities;

#endregion

namespace PelbeTro.Plugins {
  /// <summary>
  /// Marker attribute passed to PluginStore.FindPlugins to pick out text-control plugins; it adds
  /// no members.
  /// </summary>
  public class TextControlAttribute : PluginAttribute {
  }

  [EditPlugin(Name = "richTextEditToolName", Author = "Sam Example",
    Category = "richTextEdit", Version = "1.1.3.0", ToolTip = "richTextEditToolToolTip", ZIndex = 5)]
  public class RichTextEditTool : EditTool {
    /// <summary>
    /// True only when a scene with an active container exists and exactly one item is selected, and
    /// that item is a RichText; two selections, or one item of another type, give false.
    /// </summary>
    public static bool CanExecute() {
      return Design.Scene.Current != null && Design.Scene.Current.ActiveContainer != null &&
          Design.Scene.Current.SelectedItems.Count == 1 &&
          Design.Scene.Current.SelectedItems[0] as RichText != null;
    }

    /// <summary>
    /// Sizes the editor box to the adorned element minus the source box's margins: a 200-wide
    /// element with left and right margins of 5 gives a 190-wide box. The tool stays hidden until
    /// OnActivate, and adding the control as both logical and visual child pairs with the overrides
    /// below.
    /// </summary>
    public RichTextEditTool(UIElement adornedElement)
      : base(adornedElement) {
      var adornedElement1 = AdornedElement as FrameworkElement;
      Visibility = Visibility.Hidden;
      RichTextControl = new RichTextControl();
      RichTextControl.RichTextBox.Width = adornedElement1.Width -
                                          (SourceRichTextBox.Margin.Left + SourceRichTextBox.Margin.Right);
      RichTextControl.RichTextBox.Height = adornedElement1.Height -
                                           (SourceRichTextBox.Margin.Top + SourceRichTextBox.Margin.Bottom);
      RichTextControl.RichTextBox.FontFamily = SourceRichTextBox.FontFamily;
      RichTextControl.RichTextBox.FontSize = SourceRichTextBox.FontSize;
      RichTextControl.RichTextBox.SpellCheck.IsEnabled = false;
      AddLogicalChild(RichTextControl);
      AddVisualChild(RichTextControl);
      RichTextControl.RichTextBox.Focus();
      Loaded += (RichTextEditTool_Loaded);
    }

    private void RichTextEditTool_Loaded(object sender, RoutedEventArgs e) {
      LoadPlugins();
    }

    /// <summary>
    /// Searches a Plugins folder under the process's current directory for *.dll types implementing
    /// ITextControlPlugin and marked with TextControlAttribute. Only types with a constructor
    /// taking a RichTextBox are used; each gets the editor's box, and its control is appended to
    /// the toolbar after a separator.
    /// </summary>
    private void LoadPlugins() {
      PluginCollection plugins = PluginStore.FindPlugins(typeof(ITextControlPlugin), typeof(TextControlAttribute),
                                                         System.IO.Path.Combine(Environment.CurrentDirectory, "Plugins"),
                                                         "*.dll");
      foreach (KeyValuePair<Type, object[]> plugin in plugins) {
        Type type = plugin.Key;
        ConstructorInfo constructor = type.GetConstructor(new[] {typeof(RichTextBox)});
        if (constructor != null) {
          var control = constructor.Invoke(new object[] {RichTextControl.RichTextBox}) as ITextControlPlugin;
          RichTextControl.ToolBar.Items.Add(new Separator());
          RichTextControl.ToolBar.Items.Add(control.GetControl());

        }
      }
    }

    /// <summary>
    /// Serializes the source FlowDocument to XAML and loads a new FlowDocument from it, so the
    /// target receives a separate copy of the document rather than the source's own object.
    /// </summary>
    protected virtual void CopyDocument(RichTextBox source, RichTextBox target, bool saveAndValidate) {
      string xaml = XamlWriter.Save(source.Document);
      var xmlDoc = new XmlDocument();
      xmlDoc.LoadXml(xaml);
      var stringReader = new StringReader(xmlDoc.OuterXml);
      using (XmlReader xmlReader = XmlReader.Create(stringReader)) {
        target.Document = XamlReader.Load(xmlReader) as FlowDocument;
      }
    }

    /// <summary>
    /// Any left click on the tool clears the active tool; the event is not passed on to the base
    /// handler.
    /// </summary>
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
      ToolManager.Current.ActiveTool = null;
    }

    /// <summary>
    /// Walks the document recursively. IMacro elements get the flag, and a TextBlock inside an
    /// InlineUIContainer is entered through its first inline. Paragraph inlines are visited one by
    /// one, each block recurses to its next sibling, and list items recurse into their blocks. A
    /// null element matches no check and ends that branch.
    /// </summary>
    private void UpdateEditMode(TextElement textElement, bool editMode) {
      if (textElement is IMacro) {
        (textElement as IMacro).EditMode = editMode;
      }
      if (textElement is InlineUIContainer && (textElement as InlineUIContainer).Child is TextBlock) {
        UpdateEditMode(((textElement as InlineUIContainer).Child as TextBlock).Inlines.FirstInline, editMode);
      }
      if (textElement is Paragraph) {
        Inline next;
        Inline inline = (textElement as Paragraph).Inlines.FirstInline;
        while (inline != null) {
          next = inline.NextInline;
          UpdateEditMode(inline, editMode);
          inline = next;
        }
      }
      // Siblings are reached by recursion, so call depth grows by one for each following block.
      if (textElement is Block && (textElement as Block).NextBlock != null) {
        UpdateEditMode((textElement as Block).NextBlock, editMode);
      }
      if (textElement is List) {
        foreach (ListItem item in (textElement as List).ListItems) {
          foreach (Block block in item.Blocks) {
            UpdateEditMode(block, editMode);
          }
        }
      }
    }

    /// <summary>
    /// The document is copied before edit mode is set, so the macro flags land on the editor's copy
    /// and not on the source; SelectAll then selects the whole copied text.
    /// </summary>
    public override bool OnActivate() {
      if ((AdornedElement as RichText).TextEffect != null) {
        ((AdornedElement as RichText).TextEffect as FrameworkElement).Visibility = Visibility.Hidden;
      }
      CopyDocument(SourceRichTextBox, RichTextControl.RichTextBox, false);
      Visibility = Visibility.Visible;
      SourceRichTextBox.Visibility = Visibility.Hidden;
      RichTextControl.RichTextBox.Focus();
      UpdateEditMode(RichTextControl.RichTextBox.Document.Blocks.FirstBlock, true);
      RichTextControl.RichTextBox.SelectAll();
      return base.OnActivate();
    }


    /// <summary>
    /// Edit mode is cleared before copying back, so the source receives macros in normal mode; the
    /// text effect is refreshed from the updated element before it is shown again.
    /// </summary>
    public override void OnDeactivate() {
      UpdateEditMode(RichTextControl.RichTextBox.Document.Blocks.FirstBlock, false);
      CopyDocument(RichTextControl.RichTextBox, SourceRichTextBox, true);
      Visibility = Visibility.Hidden;
      SourceRichTextBox.Visibility = Visibility.Visible;
      AdornedElement.InvalidateVisual();
      if ((AdornedElement as RichText).TextEffect != null) {
        (AdornedElement as RichText).TextEffect.Update();
        ((AdornedElement as RichText).TextEffect as FrameworkElement).Visibility = Visibility.Visible;
      }
      base.OnDeactivate();
    }

    public RichTextControl RichTextControl {
      get;
      private set;
    }

    /// <summary>
    /// Read through AdornedElement on each access, treating the element as a RichText.
    /// </summary>
    public RichTextBox SourceRichTextBox {
      get { return (AdornedElement as RichText).RichTextBox; }
    }

    #region Override

    /// <summary>
    /// Exactly one visual child, the editor: index 0 returns it and any other index returns null.
    /// </summary>
    protected override int VisualChildrenCount {
      get { return 1; }
    }

    protected override Visual GetVisualChild(int index) {
      switch (index) {
        case 0: {
            return RichTextControl;
          }
      }
      return null;
    }

    protected override IEnumerator LogicalChildren {
      get {
        var list = new ArrayList();
        list.Add(RichTextControl);
        return list.GetEnumerator();
      }
    }

    protected override Size MeasureOverride(Size constraint) {
      // Measured with unlimited space, so the tool's desired size is the editor's own, whatever
      // the constraint.
      RichTextControl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
      return RichTextControl.DesiredSize;
    }

    protected override Size ArrangeOverride(Size finalSize) {
      RichTextControl.Arrange(new Rect(finalSize));
      // With scale 2 and a 300-wide box, the toolbar's MaxWidth becomes 150, or MinWidth if that
      // is larger. The transform then draws it at double size, back to 300 on screen, and shifts
      // it up by 10.
      double scale = GetScale();
      RichTextControl.ToolBar.MaxWidth = System.Math.Max(RichTextControl.ToolBar.MinWidth,
                                                  RichTextControl.RichTextBox.Width / scale);
      var transform = new Matrix();
      transform.Scale(scale, scale);
      transform.Translate(0, -5 * scale);
      RichTextControl.ToolBar.RenderTransform = new MatrixTransform(transform);
      return finalSize;
    }

    #endregion
  }

  /// <summary>
  /// Implemented by text elements whose EditMode flag UpdateEditMode sets while the editor is
  /// active.
  /// </summary>
  public interface IMacro {
    bool EditMode { get; set; }

    void UpdateContent();
  }

  /// <summary>
  /// Contract for toolbar plugins: LoadPlugins builds each one with the editor's RichTextBox and
  /// adds the element from GetControl to the toolbar.
  /// </summary>
  public interface ITextControlPlugin : IPlugin {
    UIElement GetControl();
  }
}
