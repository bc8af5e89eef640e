/*
 * A dialog that lets the user edit format-specific save options on a copy of a RasterCodecs
 * object. Each change of RasterImageFormat rebuilds the option panel: SetOptionControl copies
 * selected save settings from Codecs into a new RasterCodecs and hosts a Jpeg, Gif or Png options
 * control on it, or nothing. OK reads the edited copy back into Codecs when the hosted control
 * implements IContainsCodecs, then closes with DialogResult true. Cancel closes with false and
 * leaves Codecs as it was. Codecs must be set before RasterImageFormat changes, because the copy
 * reads from it. A static list of formats, filled once, lets callers ask
 * IsSupportedAndNeedsOptions before opening the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PelbeTro.Controls.ImageSavingControl;
using Leadtools.Codecs;
using Leadtools;

namespace PelbeTro.Controls.Dialogs
{
    /// <summary>
    /// Interaction logic for ImageSavingWindow.xaml
    /// </summary>
    public partial class ImageSavingWindow : Window
    {
        /// <summary>
        /// Shared by all windows. The static constructor fills it, and the setter replaces the list
        /// for every later IsSupportedAndNeedsOptions call.
        /// </summary>
        private static List<RasterImageFormat> _SupportedFormatsWithOptions = new List<RasterImageFormat>();

        /// <summary>
        /// Gets/Sets the SupportedFormatsWithOptions
        /// </summary>
        public static List<RasterImageFormat> SupportedFormatsWithOptions
        {
            get { return _SupportedFormatsWithOptions; }
            set { _SupportedFormatsWithOptions = value; }
        }


        /// <summary>
        /// Set this to choose the format; each new value replaces the options control and raises
        /// RasterImageFormatChanged.
        /// </summary>
        public RasterImageFormat RasterImageFormat
        {
            get { return (RasterImageFormat)GetValue(RasterImageFormatProperty); }
            set { SetValue(RasterImageFormatProperty, value); }
        }

        /// <summary>
        /// Defaults to Unknown, so the change callback and the option rebuild first run when
        /// another format is assigned; assigning the value it already holds raises nothing.
        /// </summary>
        public static readonly DependencyProperty RasterImageFormatProperty =
            DependencyProperty.Register("RasterImageFormat", typeof(RasterImageFormat), typeof(ImageSavingWindow),
            new UIPropertyMetadata(RasterImageFormat.Unknown, OnRasterImageFormatChanged));

        public event RoutedPropertyChangedEventHandler<RasterImageFormat> RasterImageFormatChanged
        {
            add { AddHandler(RasterImageFormatChangedEvent, value); }
            remove { RemoveHandler(RasterImageFormatChangedEvent, value); }
        }

        public static readonly RoutedEvent RasterImageFormatChangedEvent =
            EventManager.RegisterRoutedEvent("RasterImageFormatChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<RasterImageFormat>), typeof(ImageSavingWindow));

        private static void OnRasterImageFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ImageSavingWindow)d).OnRasterImageFormatChanged((RasterImageFormat)e.OldValue, (RasterImageFormat)e.NewValue);
        }
        /// <summary>
        /// Occurs when the RasterImageFormat property value changes
        /// </summary>
        /// <param name="oldValue">Old value of the RasterImageFormat property.</param>
        /// <param name="newValue">New value of the RasterImageFormat property.</param>
        protected virtual void OnRasterImageFormatChanged(RasterImageFormat oldValue, RasterImageFormat newValue)
        {
            // Rebuilds the panel before raising the routed event, so handlers already see the
            // options control for the new format.
            SetOptionControl();
            RaiseEvent(new RoutedPropertyChangedEventArgs<RasterImageFormat>(oldValue, newValue, RasterImageFormatChangedEvent));
        }


        /// <summary>
        /// The settings source the dialog copies from and, after OK with an IContainsCodecs panel,
        /// the edited result that callers read back.
        /// </summary>
        public RasterCodecs Codecs
        {
            get { return (RasterCodecs)GetValue(CodecsProperty); }
            set { SetValue(CodecsProperty, value); }
        }

        public static readonly DependencyProperty CodecsProperty =
            DependencyProperty.Register("Codecs", typeof(RasterCodecs), typeof(ImageSavingWindow),
            new FrameworkPropertyMetadata((RasterCodecs)null, FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(OnCodecsChanged)));

        public event RoutedPropertyChangedEventHandler<RasterCodecs> CodecsChanged
        {
            add { AddHandler(CodecsChangedEvent, value); }
            remove { RemoveHandler(CodecsChangedEvent, value); }
        }

        public static readonly RoutedEvent CodecsChangedEvent =
            EventManager.RegisterRoutedEvent("CodecsChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<RasterCodecs>), typeof(ImageSavingWindow));

        private static void OnCodecsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ImageSavingWindow)d).OnCodecsChanged((RasterCodecs)e.OldValue, (RasterCodecs)e.NewValue);
        }
        /// <summary>
        /// Occurs when the Codecs property value changes
        /// </summary>
        /// <param name="oldValue">Old value of the Codecs property.</param>
        /// <param name="newValue">New value of the Codecs property.</param>
        protected virtual void OnCodecsChanged(RasterCodecs oldValue, RasterCodecs newValue)
        {
            // _needUpdate is false while OKBUTTON_Click writes the edited codecs back, so that
            // assignment does not rebuild and replace the options control being read.
            if (Codecs != newValue && _needUpdate)
                SetOptionControl();
            RaiseEvent(new RoutedPropertyChangedEventArgs<RasterCodecs>(oldValue, newValue, CodecsChangedEvent));
        }

        /// <summary>
        /// Runs once before first use of the class; Clear makes the list hold exactly these eight
        /// formats.
        /// </summary>
        static ImageSavingWindow()
        {

            SupportedFormatsWithOptions.Clear();
            SupportedFormatsWithOptions.Add(RasterImageFormat.Cmp);
            SupportedFormatsWithOptions.Add(RasterImageFormat.Exif);
            SupportedFormatsWithOptions.Add(RasterImageFormat.ExifJpeg422);
            SupportedFormatsWithOptions.Add(RasterImageFormat.ExifJpeg411);
            SupportedFormatsWithOptions.Add(RasterImageFormat.Gif);
            SupportedFormatsWithOptions.Add(RasterImageFormat.Jpeg);
            SupportedFormatsWithOptions.Add(RasterImageFormat.Jpeg411);
            SupportedFormatsWithOptions.Add(RasterImageFormat.Png);
        }

        /// <summary>
        /// Checks if the passed format is supported and needs further options
        /// </summary>
        /// <param name="format">format to check</param>
        /// <returns>True if the format has options</returns>
        public static bool IsSupportedAndNeedsOptions(RasterImageFormat format)
        {
            // A linear List lookup. For example, with the list as filled by the static
            // constructor, Png returns true and Bmp returns false.
            return SupportedFormatsWithOptions.Contains(format);
        }

        private bool _needUpdate = true;
        public ImageSavingWindow()
        {
            InitializeComponent();

            // Click handlers are attached here in code, after InitializeComponent has created the
            // named buttons.
            OKBUTTON.Click += new RoutedEventHandler(OKBUTTON_Click);
            CANCELBUTTON.Click += new RoutedEventHandler(CANCELBUTTON_Click);
        }

        void CANCELBUTTON_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult needs the window to have been opened with ShowDialog; the value
            // becomes ShowDialog's return.
            DialogResult = false;
            this.Close();
        }

        void OKBUTTON_Click(object sender, RoutedEventArgs e)
        {
            // Cleared around the write-back and restored afterwards, so a reused window rebuilds
            // normally on later Codecs changes.
            _needUpdate = false;

            // Only option controls implementing IContainsCodecs hand back settings; formats with
            // no panel, where Child is null, leave Codecs unchanged.
            if (BORDER_OPTIONS.Child is IContainsCodecs)
                    this.Codecs = (BORDER_OPTIONS.Child as IContainsCodecs).Codecs;

            _needUpdate = true;
            // DialogResult is set after Codecs is written, so by the time ShowDialog returns true
            // the edited settings are already in place.
            DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Window_MouseLeftButtonDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Lets the window be moved by dragging anywhere on it with the left button held.
            DragMove();
        }

        /// <summary>
        /// Clone the IRasterCodecs class because we might add new reference after that is not sotred in the codecs 
        /// if we pass the actual one, and we do not want that
        /// </summary>
        /// <returns>cloned Codecs</returns>
        private RasterCodecs CloneCodecs()
        {
            // Copies only Tiff tile size, Jpeg quality and passes, Gif interlacing and Png
            // quality; every other option of the new RasterCodecs keeps its default. Codecs must
            // be non-null here. Edits made on the copy do not reach Codecs until OK writes the
            // copy back.
            RasterCodecs res = new RasterCodecs()
            {
                Options = {
                    Tiff = {
                        Save = {
                            TileHeight =Codecs.Options.Tiff.Save.TileHeight,
                            TileWidth =Codecs.Options.Tiff.Save.TileWidth,
                            UseTileSize =Codecs.Options.Tiff.Save.UseTileSize,
                        }
                    },
                    Jpeg = {
                        Save = {
                            QualityFactor = Codecs.Options.Jpeg.Save.QualityFactor,
                            Passes = Codecs.Options.Jpeg.Save.Passes
                        }
                    },
                    Gif = {
                        Save = {
                            Interlaced = Codecs.Options.Gif.Save.Interlaced
                        }
                    },
                    Png = {
                        Save = {
                            QualityFactor = Codecs.Options.Png.Save.QualityFactor
                        }
                    }
                }
            };

            return res;
        }

        /// <summary>
        /// Sets the appropriate Codecs option user-control
        /// </summary>
        private void SetOptionControl()
        {
            // The copy is made before the switch, so even formats without an options control need
            // Codecs to be set.
            RasterCodecs codecs = CloneCodecs();

            // Cmp, Jpeg, Jpeg411, TifJpeg411 and the three Exif formats share JpegOptions, Gif
            // gets GifOptions and Png gets PngOptions; every other case, including the default,
            // empties the panel. Each rebuild hosts a fresh copy, so unconfirmed edits made for a
            // previous format are dropped.
            switch (RasterImageFormat)
            {

                case RasterImageFormat.Unknown:
                case RasterImageFormat.Pcx:
                    //no options
                    BORDER_OPTIONS.Child = null;
                    break;
                case RasterImageFormat.Bmp:
                    BORDER_OPTIONS.Child = null;
                    break;
                case RasterImageFormat.Cmp:
                    BORDER_OPTIONS.Child = new JpegOptions(codecs);
                    break;
                case RasterImageFormat.Gif:
                    BORDER_OPTIONS.Child = new GifOptions(codecs);
                    break;
                case RasterImageFormat.Tif:
                    BORDER_OPTIONS.Child = null;
                    break;
                case RasterImageFormat.Tga:
                    BORDER_OPTIONS.Child = null;
                    break;
                case RasterImageFormat.Jpeg:
                    BORDER_OPTIONS.Child = new JpegOptions(codecs);
                    break;
                case RasterImageFormat.TifJpeg:
                    BORDER_OPTIONS.Child = null;
                    break;
                case RasterImageFormat.Jpeg411:
                    BORDER_OPTIONS.Child = new JpegOptions(codecs);
                    break;
                case RasterImageFormat.Jpeg422:
                    BORDER_OPTIONS.Child = null;
                    break;
                case RasterImageFormat.TifJpeg411:
                    BORDER_OPTIONS.Child = new JpegOptions(codecs);
                    break;
                case RasterImageFormat.Exif:
                    BORDER_OPTIONS.Child = new JpegOptions(codecs);
                    break;
                case RasterImageFormat.ExifJpeg422:
                    BORDER_OPTIONS.Child = new JpegOptions(codecs);
                    break;
                case RasterImageFormat.ExifJpeg411:
                    BORDER_OPTIONS.Child = new JpegOptions(codecs);
                    break;
                case RasterImageFormat.Png:
                    BORDER_OPTIONS.Child = new PngOptions(codecs);
                    break;
                default:
                    BORDER_OPTIONS.Child = null;
                    break;
            }
        }
    }
}
