/*
 * A templated control with Header, HeaderTemplate and Brush properties that keeps Brush in step
 * with the Brush of a ComicBrushControl named comicBrushControl in its template. Setting Brush
 * pushes a clone into that part, and the part's BrushChanged event writes a clone back. A guard
 * flag stops the write-back from bouncing straight back, and the two sides never share one Brush
 * instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelbeTro.Controls
{
    public class BrushPicker : Control
    {
        public BrushPicker()
        {
        }

        static BrushPicker()
        {
            HeaderProperty = DependencyProperty.Register("Header", typeof (object), typeof (BrushPicker),
                                                         new PropertyMetadata(null, OnHeaderPropertyChanged));
            HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof (DataTemplate),
                                                                 typeof (BrushPicker),
                                                                 new PropertyMetadata(null,
                                                                                      OnHeaderTemplatePropertyChanged));
            // Brushes.Yellow is a frozen shared brush, so the cloning in the sync code gives the
            // part its own modifiable copy.
            BrushProperty = DependencyProperty.Register("Brush", typeof (Brush), typeof (BrushPicker),
                                                        new UIPropertyMetadata(Brushes.Yellow, OnBrushPropertyChanged));

            DefaultStyleKeyProperty.OverrideMetadata(typeof (BrushPicker),
                                                     new FrameworkPropertyMetadata(typeof (BrushPicker)));
        }

        /// <summary>
        /// Stays null until OnApplyTemplate runs, or if the template has no matching element; Brush
        /// changes are then stored but not pushed anywhere.
        /// </summary>
        private ComicBrushControl _brushControl;
        /// <summary>
        /// True only while the BrushChanged handler writes Brush, so OnBrushPropertyChanged can
        /// tell an echo of the part's own change from an outside one.
        /// </summary>
        private bool _syncingBrush;

        private static void OnBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BrushPicker bp = (BrushPicker) d;
            // Without the flag, an inner change would set Brush, which would at once overwrite the
            // part's brush with yet another clone.
            if (bp._brushControl != null && !bp._syncingBrush)
            {
                Brush newBrush = (Brush) e.NewValue;
                bp._brushControl.Brush = newBrush != null ? newBrush.Clone() : null;
            }
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();


            _brushControl = this.GetTemplateChild("comicBrushControl") as ComicBrushControl;

            if (_brushControl != null)
            {
                // Values set before the template existed were never pushed, so the current one is
                // copied in here; a null Brush leaves the part's own brush as it is.
                if (Brush != null)
                {
                    _brushControl.Brush = Brush.Clone();
                }

                // Subscribed after the initial push, so any change event that push raises is not
                // handled here.
                _brushControl.BrushChanged += new RoutedPropertyChangedEventHandler<Brush>(_brushControl_BrushChanged);
            }

        }

        void _brushControl_BrushChanged(object sender, RoutedPropertyChangedEventArgs<Brush> e)
        {
            // The finally clears the flag even if setting Brush throws; otherwise later outside
            // changes would never reach the part again.
            _syncingBrush = true;
            try
            {
                Brush = _brushControl.Brush != null ? _brushControl.Brush.Clone() : null ;
            }
            finally
            {
                _syncingBrush = false;
            }
        }


        #region "Header"

        public static readonly DependencyProperty HeaderProperty;

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        private static void OnHeaderPropertyChanged(DependencyObject d,
                                                    DependencyPropertyChangedEventArgs e)
        {
            BrushPicker bx = (BrushPicker) d;
            // The base hook does nothing, so this only matters to subclasses that override it.
            bx.OnHeaderChanged(e.OldValue, e.NewValue);
        }

        protected virtual void OnHeaderChanged(object oldValue, object newValue)
        {
        }

        #endregion

        #region "HeaderTemplate"

        public static readonly DependencyProperty HeaderTemplateProperty;

        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate) GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }

        private static void OnHeaderTemplatePropertyChanged(DependencyObject d,
                                                            DependencyPropertyChangedEventArgs e)
        {
            BrushPicker bx = (BrushPicker) d;
            bx.OnHeaderTemplateChanged((DataTemplate) e.OldValue, (DataTemplate) e.NewValue);
        }

        protected virtual void OnHeaderTemplateChanged(DataTemplate oldValue, DataTemplate newValue)
        {
        }

        #endregion

        public static readonly DependencyProperty BrushProperty;

        public Brush Brush
        {
            get { return (Brush) GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }
    }
}
