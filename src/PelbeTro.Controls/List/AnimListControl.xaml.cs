/*
 * Shows one element at a time in a center slot and animates to a new one when Category or Position
 * changes. The setter stores the new index, LoadElement gets the element from the
 * LoadUIElementEventHandler subscribers, or else a fallback text, and the setter puts it into a
 * side slot chosen by the direction of change. A storyboard then plays, and AnimationCompleted
 * moves the element to the center. A single flag blocks further changes until then.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PelbeTro.Controls.List {
  public partial class AnimListControl {
    public AnimListControl() {
      InitializeComponent();
      Loaded += AnimListControl_Loaded;
    }

    private void AnimListControl_Loaded(object sender, RoutedEventArgs e) {
      LoadElement();
    }
    #region NotifyAccessor properties
    public int Category {
      get { return _cat; }
      set {
        // Changes that arrive during an animation are dropped, not queued.
        if (!_animating && _cat != value) {
          _animating = true;
          var up = _cat > value;
          _cat = value;
          // Changing the category resets the position to 0.
          _pos = 0;
          if (LoadElement()) {
            if (up)
              eltTop.Child = _curentElement;
            else
              eltBottom.Child = _curentElement;
            BeginStoryboard((up ? Resources["storyBoardUp"] : Resources["storyBoardDown"]) as Storyboard);
          }
        }
      }
    }


    public int Position {
      get { return _pos; }
      set {
        if (!_animating && _pos != value) {
          _animating = true;
          var up = _pos > value;
          _pos = value;
          if (LoadElement()) {
            if (up)
              eltLeft.Child = _curentElement;
            else
              eltRight.Child = _curentElement;
            BeginStoryboard((up ? Resources["storyBoardLeft"] : Resources["storyBoardRight"]) as Storyboard);
          }
        }
      }
    }

    public bool LoadElement() {
      // An element still waiting in a side slot is detached from its Border before it is replaced.
      if (_curentElement != null) {
        var p = VisualTreeHelper.GetParent(_curentElement) as Border;
        if (p != null)
          p.Child = null;
        _curentElement = null;
      }
      if (_loadUIElement != null)
        _curentElement = _loadUIElement(this);
      if (_curentElement == null)
        _curentElement = new TextBlock { TextAlignment = TextAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Text = "Category " + _cat + "\nPosition " + _pos };
      // On first load the center is empty, so the element goes straight there without animation
      // and nothing is left pending.
      if (eltCenter.Child == null) {
        eltCenter.Child = _curentElement;
        _curentElement = null;
      }
      return true;
    }
    #endregion
    private void AnimationCompleted(object sender, System.EventArgs args) {
      if (_curentElement != null) {
        var p = VisualTreeHelper.GetParent(_curentElement) as Border;
        if (p != null)
          p.Child = null;
        eltCenter.Child = _curentElement;
        _curentElement = null;
      }
      // Clearing the flag here lets the next Category or Position change through.
      _animating = false;
    }

    private LoadUIElementEvent _loadUIElement;
    public event LoadUIElementEvent LoadUIElementEventHandler {
      add { _loadUIElement += value; }
      remove { _loadUIElement -= value; }
    }
    // List attributes
    private UIElement _curentElement;
    private int _cat;
    private int _pos;
    private bool _animating;
  }
}
