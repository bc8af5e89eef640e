/*
 * A Slider that adds a CornerRadius dependency property for its theme style to use, and makes that
 * style its default.
 */
namespace PelbeTro.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Effects;
    using PelbeTro.Utilities;

    public class ImageSlider : Slider
    {
        #region Constructors

        /// <summary>
        /// new CornerRadius() is zero on every corner, so corners stay square unless a style or
        /// caller sets a value.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ImageSlider),
                new UIPropertyMetadata(new CornerRadius()));

        /// <summary>
        /// Overriding the default style key makes WPF apply the style keyed by ImageSlider instead
        /// of the Slider style.
        /// </summary>
        static ImageSlider()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageSlider),
                new FrameworkPropertyMetadata(typeof(ImageSlider)));
        }

        #endregion

        #region Properties

        // WINF - corner radius for track
        /// <summary>
        /// Gets or sets the corner radius.
        /// </summary>
        /// <value>The corner radius.</value>
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        #endregion
    }
}
