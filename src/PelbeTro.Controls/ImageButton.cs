/*
 * Adds an icon, a corner radius and gesture text to a Button as dependency properties, and fills
 * its caption and gesture text from an assigned RoutedUICommand. The static constructor gives the
 * button its own default style key and hooks Command changes. When the Command property of an
 * ImageButton changes, OnCommandChanged copies the command's text and first key gesture into
 * properties that are still null.
 */
namespace PelbeTro.Controls
{
  using System;
  using System.Windows.Controls;
  using System.Windows;
  using System.ComponentModel;
  using System.Windows.Input;
  using System.Globalization;
  using PelbeTro.Controls;

  public class ImageButton : Button
  {
    static ImageButton()
    {
      // The default style is then looked up by the ImageButton type, so its theme template
      // replaces the Button one.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
      // Overriding the Command metadata attaches the change callback only for ImageButton; the
      // default value stays null.
      System.Windows.Controls.Primitives.ButtonBase.CommandProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(null, OnCommandChanged));
    }

    /// <summary>
    /// Content and InputGestureText are filled only while still null, so values set before the
    /// command keep precedence. Only a RoutedUICommand supplies these values.
    /// </summary>
    private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // Clearing the command leaves any previously copied Content and gesture text in place.
      if (e.NewValue != null)
      {
        ImageButton btn = (ImageButton)d;
        RoutedUICommand command = btn.Command as RoutedUICommand;

        if (btn.Content == null && command != null)
        {
          btn.Content = command.Text;
        }

        // Only the first gesture is shown, and only when it is a KeyGesture; its display string follows
        // the current culture.
        if (btn.InputGestureText == null && command != null && command.InputGestures.Count > 0)
        {
          KeyGesture gesture = command.InputGestures[0] as KeyGesture;
          if (gesture != null)
          {
            btn.InputGestureText = gesture.GetDisplayStringForCulture(CultureInfo.CurrentCulture);
          }
        }
      }
    }

    /// <summary>
    /// The default is a CornerRadius with all four radii 0.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ImageButton), new UIPropertyMetadata(new CornerRadius()));


    public CornerRadius CornerRadius
    {
      get { return (CornerRadius)GetValue(CornerRadiusProperty); }
      set { SetValue(CornerRadiusProperty, value); }
    }

    public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(Object), typeof(ImageButton), new UIPropertyMetadata((Object)null));

    [Bindable(true)]
    public Object Icon
    {
      get
      {
        return GetValue(IconProperty);
      }
      set
      {
        SetValue(IconProperty, value);
      }
    }

    public static readonly DependencyProperty InputGestureTextProperty = DependencyProperty.Register("InputGestureText", typeof(string), typeof(ImageButton), new UIPropertyMetadata((string)null));
    [Bindable(true)]
    public string InputGestureText
    {
      get
      {
        return (string)GetValue(InputGestureTextProperty);
      }
      set
      {
        SetValue(InputGestureTextProperty, value);
      }
    }
  }
}
