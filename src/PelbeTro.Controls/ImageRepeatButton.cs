/*
 * Extends RepeatButton with CornerRadius, Icon and InputGestureText properties for its style to
 * use. The static constructor registers them and points the default style key at this type. It
 * also overrides Command metadata, so assigning a RoutedUICommand fills Content from the command's
 * Text and InputGestureText from its first key gesture. Values that are already set are left
 * alone.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PelbeTro.Controls
{
    public class ImageRepeatButton : RepeatButton
    {
        public static readonly DependencyProperty CornerRadiusProperty;
        public static readonly DependencyProperty IconProperty;
        public static readonly DependencyProperty InputGestureTextProperty;

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius) this.GetValue(ImageRepeatButton.CornerRadiusProperty); }
            set { this.SetValue(ImageRepeatButton.CornerRadiusProperty, value); }
        }

        #region Icon

        [Bindable(true)]
        public Object Icon
        {
            get { return GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        #endregion //Icon

        #region InputGestureText

        [Bindable(true)]
        public String InputGestureText
        {
            get { return (String) GetValue(InputGestureTextProperty); }
            set { SetValue(InputGestureTextProperty, value); }
        }

        #endregion //InputGestureText

        static ImageRepeatButton()
        {
            // The default radius is zero on every corner, giving square corners.
            ImageRepeatButton.CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof (CornerRadius),
                                                                                typeof (ImageRepeatButton),
                                                                                new UIPropertyMetadata(
                                                                                    new CornerRadius(default (Double))));
            ImageRepeatButton.IconProperty = DependencyProperty.Register("Icon", typeof(Object), typeof(ImageRepeatButton), new UIPropertyMetadata((Object)null));
			ImageRepeatButton.InputGestureTextProperty = DependencyProperty.Register("InputGestureText", typeof(String), typeof(ImageRepeatButton), new UIPropertyMetadata((Object)null));

			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageRepeatButton), new FrameworkPropertyMetadata(typeof(ImageRepeatButton)));

			// Adds a change callback to the inherited Command property for this type, keeping null
			// as the default.
			ButtonBase.CommandProperty.OverrideMetadata(typeof(ImageRepeatButton), new FrameworkPropertyMetadata(null, OnCommandChanged));
        }

		/// <summary>
		/// Fills only values that are still null, so Content or gesture text set before the command
		/// is kept. Commands that are not a RoutedUICommand fill nothing, and a later command does
		/// not replace text filled from an earlier one.
		/// </summary>
		private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue is RoutedUICommand)
			{
				var item = (ImageRepeatButton)d;

				if (item.Content == null)
					item.Content = ((RoutedUICommand)item.Command).Text;

                // Only the first input gesture is used, and only when it is a KeyGesture; its
                // display string follows the current UI culture.
                if (item.InputGestureText == null && ((RoutedUICommand)item.Command).InputGestures.Count > 0
                    && ((RoutedUICommand)item.Command).InputGestures[0] is KeyGesture)
                    item.InputGestureText = ((KeyGesture)((RoutedUICommand)item.Command).InputGestures[0]).GetDisplayStringForCulture(System.Globalization.CultureInfo.CurrentUICulture);
			}
		}
    }
}
