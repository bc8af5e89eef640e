/*
 * Keeps a checkbox and the interlaced GIF save option of a caller-supplied RasterCodecs in step:
 * the option is read at construction, written from the box's state in the handler, and reset to a
 * fresh instance's default value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Leadtools.Codecs;
using Color = System.Windows.Media.Color;

namespace PelbeTro.Controls.ImageSavingControl
{
    public partial class GifOptions : UserControl, IContainsCodecs
    {
        /// <summary>
        /// Options are changed through this shared instance, so every change here reaches the
        /// caller's codecs.
        /// </summary>
        public RasterCodecs Codecs { get; set; }

        public GifOptions(RasterCodecs codec)
        {
            InitializeComponent();
            Codecs = codec;

            CheckInter.IsChecked = Codecs.Options.Gif.Save.Interlaced;
        }

        private void CheckInter_Checked(object sender, RoutedEventArgs e)
        {
            Codecs.Options.Gif.Save.Interlaced = CheckInter.IsChecked.Value;
        }

        private void OnDefault(object sender, System.EventArgs e)
        {
             // This new instance is used only to read the default interlaced value.
             var c = new RasterCodecs();

            Codecs.Options.Gif.Save.Interlaced = c.Options.Gif.Save.Interlaced;
            
            // Refreshes the checkbox so the display matches the restored option.
            CheckInter.IsChecked = Codecs.Options.Gif.Save.Interlaced;
        }
    }
}
