/*
 * Options panel tied to a shared RasterCodecs: its slider reads and writes the PNG save
 * QualityFactor on that instance directly, and the default handler resets both from a freshly
 * created RasterCodecs.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Markup;
using Leadtools.Codecs;

namespace PelbeTro.Controls.ImageSavingControl
{
    /// <summary>
    /// Interaction logic for PngOptions.xaml
    /// </summary>
    public partial class PngOptions : UserControl, IContainsCodecs
    {
        public RasterCodecs Codecs { get; set; }


        public PngOptions(RasterCodecs codecs)
        {
            InitializeComponent();

            this.Codecs = codecs;
            // Set before ValueChanged is hooked, so loading the current value does not write it
            // back.
            Slider.Value = this.Codecs.Options.Png.Save.QualityFactor;
            
            Slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(Slider_ValueChanged);
        }
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast drops any fraction, so 5.7 becomes 5.
            this.Codecs.Options.Png.Save.QualityFactor = (int)Slider.Value;
        }
        private void OnDefault(object sender, EventArgs e)
        {

            RasterCodecs defaultCodec = new RasterCodecs();
            // restore the default options
            Slider.Value = this.Codecs.Options.Png.Save.QualityFactor =
                defaultCodec.Options.Png.Save.QualityFactor;
        }
    }
}
