/*
 * Button exposing three ImageSource dependency properties, ImageSource, ImageSourceOver and
 * ImageSourceOn, for its XAML to bind images to; the code adds nothing beyond registering them,
 * wrapping them in CLR properties and loading the markup.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Interaction logic for ImageStateButton.xaml
    /// </summary>
    public partial class ImageStateButton : Button
    {
        /// <summary>
        /// Registered without metadata, so each defaults to null and a change triggers no callback
        /// or layout invalidation of its own.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageStateButton));

        public static readonly DependencyProperty ImageSourceOverProperty =
            DependencyProperty.Register("ImageSourceOver", typeof(ImageSource), typeof(ImageStateButton));

        public static readonly DependencyProperty ImageSourceOnProperty =
            DependencyProperty.Register("ImageSourceOn", typeof(ImageSource), typeof(ImageStateButton));

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public ImageSource ImageSourceOver
        {
            get { return (ImageSource)GetValue(ImageSourceOverProperty); }
            set { SetValue(ImageSourceOverProperty, value); }
        }

        public ImageSource ImageSourceOn
        {
            get { return (ImageSource)GetValue(ImageSourceOnProperty); }
            set { SetValue(ImageSourceOnProperty, value); }
        }

        public ImageStateButton()
        {
            this.InitializeComponent();
        }
    }
}
