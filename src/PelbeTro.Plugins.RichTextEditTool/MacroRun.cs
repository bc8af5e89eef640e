using System.Windows.Controls;
using System.Windows.Documents;

namespace PelbeTro.Plugins {
  /// <summary>
  /// Base of the field runs that plug-ins put in a rich text (CddbInline, AddressInline): as
  /// AutoNumInline, edit mode puts the run in a TextBlock inside Content, in the run's place, so the
  /// field is edited as one piece; leaving edit mode puts the run back. UpdateContent rebuilds the text.
  /// </summary>
  public abstract class MacroRun : Run, IMacro {
    private bool _editMode;
    private InlineUIContainer _inlineUIContainer = new InlineUIContainer();

    protected MacroRun() {
    }

    protected MacroRun(TextPointer insertionPosition)
      : base("", insertionPosition) {
    }

    public InlineUIContainer Content {
      get { return _inlineUIContainer; }
    }

    public bool EditMode {
      get { return _editMode; }
      set {
        if (value != _editMode) {
          _editMode = value;
          if (_editMode) {
            Paragraph parent = Parent as Paragraph;
            if (parent != null) {
              parent.Inlines.InsertAfter(this, _inlineUIContainer);
              parent.Inlines.Remove(this);
              _inlineUIContainer.Child = new TextBlock(this);
            }
          } else {
            Paragraph paragraph = _inlineUIContainer.Parent as Paragraph;
            if (paragraph != null) {
              ((TextBlock)_inlineUIContainer.Child).Inlines.Clear();
              _inlineUIContainer.Child = null;
              paragraph.Inlines.InsertAfter(_inlineUIContainer, this);
              paragraph.Inlines.Remove(_inlineUIContainer);
            }
          }
          UpdateContent();
        }
      }
    }

    public abstract void UpdateContent();
  }
}
