/*
 * Edits one Brush through three tabs: index 0 makes it transparent, index 1 gives a solid color
 * from a color button, and index 2 gives a linear or radial gradient. OnApplyTemplate wires the
 * template parts, selects the tab that matches the incoming Brush and then calls SetBrush, which
 * also runs on every tab change and every color pick. SetBrush keeps the outgoing brush in
 * LastSolidBrush or LastGradientBrush, so moving back to a tab restores it, and then pushes the
 * result to the preview and gradient child controls. Two toggle buttons switch a gradient between
 * linear and radial by rebuilding it with the same stops.
 */
namespace PelbeTro.Controls
{
    using PelbeTro.Utilities;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public class BrushTabControl : Control
    {
        /// <summary>
        /// Toggle pair that chooses the gradient shape; the click handlers keep exactly one of them
        /// checked after each click.
        /// </summary>
        ToggleButton _btnLinear;
        ToggleButton _btnCircular;

        /// <summary>
        /// Editors for gradient geometry; on the gradient tab only one of the two is visible at a
        /// time, matching the checked toggle.
        /// </summary>
        RadialGradientControl _circularControl;
        LinearGradientControl _linearControl;
        /// <summary>
        /// _brushControl receives each brush produced by SetBrush, and _colorButton supplies the
        /// solid color used on tab 1.
        /// </summary>
        BrushControl _brushControl;
        ColorButtonSlider _colorButton;

        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        /// <summary>
        /// Defaults to a yellow brush until a caller or binding sets one; SetBrush replaces it as
        /// tabs change.
        /// </summary>
        public static readonly DependencyProperty BrushProperty =
            DependencyProperty.Register("Brush", typeof(Brush), typeof(BrushTabControl), new UIPropertyMetadata(Brushes.Yellow));

        /// <summary>
        /// Filled in by OnApplyTemplate from images embedded in this assembly; null until the
        /// template is applied.
        /// </summary>
        public BitmapImage Empty
        {
            get { return (BitmapImage)GetValue(EmptyProperty); }
            set { SetValue(EmptyProperty, value); }
        }
        public static readonly DependencyProperty EmptyProperty =
            DependencyProperty.Register("Empty", typeof(BitmapImage), typeof(BrushTabControl), new UIPropertyMetadata(null));

        public BitmapImage Full
        {
            get { return (BitmapImage)GetValue(FullProperty); }
            set { SetValue(FullProperty, value); }
        }
        public static readonly DependencyProperty FullProperty =
            DependencyProperty.Register("Full", typeof(BitmapImage), typeof(BrushTabControl), new UIPropertyMetadata(null));

        public BitmapImage Pentone
        {
            get { return (BitmapImage)GetValue(PentoneProperty); }
            set { SetValue(PentoneProperty, value); }
        }
        public static readonly DependencyProperty PentoneProperty =
            DependencyProperty.Register("Pentone", typeof(BitmapImage), typeof(BrushTabControl), new UIPropertyMetadata(null));

        public BitmapImage Gradient
        {
            get { return (BitmapImage)GetValue(GradientProperty); }
            set { SetValue(GradientProperty, value); }
        }
        public static readonly DependencyProperty GradientProperty =
            DependencyProperty.Register("Gradient", typeof(BitmapImage), typeof(BrushTabControl), new UIPropertyMetadata(null));

        public BitmapImage LinearImage
        {
            get { return (BitmapImage)GetValue(LinearImageProperty); }
            set { SetValue(LinearImageProperty, value); }
        }
        public static readonly DependencyProperty LinearImageProperty =
            DependencyProperty.Register("LinearImage", typeof(BitmapImage), typeof(BrushTabControl), new UIPropertyMetadata(null));

        public BitmapImage RadialImage
        {
            get { return (BitmapImage)GetValue(RadialImageProperty); }
            set { SetValue(RadialImageProperty, value); }
        }
        public static readonly DependencyProperty RadialImageProperty =
            DependencyProperty.Register("RadialImage", typeof(BitmapImage), typeof(BrushTabControl), new UIPropertyMetadata(null));

        /// <summary>
        /// Set by SetBrush when a gradient is still current while tab 0 or 1 is selected, that is,
        /// just after leaving the gradient tab, and restored when tab 2 is selected; null until a
        /// gradient has been seen.
        /// </summary>
        public GradientBrush LastGradientBrush { get; set; }

        /// <summary>
        /// Last visible solid brush, restored when tab 1 is selected unless the color button caused
        /// the change; starts as black.
        /// </summary>
        public SolidColorBrush LastSolidBrush
        {
            get
            {
                return _LastSolidBrush;
            }
            set
            {
                _LastSolidBrush = value;
            }
        }
        private SolidColorBrush _LastSolidBrush = Brushes.Black;

        static BrushTabControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BrushTabControl), new FrameworkPropertyMetadata(typeof(BrushTabControl)));
        }

        public BrushTabControl()
        {
        }

        /// <summary>
        /// Marks left-button presses and releases as handled so the routed events reach ancestors
        /// only as already handled.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            e.Handled = true;
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
            base.OnMouseLeftButtonUp(e);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Undo recording is switched off while the template sets up the initial brush, and its
            // previous state is put back at the end; with no current manager nothing is touched.
            bool enabled=true;
            if (UndoManager.Current != null)
            {
                enabled = UndoManager.Current.IsEnabled;
                UndoManager.Current.IsEnabled = false;
            }
            // The handler is subscribed before the initial tab is chosen, so selecting it below
            // already runs SetBrush through tab_SelectionChanged. Each part fetched here must
            // exist in the template, because a missing one is null and fails on first use.
            TabControl _tabControl = (TabControl)GetTemplateChild("PART_Tabcontrol");
            _tabControl.SelectionChanged += new SelectionChangedEventHandler(tab_SelectionChanged);

            _btnLinear = (ToggleButton)GetTemplateChild("PART_linearButton");
            _btnCircular = (ToggleButton)GetTemplateChild("PART_circularButton");
            _linearControl = (LinearGradientControl)GetTemplateChild("OrientationControl");
            _circularControl = (RadialGradientControl)GetTemplateChild("PART_circularControlPos");
            _brushControl = (BrushControl)GetTemplateChild("BrushControl");

            _btnLinear.Click += new RoutedEventHandler(_btnLinear_Click);
            _btnCircular.Click += new RoutedEventHandler(_btnCircular_Click);
            // Starts as black; if Brush is solid, the code below overwrites this without raising
            // ColorChanged.
            _colorButton = (ColorButtonSlider)GetTemplateChild("PART_LauchColorPicker");
            _colorButton.Color = Colors.Black;
            _colorButton.ColorChanged+=new RoutedPropertyChangedEventHandler<Color>(_colorButton_ColorChanged);

            // The pantone tab is hidden whatever the brush is.
            TabItem pentone = (TabItem)GetTemplateChild("PART_PantoneColorItem");
            pentone.Visibility = Visibility.Collapsed;

            // Seeds LastSolidBrush with a fresh brush of the incoming color so tab 1 shows that
            // color; a transparent or non-solid Brush leaves the black default.
            SolidColorBrush lastBrushSolid = Brush as SolidColorBrush;
            if (lastBrushSolid != null && lastBrushSolid.Color != Colors.Transparent)
            {
                LastSolidBrush = new SolidColorBrush(lastBrushSolid.Color);
            }

            // The tab is chosen from the brush type: null or transparent gives 0, any other solid
            // gives 1 and a gradient gives 2. For example, a red SolidColorBrush selects tab 1.
            if (Brush != null)
            {
                SolidColorBrush solid = Brush as SolidColorBrush;
                GradientBrush gradient = Brush as GradientBrush;
                if (solid != null)
                {
                    // The handler is detached while the color is set, so the assignment does not
                    // call _colorButton_ColorChanged, which would replace Brush and run SetBrush.
                    // Removing a new delegate instance works because delegates compare equal by
                    // target and method.
                    _colorButton.ColorChanged -= new RoutedPropertyChangedEventHandler<Color>(_colorButton_ColorChanged);
                    _colorButton.Color = (Brush as SolidColorBrush).Color;
                    _colorButton.ColorChanged += new RoutedPropertyChangedEventHandler<Color>(_colorButton_ColorChanged);

                    if (solid.Color == Colors.Transparent)
                    {
                        _tabControl.SelectedIndex = 0;
                    }
                    else
                    {
                        _tabControl.SelectedIndex = 1;
                    }
                }
                if (gradient != null)
                {
                    _tabControl.SelectedIndex = 2;
                }
            }
            else
            {
                _tabControl.SelectedIndex = 0;
            }


            // Pack URIs to resources in this assembly, built from its full name. Pentone uses the
            // same image file as Full.
            Empty = new BitmapImage(new Uri("pack://application:,,,/" + this.GetType().Assembly.FullName + ";Component/Images/vide.png"));
            Full = new BitmapImage(new Uri("pack://application:,,,/" + this.GetType().Assembly.FullName + ";Component/Images/plein.png"));
            Gradient = new BitmapImage(new Uri("pack://application:,,,/" + this.GetType().Assembly.FullName + ";Component/Images/degrade.png"));
            LinearImage = new BitmapImage(new Uri("pack://application:,,,/" + this.GetType().Assembly.FullName + ";Component/Images/degrade_lineaire.png"));
            RadialImage = new BitmapImage(new Uri("pack://application:,,,/" + this.GetType().Assembly.FullName + ";Component/Images/degrade_radial.png"));
            Pentone = new BitmapImage(new Uri("pack://application:,,,/" + this.GetType().Assembly.FullName + ";Component/Images/plein.png"));

            // Each toggle gets its own Image, because a WPF element can have only one visual
            // parent.
            Image line = new Image();
            Image rad = new Image();

            line.Source = LinearImage;
            rad.Source = RadialImage;

            _btnLinear.Content = line;
            _btnCircular.Content = rad;

            // SetBrush is called explicitly because SelectionChanged does not fire when the chosen
            // SelectedIndex equals the current one.
            SetBrush();

            if (UndoManager.Current != null)
            {
                UndoManager.Current.IsEnabled = enabled;
            }
        }

        /// <summary>
        /// The flag tells SetBrush that this solid brush came from the picker, so the tab 1 branch
        /// keeps it instead of restoring LastSolidBrush; SetBrush clears the flag at its end.
        /// </summary>
        void _colorButton_ColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            _changeFromColorButton = true;
            Brush = new SolidColorBrush((sender as ColorButtonSlider).Color);
            SetBrush();
        }

        /// <summary>
        /// Keeps exactly one shape toggle checked: unchecking circular re-checks linear. When
        /// checked, it shows the radial editor and converts a linear brush; when unchecked, it
        /// shows the linear editor and converts back.
        /// </summary>
        void _btnCircular_Click(object sender, RoutedEventArgs e)
        {
            if (_btnCircular.IsChecked.Value)
            {
                _btnLinear.IsChecked = false;
                _circularControl.Visibility = System.Windows.Visibility.Visible;
                _linearControl.Visibility = System.Windows.Visibility.Collapsed;
                ChangeToRadial();
            }
            else
            {
                _circularControl.Visibility = System.Windows.Visibility.Collapsed;
                _linearControl.Visibility = System.Windows.Visibility.Visible;
                _btnLinear.IsChecked = true;
                ChangeToLinear();
            }
        }

        /// <summary>
        /// Mirror of _btnCircular_Click with the two shapes swapped.
        /// </summary>
        void _btnLinear_Click(object sender, RoutedEventArgs e)
        {
            if (_btnLinear.IsChecked.Value)
            {
                _btnCircular.IsChecked = false;
                _circularControl.Visibility = System.Windows.Visibility.Collapsed;
                _linearControl.Visibility = System.Windows.Visibility.Visible;
                ChangeToLinear();
            }
            else
            {
                _btnCircular.IsChecked = true;
                _circularControl.Visibility = System.Windows.Visibility.Visible;
                _linearControl.Visibility = System.Windows.Visibility.Collapsed;
                ChangeToRadial();
            }
        }

        

        /// <summary>
        /// Reconciles Brush with the selected tab in three stages: save the outgoing brush in
        /// LastSolidBrush or LastGradientBrush, put in that tab's brush, then push it to the child
        /// controls and sync the shape toggles and editor visibility.
        /// </summary>
        private void SetBrush()
        {
            // Looked up from the template on each call, so this needs an applied template.
            TabControl _tabControl = (TabControl)GetTemplateChild("PART_Tabcontrol");

            int currentTab = _tabControl.SelectedIndex;
            TabItem currentItem = _tabControl.SelectedItem as TabItem;

            // SelectedIndex is -1 when nothing is selected. index clamps it to 0 for the later
            // checks, while currentTab stays -1, so none of the three tab branches runs.
            int index = System.Math.Max(currentTab, 0);

            // Tab 0 keeps whatever is current and then switches to a fresh transparent brush.
            // SetBrush never keeps a transparent solid, so returning to tab 1 brings back a
            // visible color.
            if (currentTab == 0)
            {
                if (Brush is GradientBrush)
                {
                    LastGradientBrush = Brush as GradientBrush;
                }
                if ((Brush is SolidColorBrush)
                    && (Brush as SolidColorBrush).Color != Colors.Transparent)
                {
                    LastSolidBrush = Brush as SolidColorBrush;
                }
                Brush = new SolidColorBrush(Colors.Transparent);
            }

            if (currentTab == 1)
            {
                if (Brush is GradientBrush)
                {
                    LastGradientBrush = Brush as GradientBrush;
                }
                // Skipped when the color button has just produced Brush, so the picked color wins
                // over the remembered one.
                if (!_changeFromColorButton)
                {
                    if (LastSolidBrush != null)
                    {
                        Brush = LastSolidBrush;
                        // The picker is synced to the restored color with its handler detached,
                        // for the same reason as in OnApplyTemplate.
                        _colorButton.ColorChanged -= new RoutedPropertyChangedEventHandler<Color>(_colorButton_ColorChanged);
                        _colorButton.Color = (Brush as SolidColorBrush).Color;
                        _colorButton.ColorChanged += new RoutedPropertyChangedEventHandler<Color>(_colorButton_ColorChanged);

                    }
                }
            }
            // Tab 2 keeps a visible solid, then restores the last gradient if there is one;
            // otherwise Brush is still solid and is converted below.
            if (currentTab == 2)
            {
                if (Brush is SolidColorBrush)
                {
                    SolidColorBrush b = Brush as SolidColorBrush;
                    if (b.Color != Colors.Transparent)
                    {
                        LastSolidBrush = b;
                    }
                }

                if (LastGradientBrush != null)
                {
                    Brush = LastGradientBrush;
                }
            }

            if (currentItem == null)
                currentItem = _tabControl.Items[index] as TabItem;

            SolidColorBrush solidBrush = Brush as SolidColorBrush;
            // With no gradient remembered, a horizontal two-stop gradient is built from the solid
            // color at offset 0 to black at offset 1. Example: red on tab 2 with LastGradientBrush
            // null gives red to black from (0,0.5) to (1,0.5).
            if (solidBrush != null && index == 2)
            {
                GradientStopCollection gradStop = new GradientStopCollection();
                GradientStop gs = new GradientStop();
                gs.Color = solidBrush.Color;
                gs.Offset = 0;
                gradStop.Add(gs);
                gs = new GradientStop();
                gs.Color = Colors.Black;
                gs.Offset = 1;
                gradStop.Add(gs);
                Brush = new LinearGradientBrush(gradStop);
                _brushControl.Brush = Brush;
                LinearGradientBrush linearBrush = Brush as LinearGradientBrush;
                linearBrush.StartPoint = new Point(0, .5);
                linearBrush.EndPoint = new Point(1, .5);
            }
            if (_brushControl != null)
            {
                _brushControl.SetBrush(Brush);
            }
            if (_linearControl != null)
            {
                _linearControl.Brush = Brush;

                // On tab 2 with a linear gradient, its end point becomes the wheel angle, and the
                // linear editor is shown with its toggle checked.
                if (index == 2 && Brush != null)
                {
                    LinearGradientBrush lgb = Brush as LinearGradientBrush;
                    if (lgb != null)
                    {
                        _linearControl.SetGradientPoints(lgb.StartPoint, lgb.EndPoint);
                        _btnLinear.IsChecked = true;
                        _btnCircular.IsChecked = false;
                        _circularControl.Visibility = System.Windows.Visibility.Collapsed;
                        _linearControl.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }

            // A radial gradient on tab 2 instead goes to the circular editor, which is shown with
            // its toggle checked.
            if (_circularControl != null && index == 2 && Brush != null)
            {
                RadialGradientBrush lgb = Brush as RadialGradientBrush;
                if (lgb != null)
                {
                    _circularControl.Brush = Brush;
                    _btnLinear.IsChecked = false;
                    _btnCircular.IsChecked = true;
                    _circularControl.Visibility = System.Windows.Visibility.Visible;
                    _linearControl.Visibility = System.Windows.Visibility.Collapsed;

                }
            }
            // Cleared here, so only the SetBrush call that directly follows a color pick skips
            // restoring LastSolidBrush.
            _changeFromColorButton = false;
        }

        /// <summary>
        /// Only a radial brush is converted. The new linear brush takes its gradient stops and a
        /// horizontal axis, and UpdateChildrenBrush then lets the linear editor apply its current
        /// angle.
        /// </summary>
        private void ChangeToLinear()
        {
            if (Brush is RadialGradientBrush)
            {
                LinearGradientBrush linearBrush = new LinearGradientBrush();
                linearBrush.GradientStops = (Brush as RadialGradientBrush).GradientStops;
                linearBrush.StartPoint = new Point(0, 0.5);
                linearBrush.EndPoint = new Point(1, 0.5);
                Brush = linearBrush;
                UpdateChildrenBrush();
            }
        }
        /// <summary>
        /// Converse of ChangeToLinear; the radial brush keeps the stops and uses
        /// RadialGradientBrush's default center and radius.
        /// </summary>
        private void ChangeToRadial()
        {
            if (Brush is LinearGradientBrush)
            {
                RadialGradientBrush radialBrush = new RadialGradientBrush();
                radialBrush.GradientStops = (Brush as LinearGradientBrush).GradientStops;
                Brush = radialBrush;
                UpdateChildrenBrush();
            }
        }

        /// <summary>
        /// Unlike SetBrush, this does not check the children for null, so it needs an applied
        /// template.
        /// </summary>
        private void UpdateChildrenBrush()
        {
            _brushControl.Brush = Brush;
            _linearControl.Brush = Brush;
            _linearControl.UpdateBrushGradients();
            _circularControl.Brush = Brush;
            _circularControl.UpdateBrushGradients();
        }

        private void tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetBrush();
        }

        private void CANCELButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            Window win = ((FrameworkElement)((FrameworkElement)btn.Parent).Parent).Parent as Window;
            if (win != null)
            {
                win.DialogResult = false;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            Window win = ((FrameworkElement)((FrameworkElement)btn.Parent).Parent).Parent as Window;
            if (win != null)
            {
                win.DialogResult = true;
            }
        }
        /// <summary>
        /// Set by _colorButton_ColorChanged and reset at the end of SetBrush.
        /// </summary>
        private bool _changeFromColorButton;
    }
}
