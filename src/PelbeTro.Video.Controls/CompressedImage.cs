using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PelbeTro.Video.Controls
{
    /// <summary>
    /// Shows an image kept compressed in a stream (a thumbnail of the media cache: JPEG or PNG
    /// bytes), decoded when Source is set; the picture is stretched uniformly.
    /// </summary>
    public class CompressedImage : Border
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source",
            typeof(Stream), typeof(CompressedImage), new PropertyMetadata(null, OnSourceChanged));

        private readonly Image _image = new Image() { Stretch = Stretch.Uniform };

        public CompressedImage()
        {
            Child = _image;
        }

        public Stream Source
        {
            get { return (Stream)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompressedImage control = (CompressedImage)d;
            Stream stream = e.NewValue as Stream;
            if (stream == null)
            {
                control._image.Source = null;
                return;
            }

            // Decoded from a copy of the bytes, so the shared stream's position is left alone.
            MemoryStream copy = new MemoryStream();
            if (stream is MemoryStream)
            {
                byte[] bytes = (stream as MemoryStream).ToArray();
                copy.Write(bytes, 0, bytes.Length);
            }
            else
            {
                stream.Position = 0;
                stream.CopyTo(copy);
            }
            copy.Position = 0;

            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = copy;
            bitmap.EndInit();
            bitmap.Freeze();
            control._image.Source = bitmap;
        }
    }
}
