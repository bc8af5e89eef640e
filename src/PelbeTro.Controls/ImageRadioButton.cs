namespace PelbeTro.Controls
{
  using System;
  using System.ComponentModel;
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// A radio button that shows an Icon beside its content, as <see cref="ImageButton"/> does for
  /// buttons; the tool and module bars use it.
  /// </summary>
  public class ImageRadioButton : RadioButton
  {
    static ImageRadioButton()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageRadioButton), new FrameworkPropertyMetadata(typeof(ImageRadioButton)));
    }

    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ImageRadioButton), new UIPropertyMetadata(new CornerRadius()));

    public CornerRadius CornerRadius
    {
      get { return (CornerRadius)GetValue(CornerRadiusProperty); }
      set { SetValue(CornerRadiusProperty, value); }
    }

    public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(Object), typeof(ImageRadioButton), new UIPropertyMetadata((Object)null));

    [Bindable(true)]
    public Object Icon
    {
      get { return GetValue(IconProperty); }
      set { SetValue(IconProperty, value); }
    }
  }
}
