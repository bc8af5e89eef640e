/*
 * An options panel that keeps a slider, the Quality property and the JPEG save quality factor of a
 * shared RasterCodecs instance in step. The constructor reads the current quality factor from the
 * codecs. A slider change writes the truncated value back to both Quality and the codecs.
 * OnDefault restores the quality factor of a newly created RasterCodecs. Every Quality change
 * raises a bubbling QualityChanged routed event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Leadtools.Codecs;

namespace PelbeTro.Controls.ImageSavingControl
{
    /// <summary>
    /// Interaction logic for Jpeg Options.xaml
    /// </summary>
    public partial class JpegOptions : UserControl, IContainsCodecs
    {
        public RasterCodecs Codecs { get; set; }

        public static readonly DependencyProperty QualityProperty = DependencyProperty.Register("Quality", typeof(int), typeof(JpegOptions),
         new UIPropertyMetadata(((int)(0)), new PropertyChangedCallback(OnQualityChanged)));

        public static readonly RoutedEvent QualityChangedEvent = EventManager.RegisterRoutedEvent("QualityChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<int>), typeof(JpegOptions));
        public event RoutedPropertyChangedEventHandler<int> QualityChanged
        {
            add { AddHandler(QualityChangedEvent, value); }
            remove { RemoveHandler(QualityChangedEvent, value); }
        }
        private static void OnQualityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((JpegOptions)d).OnQualityChanged((int)e.OldValue, (int)e.NewValue);
        }
        protected virtual void OnQualityChanged(int oldValue, int newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<int>(oldValue, newValue, JpegOptions.QualityChangedEvent));
        }
        public int Quality
        {
            get { return (int)GetValue(QualityProperty); }
            set { SetValue(QualityProperty, value); }
        }

        public int Progressive
        {
            get { return _prog; }
            set { _prog = value; }
        }
        int _prog;

        public JpegOptions(RasterCodecs codec)
        {
            InitializeComponent();
            Codecs = codec;
            // The subscription comes before the slider is set. So if the assignment below moves
            // the slider, Slider_ValueChanged also runs and writes the same quality back; Codecs
            // is already assigned by then.
            Slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(Slider_ValueChanged);
            Quality = Codecs.Options.Jpeg.Save.QualityFactor;
            Slider.Value = Quality;
        }
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Casting truncates, so a slider value of 74.9 gives quality 74.
            Quality = (int)Slider.Value;
            Codecs.Options.Jpeg.Save.QualityFactor = Quality;
        }
        private void OnDefault(object sender, EventArgs e)
        {
            RasterCodecs rc = new RasterCodecs();
            Quality = rc.Options.Jpeg.Save.QualityFactor;
            Slider.Value = Quality;
            // Still needed when the slider already held the default value, because then
            // ValueChanged does not fire and the handler never updates the codecs.
            Codecs.Options.Jpeg.Save.QualityFactor = Quality;
        }
    }
}
