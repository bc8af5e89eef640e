/*
 * Surrounds a 4-byte-per-pixel image with a solid, fully opaque frame and hands back a larger
 * buffer. The byte-array Apply reads thickness and color once on the UI dispatcher. It then fills
 * the new buffer strictly in row order: top frame rows, then each source row flanked by frame
 * pixels, then bottom frame rows.
 */
using System.Windows;
using System.Windows.Media;
using PelbeTro.Plugin;
using System;

namespace PelbeTro.Plugins.BitmapEffects
{
    [BitmapEffect(Name = "name_addBorder", Category = "cat_artistic", Author = "Hugo Martin", Version = "1.1.1.0", Description = "desc_addBorder")]
    public class AddBorder : BitmapEffectPlugin
    {
        #region Dependency Properties

        /// <summary>
        /// Frame thickness added to every side; the registered default is 1, and the editor is
        /// bounded to 1 through 100.
        /// </summary>
        [Argument(Name = "argname_width", Description = "argdesc_width", ControlType = "NumericUpDown", DefaultWidth = 32, Minimum = 1, Maximum = 100)]
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(int), typeof(AddBorder),
            new UIPropertyMetadata(1, new PropertyChangedCallback(AddBorder.OnPropertyChanged)));

        /// <summary>
        /// Frame color; its alpha is ignored, since every frame pixel is written with alpha 255.
        /// </summary>
        [Argument(Name = "argname_color", ControlType = "ColorBox")]
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(AddBorder),
            new UIPropertyMetadata(Colors.Black, new PropertyChangedCallback(AddBorder.OnPropertyChanged)));

        #endregion

        #region Properties

        public int Width
        {
            get { return (int)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        #endregion

        #region BitmapEffectPlugin Members

        /// <summary>
        /// Width and height each grow by twice the thickness, and pixels is replaced by a new
        /// array, so callers must read back all three. A 10 by 5 image with thickness 2 becomes 14
        /// by 9, or 504 bytes.
        /// </summary>
        public override void Apply(ref int width, ref int height, ref byte[] pixels)
        {
            int size = 1;
            Color color = Colors.Black;

            // Copies both settings into locals on the dispatcher thread so the loops below never
            // read the dependency properties from a worker thread.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (NoArgumentDelegate)delegate
            {
                size =Width;
                color = Color;
            });

            
            // Saves the original array and size before the ref parameters are overwritten.
            int inputWidth = width;
            int inputHeigth = height;
            byte[] input = pixels;
            width = width + size * 2;
            height = height + size * 2;
            pixels = new byte[width * height * 4];
            // i is the write position in the new buffer and j the read position in the old one,
            // one byte per channel in Blue, Green, Red, Alpha order; together the loops write
            // exactly the new buffer's length.
            int i = 0, j = 0;
            //1st rows
            for (int n = 0; n < size; n++)
            {
                for (int p = 0; p < width; p++)
                {
                    pixels[i++] = color.B;
                    pixels[i++] = color.G;
                    pixels[i++] = color.R;
                    pixels[i++] = 255;
                }
            }

            //Colums
            for (int n = 0; n < inputHeigth; n++)
            {
                for (int p = 0; p < size; p++)
                {
                    pixels[i++] = color.B;
                    pixels[i++] = color.G;
                    pixels[i++] = color.R;
                    pixels[i++] = 255;
                }

                for (int p = 0; p < inputWidth; p++)
                {
                    pixels[i++] = input[j++];
                    pixels[i++] = input[j++];
                    pixels[i++] = input[j++];
                    pixels[i++] = input[j++];
                }

                for (int p = 0; p < size; p++)
                {
                    pixels[i++] = color.B;
                    pixels[i++] = color.G;
                    pixels[i++] = color.R;
                    pixels[i++] = 255;
                }
            }
           //Rows
           for (int n = 0; n < size; n++)
            {
                for (int p = 0; p < width; p++)
                {
                    pixels[i++] = color.B;
                    pixels[i++] = color.G;
                    pixels[i++] = color.R;
                    pixels[i++] = 255;
                }
            }
        }

        /// <summary>
        /// Always throws because a pointer cannot be resized; the byte-array override above never
        /// calls it.
        /// </summary>
        public override void Apply(int width, int height, IntPtr ptr)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
