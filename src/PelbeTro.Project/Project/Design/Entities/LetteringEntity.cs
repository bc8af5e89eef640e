/*
 * Renders a text string as outlined, stretched and optionally warped lettering for a design
 * entity, and saves and loads its settings as XML. Each WPF render calls GetDrawing, which lays
 * the glyphs out one character at a time, applies seeded jitter and stretches the result to Width
 * by Height. It then sends each flattened glyph through WrapGeometry and GetIntersectionPoints to
 * bend it onto the WrapGrid. The filled outline from that render is cached and serves as both
 * VisualGeometry and LogicalGeometry, so both HitTest overloads see the shape of the last render.
 * Load parses Pens and WrapGrid XAML only after IsTrustedMarkup has checked every element,
 * attribute owner and markup extension name against a fixed list of namespaces.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Controls;
using System.IO.Packaging;
using System.Windows.Markup;
using System.Drawing.Text;
using System.Xml;

using PelbeTro.Project.Design.UndoActions;
using PelbeTro.Controls;
using PelbeTro.Design;
using PelbeTro.Utilities;
using PelbeTro.Plugin;
using PelbeTro.Utilities.Extensions;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Project.Design.Entities
{
    /// <summary>
    /// Each settable property below follows the same pattern: a dependency property with
    /// AffectsRender, a bubbling routed event carrying old and new values, and a static callback
    /// forwarding to a virtual handler.
    /// </summary>
    public class LetteringEntity : Entity
    {
        /// <summary>
        /// Result of the latest GetDrawing call; it is rebuilt on every render.
        /// </summary>
        private Drawing _drawing = null;
        /// <summary>
        /// Entity size the WrapGrid points currently match; it is reset when a grid is assigned and
        /// after each rescale in GetDrawing.
        /// </summary>
        public double _lastWidth, _lastHeight;
        /// <summary>
        /// WrapGrid reference read at the start of each WrapGeometry call.
        /// </summary>
        public WrapGrid _grid;
        /// <summary>
        /// Filled outline from the last render; it stays null until GetDrawing has run once.
        /// </summary>
        private Geometry _visualGeometry;

        #region Dependency properties
        
        /// <summary>
        /// Defaults to "SFX". AffectsRender invalidates the visual on change, and OnRender then
        /// rebuilds the whole drawing.
        /// </summary>
        [Argument(Name = "name_text", Category = "category_Text", ControlType = "TextBox")]
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(LetteringEntity), new FrameworkPropertyMetadata("SFX", FrameworkPropertyMetadataOptions.AffectsRender, OnTextChanged));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<string>), typeof(LetteringEntity));
        public event RoutedPropertyChangedEventHandler<string> TextChanged { add { AddHandler(TextChangedEvent, value); } remove { RemoveHandler(TextChangedEvent, value); } }

        /// <summary>
        /// Casts the sender back to LetteringEntity and passes typed values to the overridable
        /// instance handler.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LetteringEntity)d).OnTextChanged((string)e.OldValue, (string)e.NewValue);
        }
        /// <summary>
        /// Passes the old value to DependencyPropertyAction.Register before raising the routed
        /// event; every handler below keeps this order.
        /// </summary>
        protected virtual void OnTextChanged(string oldValue, string newValue)
        {
            DependencyPropertyAction.Register(oldValue, TextProperty);
            RaiseEvent(new RoutedPropertyChangedEventArgs<string>(oldValue, newValue, TextChangedEvent));
        }
        
        [Argument(Name = "name_font", Category = "category_Text", ControlType = "FontComboBox")]
        public static readonly DependencyProperty FontProperty = DependencyProperty.Register("Font", typeof(FontFamily), typeof(LetteringEntity), new FrameworkPropertyMetadata(new FontFamily("Arial"), FrameworkPropertyMetadataOptions.AffectsRender, OnFontChanged));
        public FontFamily Font
        {
            get { return (FontFamily)GetValue(FontProperty); }
            set { SetValue(FontProperty, value); }
        }

        public static readonly RoutedEvent FontChangedEvent = EventManager.RegisterRoutedEvent("FontChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<FontFamily>), typeof(LetteringEntity));
        public event RoutedPropertyChangedEventHandler<FontFamily> FontChanged { add { AddHandler(FontChangedEvent, value); } remove { RemoveHandler(FontChangedEvent, value); } }

        private static void OnFontChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LetteringEntity)d).OnFontChanged((FontFamily)e.OldValue, (FontFamily)e.NewValue);
        }
        protected virtual void OnFontChanged(FontFamily oldValue, FontFamily newValue)
        {
            DependencyPropertyAction.Register(oldValue, FontProperty);
            RaiseEvent(new RoutedPropertyChangedEventArgs<FontFamily>(oldValue, newValue, FontChangedEvent));
        }

        [Argument(Name = "name_mergeCharacters", Category = "category_Text", ControlType = "CheckBox")]
        public static readonly DependencyProperty MergeCharactersProperty = DependencyProperty.Register("MergeCharacters", typeof(bool), typeof(LetteringEntity), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, OnMergeCharactersChanged));
        public bool MergeCharacters
        {
            get { return (bool)GetValue(MergeCharactersProperty); }
            set { SetValue(MergeCharactersProperty, value); }
        }

        public static readonly RoutedEvent MergeCharactersChangedEvent = EventManager.RegisterRoutedEvent("MergeCharactersChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(LetteringEntity));
        public event RoutedPropertyChangedEventHandler<bool> MergeCharactersChanged { add { AddHandler(MergeCharactersChangedEvent, value); } remove { RemoveHandler(MergeCharactersChangedEvent, value); } }

        private static void OnMergeCharactersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LetteringEntity)d).OnMergeCharactersChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        protected virtual void OnMergeCharactersChanged(bool oldValue, bool newValue)
        {
            DependencyPropertyAction.Register(oldValue, MergeCharactersProperty);
            RaiseEvent(new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, MergeCharactersChangedEvent));
        }

        [Argument(Name = "name_strokes", Category = "category_Strokes", ControlType = "PenListBox", IsLarge = true)]
        public static readonly DependencyProperty PensProperty = DependencyProperty.Register("Pens", typeof(PenCollection), typeof(LetteringEntity), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnPensChanged));
        public PenCollection Pens
        {
            get { return (PenCollection)GetValue(PensProperty); }
            set { SetValue(PensProperty, value); }
        }

        public static readonly RoutedEvent PensChangedEvent = EventManager.RegisterRoutedEvent("PensChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<PenCollection>), typeof(LetteringEntity));
        public event RoutedPropertyChangedEventHandler<PenCollection> PensChanged { add { AddHandler(PensChangedEvent, value); } remove { RemoveHandler(PensChangedEvent, value); } }

        private static void OnPensChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LetteringEntity)d).OnPensChanged((PenCollection)e.OldValue, (PenCollection)e.NewValue);
        }
        protected virtual void OnPensChanged(PenCollection oldValue, PenCollection newValue)
        {
            DependencyPropertyAction.Register(oldValue, PensProperty);
            RaiseEvent(new RoutedPropertyChangedEventArgs<PenCollection>(oldValue, newValue, PensChangedEvent));
        }

        /// <summary>
        /// Spacing is added to each character's advance in the 24-unit layout space, before the
        /// result is stretched to the entity size.
        /// </summary>
        [Argument(Name = "name_spacing", Category = "category_Text", ControlType = "NumericBox", Minimum = -10, Maximum = 10, ValueChange = 1)]
        public static readonly DependencyProperty SpacingProperty = DependencyProperty.Register("Spacing", typeof(double), typeof(LetteringEntity), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnSpacingChanged));
        public double Spacing
        {
            get { return (double)GetValue(SpacingProperty); }
            set { SetValue(SpacingProperty, value); }
        }

        public static readonly RoutedEvent SpacingChangedEvent = EventManager.RegisterRoutedEvent("SpacingChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(LetteringEntity));
        public event RoutedPropertyChangedEventHandler<double> SpacingChanged { add { AddHandler(SpacingChangedEvent, value); } remove { RemoveHandler(SpacingChangedEvent, value); } }

        private static void OnSpacingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LetteringEntity)d).OnSpacingChanged((double)e.OldValue, (double)e.NewValue);
        }
        protected virtual void OnSpacingChanged(double oldValue, double newValue)
        {
            DependencyPropertyAction.Register(oldValue, SpacingProperty);
            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, SpacingChangedEvent));
        }

        /// <summary>
        /// Waving is the vertical offset, in layout units, applied in alternating directions to
        /// even and odd characters.
        /// </summary>
        [Argument(Name = "name_waving", Category = "category_Text", ControlType = "NumericBox", Minimum = -50, Maximum = 50, ValueChange = 5)]
        public static readonly DependencyProperty WavingProperty = DependencyProperty.Register("Waving", typeof(double), typeof(LetteringEntity), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnWavingChanged));
        public double Waving
        {
            get { return (double)GetValue(WavingProperty); }
            set { SetValue(WavingProperty, value); }
        }

        public static readonly RoutedEvent WavingChangedEvent = EventManager.RegisterRoutedEvent("WavingChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(LetteringEntity));
        public event RoutedPropertyChangedEventHandler<double> WavingChanged { add { AddHandler(WavingChangedEvent, value); } remove { RemoveHandler(WavingChangedEvent, value); } }

        private static void OnWavingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LetteringEntity)d).OnWavingChanged((double)e.OldValue, (double)e.NewValue);
        }
        protected virtual void OnWavingChanged(double oldValue, double newValue)
        {
            DependencyPropertyAction.Register(oldValue, WavingProperty);
            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, WavingChangedEvent));
        }

        [Argument(Name = "name_horizontalScale", Category = "category_Text", ControlType = "PercentBox", Minimum = .5, Maximum = 2, IsAdvanced = true)]
        public static readonly DependencyProperty HorizontalScaleProperty = DependencyProperty.Register("HorizontalScale", typeof(double), typeof(LetteringEntity), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender, OnHorizontalScaleChanged));
        public double HorizontalScale
        {
            get { return (double)GetValue(HorizontalScaleProperty); }
            set { SetValue(HorizontalScaleProperty, value); }
        }

        public static readonly RoutedEvent HorizontalScaleChangedEvent = EventManager.RegisterRoutedEvent("HorizontalScaleChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(LetteringEntity));
        public event RoutedPropertyChangedEventHandler<double> HorizontalScaleChanged { add { AddHandler(HorizontalScaleChangedEvent, value); } remove { RemoveHandler(HorizontalScaleChangedEvent, value); } }

        private static void OnHorizontalScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LetteringEntity)d).OnHorizontalScaleChanged((double)e.OldValue, (double)e.NewValue);
        }
        protected virtual void OnHorizontalScaleChanged(double oldValue, double newValue)
        {
            DependencyPropertyAction.Register(oldValue, HorizontalScaleProperty);
            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, HorizontalScaleChangedEvent));
        }

        [Argument(Name = "name_verticalScale", Category = "category_Text", ControlType = "PercentBox", Minimum = .5, Maximum = 2, IsAdvanced = true)]
        public static readonly DependencyProperty VerticalScaleProperty = DependencyProperty.Register("VerticalScale", typeof(double), typeof(LetteringEntity), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender, OnVerticalScaleChanged));
        public double VerticalScale
        {
            get { return (double)GetValue(VerticalScaleProperty); }
            set { SetValue(VerticalScaleProperty, value); }
        }

        public static readonly RoutedEvent VerticalScaleChangedEvent = EventManager.RegisterRoutedEvent("VerticalScaleChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(LetteringEntity));
        public event RoutedPropertyChangedEventHandler<double> VerticalScaleChanged { add { AddHandler(VerticalScaleChangedEvent, value); } remove { RemoveHandler(VerticalScaleChangedEvent, value); } }

        private static void OnVerticalScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LetteringEntity)d).OnVerticalScaleChanged((double)e.OldValue, (double)e.NewValue);
        }
        protected virtual void OnVerticalScaleChanged(double oldValue, double newValue)
        {
            DependencyPropertyAction.Register(oldValue, VerticalScaleProperty);
            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, VerticalScaleChangedEvent));
        }

        [Argument(Name = "name_characterRotation", Category = "category_Text", ControlType = "AngleBox", Minimum = -180, Maximum = 180, IsAdvanced = true)]
        public static readonly DependencyProperty CharacterRotationProperty = DependencyProperty.Register("CharacterRotation", typeof(double), typeof(LetteringEntity), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnCharacterRotationChanged));
        public double CharacterRotation
        {
            get { return (double)GetValue(CharacterRotationProperty); }
            set { SetValue(CharacterRotationProperty, value); }
        }

        public static readonly RoutedEvent CharacterRotationChangedEvent = EventManager.RegisterRoutedEvent("CharacterRotationChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(LetteringEntity));
        public event RoutedPropertyChangedEventHandler<double> CharacterRotationChanged { add { AddHandler(CharacterRotationChangedEvent, value); } remove { RemoveHandler(CharacterRotationChangedEvent, value); } }

        private static void OnCharacterRotationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LetteringEntity)d).OnCharacterRotationChanged((double)e.OldValue, (double)e.NewValue);
        }
        protected virtual void OnCharacterRotationChanged(double oldValue, double newValue)
        {
            DependencyPropertyAction.Register(oldValue, CharacterRotationProperty);
            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, CharacterRotationChangedEvent));
        }

        [Argument(Name = "name_positionJitter", Category = "category_Text", ControlType = "NumericBox", Minimum = 0, Maximum = 50, IsAdvanced = true)]
        public static readonly DependencyProperty PositionJitterProperty = DependencyProperty.Register("PositionJitter", typeof(double), typeof(LetteringEntity), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnPositionJitterChanged));
        public double PositionJitter
        {
            get { return (double)GetValue(PositionJitterProperty); }
            set { SetValue(PositionJitterProperty, value); }
        }

        public static readonly RoutedEvent PositionJitterChangedEvent = EventManager.RegisterRoutedEvent("PositionJitterChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(LetteringEntity));
        public event RoutedPropertyChangedEventHandler<double> PositionJitterChanged { add { AddHandler(PositionJitterChangedEvent, value); } remove { RemoveHandler(PositionJitterChangedEvent, value); } }

        private static void OnPositionJitterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LetteringEntity)d).OnPositionJitterChanged((double)e.OldValue, (double)e.NewValue);
        }
        protected virtual void OnPositionJitterChanged(double oldValue, double newValue)
        {
            DependencyPropertyAction.Register(oldValue, PositionJitterProperty);
            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, PositionJitterChangedEvent));
        }

        [Argument(Name = "name_rotationJitter", Category = "category_Text", ControlType = "AngleBox", Minimum = 0, Maximum = 90, IsAdvanced = true)]
        public static readonly DependencyProperty RotationJitterProperty = DependencyProperty.Register("RotationJitter", typeof(double), typeof(LetteringEntity), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnRotationJitterChanged));
        public double RotationJitter
        {
            get { return (double)GetValue(RotationJitterProperty); }
            set { SetValue(RotationJitterProperty, value); }
        }

        public static readonly RoutedEvent RotationJitterChangedEvent = EventManager.RegisterRoutedEvent("RotationJitterChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(LetteringEntity));
        public event RoutedPropertyChangedEventHandler<double> RotationJitterChanged { add { AddHandler(RotationJitterChangedEvent, value); } remove { RemoveHandler(RotationJitterChangedEvent, value); } }

        private static void OnRotationJitterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LetteringEntity)d).OnRotationJitterChanged((double)e.OldValue, (double)e.NewValue);
        }
        protected virtual void OnRotationJitterChanged(double oldValue, double newValue)
        {
            DependencyPropertyAction.Register(oldValue, RotationJitterProperty);
            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, RotationJitterChangedEvent));
        }

        /// <summary>
        /// The default of 666 is replaced in the constructor by the current millisecond.
        /// </summary>
        [Argument(Name = "name_seed", Category = "category_Text", ControlType = "SeedButton", IsAdvanced = true)]
        public static readonly DependencyProperty SeedProperty = DependencyProperty.Register("Seed", typeof(int), typeof(LetteringEntity), new FrameworkPropertyMetadata(666, FrameworkPropertyMetadataOptions.AffectsRender, OnSeedChanged));
        public int Seed
        {
            get { return (int)GetValue(SeedProperty); }
            set { SetValue(SeedProperty, value); }
        }

        public static readonly RoutedEvent SeedChangedEvent = EventManager.RegisterRoutedEvent("SeedChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<int>), typeof(LetteringEntity));
        public event RoutedPropertyChangedEventHandler<int> SeedChanged { add { AddHandler(SeedChangedEvent, value); } remove { RemoveHandler(SeedChangedEvent, value); } }

        private static void OnSeedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LetteringEntity)d).OnSeedChanged((int)e.OldValue, (int)e.NewValue);
        }
        protected virtual void OnSeedChanged(int oldValue, int newValue)
        {
            DependencyPropertyAction.Register(oldValue, SeedProperty);
            RaiseEvent(new RoutedPropertyChangedEventArgs<int>(oldValue, newValue, SeedChangedEvent));
        }
        
        public static readonly DependencyProperty WrapGridProperty = DependencyProperty.Register("WrapGrid", typeof(WrapGrid), typeof(LetteringEntity), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnWrapGridChanged));
        public WrapGrid WrapGrid
        {
            get { return (WrapGrid)GetValue(WrapGridProperty); }
            set { SetValue(WrapGridProperty, value); }
        }

        public static readonly RoutedEvent WrapGridChangedEvent = EventManager.RegisterRoutedEvent("WrapGridChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<WrapGrid>), typeof(LetteringEntity));
        public event RoutedPropertyChangedEventHandler<WrapGrid> WrapGridChanged { add { AddHandler(WrapGridChangedEvent, value); } remove { RemoveHandler(WrapGridChangedEvent, value); } }

        private static void OnWrapGridChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LetteringEntity)d).OnWrapGridChanged((WrapGrid)e.OldValue, (WrapGrid)e.NewValue);
        }
        /// <summary>
        /// Records the current size as the baseline for the new grid, so GetDrawing's rescale step
        /// compares against the size this grid was made for and not an older one.
        /// </summary>
        protected virtual void OnWrapGridChanged(WrapGrid oldValue, WrapGrid newValue)
        {
            _lastWidth = Width;
            _lastHeight = Height;

            DependencyPropertyAction.Register(oldValue, WrapGridProperty);
            RaiseEvent(new RoutedPropertyChangedEventArgs<WrapGrid>(oldValue, newValue, WrapGridChangedEvent));
        }

        #endregion

        /// <summary>
        /// Replaced in GetDrawing by an instance seeded from Seed.
        /// </summary>
        private SFMT _randomizer = new SFMT();

        public LetteringEntity()
        {
            // Undo is switched off while the defaults below are assigned, because each assignment
            // runs a change handler that calls DependencyPropertyAction.Register. The previous
            // state is put back at the end.
            Boolean undoState = true;
            if (UndoManager.Current != null)
            {
                undoState = UndoManager.Current.IsEnabled;
                UndoManager.Current.IsEnabled = false;
            }

            UserName = StringTableHelper.GetString(typeof(LetteringEntity), "lettering");
            // Gives each new entity a seed from 0 to 999, so new entities usually start with
            // different jitter.
            Seed = DateTime.Now.Millisecond;

            Background = new LinearGradientBrush((Color)ColorConverter.ConvertFromString("#FFFFC700") , (Color)ColorConverter.ConvertFromString("#FFD36B0C"), 90);
            // The default pens are white at 2 and black at 5. In GetDrawing these become a white
            // band 2 wide next to the glyphs, with a black band 5 wide outside it.
            Pens = new PenCollection();
            Pens.Add(new Pen(Brushes.White, 2));
            Pens.Add(new Pen(Brushes.Black, 5));

            if (UndoManager.Current != null)
            {
                UndoManager.Current.IsEnabled = undoState;
            }
        }

        /// <summary>
        /// Walks the straight line from start to end across a grid that cuts Width into m columns
        /// and Height into n rows. It returns one point just past each cell boundary the line
        /// crosses, in order, followed by end; start itself is not returned. Example: Width and
        /// Height 100, m and n 4, start (10,5), end (60,5): the result is about (25.00005,5),
        /// (50.00005,5), (60,5).
        /// </summary>
        private List<Point> GetIntersectionPoints(Point start, Point end, int m, int n)
        {
            var points = new List<Point>();

            double gridWidth = Width / m, gridHeight = Height / n;
            // Cell indices come from truncation, so a point exactly on a boundary counts as being
            // in the cell after it.
            int startX = (int)(start.X / gridWidth), startY = (int)(start.Y / gridHeight);
            int endX = (int)(end.X / gridWidth), endY = (int)(end.Y / gridHeight);

            var delta = end - start;

            int stepX = 0, stepY = 0;
            // An axis whose cell index does not change keeps MaxValue, so it never wins the
            // comparison in the loop and its zero delta is never divided by.
            Double tDeltaX = Double.MaxValue, tDeltaY = Double.MaxValue;
            Double tDeltaXDelta = Double.MaxValue, tDeltaYDelta = Double.MaxValue;

            if (startX < endX) 
            {
                stepX = 1;
                // tDeltaX is the line parameter t, from 0 at start to 1 at end, where the next
                // vertical boundary is crossed; tDeltaXDelta is the t spent crossing one whole
                // cell. In the example, (25-10)/50 = 0.3 and 25/50 = 0.5.
                tDeltaX = ((startX + 1) * gridWidth - start.X) / delta.X;
                tDeltaXDelta = gridWidth / delta.X;
            }
            else if (startX > endX)
            {
                stepX = -1;
                // When moving left, the next boundary is the left edge of the current cell.
                // delta.X is negative here, so both values stay positive.
                tDeltaX = (startX * gridWidth - start.X) / delta.X;
                tDeltaXDelta = -gridWidth / delta.X;
            }

            if (startY < endY)
            {
                stepY = 1;
                // This mirrors the X setup for horizontal boundaries.
                tDeltaY = ((startY + 1) * gridHeight - start.Y) / delta.Y;
                tDeltaYDelta = gridHeight / delta.Y;
            }
            else if (startY > endY)
            {
                stepY = -1;
                tDeltaY = (startY * gridHeight - start.Y) / delta.Y;
                tDeltaYDelta = -gridHeight / delta.Y;
            }

            // Each stored point lies 1e-6 past its crossing in t. A crossing at or before the last
            // stored t adds no point, so a line passing exactly through a corner, where both axes
            // cross at the same t, yields one point rather than two.
            Double t = 1e-6;
            // Each pass moves one axis by one cell toward end's cell, always the axis whose next
            // crossing comes first.
            while (startX != endX || startY != endY)
            {
                if (tDeltaX < tDeltaY)
                {
                    if (tDeltaX > t)
                    {
                        t = tDeltaX + 1e-6;
                        var ip = start + t * delta;
                        points.Add(ip);
                    }
                    tDeltaX += tDeltaXDelta;
                    startX += stepX;
                }
                else
                {
                    if (tDeltaY > t)
                    {
                        t = tDeltaY + 1e-6;
                        var ip = start + t * delta;
                        points.Add(ip);
                    }
                    tDeltaY += tDeltaYDelta;
                    startY += stepY;
                }
            }

            // End is appended so the caller's polyline reaches the original vertex.
            points.Add(end);
            return points;
        }

        /// <summary>
        /// Rebuilds a flattened outline through the WrapGrid. Each vertex and each cell-boundary
        /// crossing is divided by Width and Height and mapped with GetPointCatmullRom, so a long
        /// straight edge bends with the grid rather than running straight between two distant
        /// mapped vertices. It returns the input unchanged when no grid is set.
        /// </summary>
        private Geometry WrapGeometry(PathGeometry pg)
        {
            _grid = WrapGrid;
            if (_grid == null)
                return pg;

            var ng = new StreamGeometry();
            var sg = ng.Open();

            foreach (var figure in pg.Figures)
            {
                var p = figure.StartPoint;
                var gp = _grid.GetPointCatmullRom(p.X / Width, p.Y / Height);

                sg.BeginFigure(gp, figure.IsFilled, figure.IsClosed);

                foreach (var segment in figure.Segments)
                {
                    // A flattened path holds only line and polyline segments; a lone LineSegment
                    // is wrapped in a one-point collection so both kinds go through the same loop.
                    var ppg = segment is PolyLineSegment ? ((PolyLineSegment)segment).Points : new PointCollection(new[]{ ((LineSegment)segment).Point });
                    
                    foreach (var pt in ppg)
                    {
                        // p is the previous vertex in unwarped coordinates. The returned list ends
                        // with pt, so every original vertex is still emitted after its crossings.
                        var points = GetIntersectionPoints(p, pt, _grid.M, _grid.N);
                        foreach (var ipt in points)
                        {
                            gp = _grid.GetPointCatmullRom(ipt.X / Width, ipt.Y / Height);
                            sg.LineTo(gp, figure.IsFilled, figure.IsClosed);
                        }
                        p = pt;
                    }
                }
            }

            // The StreamGeometry holds no figures until its context is closed.
            sg.Close();
            return ng;
        }

        /// <summary>
        /// Builds the complete lettering drawing in four steps: adjust the grid, lay out and jitter
        /// the glyphs, stretch them to the entity box, then warp and draw them. As a side effect it
        /// caches the outline used for hit testing.
        /// </summary>
        public Drawing GetDrawing()
        {
            // The first call creates a default grid over the entity rectangle. Assigning it runs
            // OnWrapGridChanged, which records the current size, so the rescale below does nothing
            // on that call.
            if (WrapGrid == null)
                WrapGrid = new WrapGrid(4, 4, new Rect(0, 0, Width, Height));

            // Update wrap grid
            var grid = WrapGrid;
            if (grid != null)
            {
                if (!_lastWidth.IsClose(Width) || !_lastHeight.IsClose(Height))
                {
                    // Grid points are scaled by the size ratio so the grid keeps its relative
                    // shape. Example: width 200 to 300 gives scaleX 1.5, and a point at X 80 moves
                    // to 120.
                    var scaleX = Width / _lastWidth;
                    var scaleY = Height / _lastHeight;

                    int i = grid.Points.Length;
                    while (i-- > 0)
                    {
                        grid.Points[i].X *= scaleX;
                        grid.Points[i].Y *= scaleY;
                    }

                    _lastWidth = Width;
                    _lastHeight = Height;
                }
            }

            DrawingGroup drawing = new DrawingGroup();
            DrawingContext dc = drawing.Open();

            String text = Text;
            double x = 0;

            var geometries = new GeometryGroup() { FillRule = FillRule.Nonzero};
            // Reseeding on every render makes the same Seed give the same layout each time. Each
            // non-empty glyph uses exactly three draws in a fixed order, so reordering them
            // changes the layout of every saved seed.
            _randomizer = new SFMT(Seed);

            for (int i = 0; i < text.Length; i++)
            {
                // One character per FormattedText so each glyph can get its own transform. The 24
                // size only sets the scale of Spacing, Waving and jitter, because everything is
                // stretched to the entity size afterwards.
                var ft = new FormattedText(text.Substring(i, 1), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(Font.Source), 24, Brushes.White);

                // Y grows downward, so with Waving 5 the characters sit at -5, 5, -5 and so on.
                var g = ft.BuildGeometry(new Point(x, i % 2 == 0 ? -Waving : Waving));
                // The advance includes trailing whitespace, so spaces move x forward even though
                // their geometry is empty.
                x += ft.WidthIncludingTrailingWhitespace + Spacing;

                // Empty glyphs such as spaces take no random draws, so adding spaces does not
                // change the jitter of the other letters.
                if (!g.IsEmpty())
                {
                    var matrix = new Matrix();
                    // The first draw, centred on zero, sets the offset length, up to
                    // PositionJitter either way; the second draw turns the offset to a random
                    // direction.
                    var jitterDelta = new Vector((_randomizer.NextDouble() - 0.5) * 2 * PositionJitter, 0);
                    jitterDelta = jitterDelta.Rotate((_randomizer.NextDouble() - 0.5) * 360);
                    matrix.Translate(jitterDelta.X, jitterDelta.Y);

                    // These are the bounds of the untransformed glyph, since its Transform has not
                    // been set yet.
                    var center = g.Bounds.Center();
                    matrix.ScaleAt(HorizontalScale, VerticalScale, center.X, center.Y);
                    // Matrix operations are appended, so a point is first moved by the jitter,
                    // then scaled, then rotated about the original centre. The jitter offset is
                    // therefore scaled and rotated as well. The third draw adds up to
                    // RotationJitter either way to CharacterRotation.
                    matrix.RotateAt(CharacterRotation + (_randomizer.NextDouble() - 0.5) * 2 * RotationJitter, center.X, center.Y);
                    g.Transform = new MatrixTransform(matrix);

                    geometries.Children.Add(g);
                }
            }

            var bounds = geometries.Bounds;
            var matrix2 = new Matrix();
            matrix2.Translate(-bounds.X, -bounds.Y);
            // This stretches the whole text to fill Width by Height, changing its proportions if
            // needed. Example: bounds at (-2,-21) of size 150 by 30 and an entity of 300 by 60
            // give translate (2,21) and then scale (2,2).
            matrix2.Scale(Width / bounds.Width, Height / bounds.Height);
            geometries.Transform = new MatrixTransform(matrix2);

            var geometries2 = new GeometryGroup() { FillRule = FillRule.Nonzero };
            for (int i = 0; i < geometries.Children.Count; i++)
            {
                // Each glyph's own transform is combined with the group's. Flattening the child
                // alone would otherwise ignore the group stretch, and the warp grid would receive
                // unstretched coordinates.
                var transformGroup = new TransformGroup();
                transformGroup.Children.Add(geometries.Children[i].Transform);
                transformGroup.Children.Add(geometries.Transform);
                geometries.Children[i].Transform = transformGroup;

                geometries2.Children.Add(WrapGeometry(geometries.Children[i].GetFlattenedPathGeometry()));
            }

            // Pens are drawn from last to first, so the widest stroke lies underneath. Pen j uses
            // the sum of pens 0 to j, doubled, because half of each centred stroke falls inside
            // the glyph and is covered by the fill. With the defaults: black at (2+5)*2 = 14,
            // leaving a visible black band 5 wide.
            int j = Pens.Count;
            while (j-- > 0)
            {
                if (Pens[j].Thickness != 0)
                {
                    // Pen 0 is drawn here over the merged group only when MergeCharacters is set;
                    // otherwise it is drawn per glyph below.
                    if (j != 0 || MergeCharacters)
                    {
                        var thickness = Pens[0].Thickness;
                        for (int p = 1; p <= j; p++)
                            thickness += Pens[p].Thickness;
                        dc.DrawGeometry(null, new Pen(Pens[j].Brush, thickness * 2), geometries2);
                    }
                }
            }

            // Without merging, each glyph gets its pen 0 stroke and then its fill, from the last
            // character to the first, so earlier characters overlap later ones. With no pens, or a
            // zero first pen, the whole group is filled at once.
            if (!MergeCharacters && Pens.Count > 0 && Pens[0].Thickness != 0)
            {
                int k = geometries2.Children.Count;
                while (k-- > 0)
                {
                    dc.DrawGeometry(null, new Pen(Pens[0].Brush, Pens[0].Thickness * 2), geometries2.Children[k]);
                    dc.DrawGeometry(Background, null, geometries2.Children[k]);
                }
            }
            else
            {
                // The fill comes after all group strokes so it covers their inner halves.
                dc.DrawGeometry(Background, null, geometries2);
            }

            // This outline covers only the filled glyphs and none of the strokes; the HitTest
            // overloads add the pen width back.
            _visualGeometry = geometries2.GetOutlinedPathGeometry();

            dc.Close();

            // Logical geometry is same as visual geometry

            return drawing;
        }

        /// <summary>
        /// A point hits if it lies in the fill or within the widest drawn stroke.
        /// </summary>
        public override bool HitTest(Point hitPoint)
        {
            double penThickness = 0;
            for (int i = 0; i < Pens.Count; i++)
                penThickness += Pens[i].Thickness;
            // Doubling the summed thickness matches the width of the outermost stroke drawn in
            // GetDrawing, whose visible band reaches that sum beyond the outline.
            penThickness *= 2;

            var pg = LogicalGeometry;
            return pg.FillContains(hitPoint) || pg.StrokeContains(new Pen(Brushes.Transparent, penThickness), hitPoint);
        }

        /// <summary>
        /// Instead of widening the lettering, this widens the probe geometry by the full pen width
        /// and tests whether it overlaps the filled outline.
        /// </summary>
        public override bool HitTest(Geometry hitGeometry)
        {
            double penThickness = 0;
            for (int i = 0; i < Pens.Count; i++)
                penThickness += Pens[i].Thickness;
            penThickness *= 2;

            var hitOutline = new Pen(Brushes.Transparent, penThickness);
            var hitArea = Geometry.Combine(hitGeometry, hitGeometry.GetWidenedPathGeometry(hitOutline), GeometryCombineMode.Union, Transform.Identity);
            var bgArea = Geometry.Combine(LogicalGeometry, hitArea, GeometryCombineMode.Intersect, Transform.Identity);

            return !bgArea.IsEmpty();
        }


        /// <summary>
        /// The cached outline is returned with the current Transform applied, so it follows moves
        /// made after the last render. The same instance is returned on every read, so each read
        /// resets its Transform.
        /// </summary>
        public override Geometry VisualGeometry
        {
            get
            {
                if (_visualGeometry != null)
                {
                    var g = _visualGeometry;
                    g.Transform = Transform;
                    return g;
                }
                // Before the first render, the base geometry is used.
                return base.VisualGeometry;
            }
        }
        /// <summary>
        /// Hit testing therefore works on the shape of the last render, including its jitter and
        /// warp.
        /// </summary>
        public override Geometry LogicalGeometry { get { return VisualGeometry; } }

        private void EnsureRenderedDrawing()
        {
            _drawing = GetDrawing();
        }

        /// <summary>
        /// The drawing is rebuilt on every render, not reused from _drawing. It is drawn only when
        /// it has non-empty bounds.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            EnsureRenderedDrawing();

            if (_drawing != null)
            {
                if (!_drawing.Bounds.IsEmpty)
                {
                    dc.DrawDrawing(_drawing);
                }
            }
        }

        public override void Save(Package package, XmlElement element)
        {
            base.Save(package, element);

            // Entity-specific properties
            element.SetAttribute("Text", Text);
            element.SetAttribute("FontFamily", Font.Source);
            element.SetAttribute("MergeCharacters", MergeCharacters.ToString());
            // Numbers are written with the current culture, then commas become dots, so for
            // example 1,5 is stored as 1.5.
            element.SetAttribute("Spacing", Spacing.ToString().Replace(',', '.'));
            element.SetAttribute("Waving", Waving.ToString().Replace(',', '.'));
            element.SetAttribute("HorizontalScale", HorizontalScale.ToString().Replace(',', '.'));
            element.SetAttribute("VerticalScale", VerticalScale.ToString().Replace(',', '.'));
            element.SetAttribute("CharacterRotation", CharacterRotation.ToString().Replace(',', '.'));
            element.SetAttribute("PositionJitter", PositionJitter.ToString().Replace(',', '.'));
            element.SetAttribute("RotationJitter", RotationJitter.ToString().Replace(',', '.'));
            element.SetAttribute("Seed", Seed.ToString().Replace(',', '.'));

            XmlElement wg = element.OwnerDocument.CreateElement("WrapGrid");
            // The WrapGrid child is appended only when a grid exists. On Load a missing child
            // leaves the property unchanged, and GetDrawing later creates the default grid.
            if (WrapGrid != null)
            {
                wg.InnerXml = XamlWriter.Save(WrapGrid);
                element.AppendChild(wg);
            }

            XmlElement er = element.OwnerDocument.CreateElement("Strokes");
            er.InnerXml = XamlWriter.Save(Pens);
            element.AppendChild(er);
        }

        /// <summary>
        /// Every assignment below goes through the property setters, so each one runs its change
        /// handler and raises its routed event just as an edit would.
        /// </summary>
        public override void Load(Package package, XmlElement element)
        {
            base.Load(package, element);

            Text = element.GetAttribute("Text");
            Font = new FontFamily(element.GetAttribute("FontFamily"));
            MergeCharacters = bool.Parse(element.GetAttribute("MergeCharacters"));
            Spacing = ConverterHelper.ParseDouble(element.GetAttribute("Spacing"));
            Waving = ConverterHelper.ParseDouble(element.GetAttribute("Waving"));
            HorizontalScale = ConverterHelper.ParseDouble(element.GetAttribute("HorizontalScale"));
            VerticalScale = ConverterHelper.ParseDouble(element.GetAttribute("VerticalScale"));
            CharacterRotation = ConverterHelper.ParseDouble(element.GetAttribute("CharacterRotation"));
            PositionJitter = ConverterHelper.ParseDouble(element.GetAttribute("PositionJitter"));
            RotationJitter = ConverterHelper.ParseDouble(element.GetAttribute("RotationJitter"));
            Seed = int.Parse(element.GetAttribute("Seed"));

            foreach (XmlElement node in element.ChildNodes)
            {
                if (node.Name == "Strokes")
                {
                    // If the check fails, the current Pens are kept. If the markup parses to some
                    // other type, the `as` cast assigns null.
                    if (IsTrustedMarkup(node))
                        Pens = XamlReader.Parse(node.InnerXml) as PenCollection;
                }
                else if (node.Name == "WrapGrid")
                {
                    if (IsTrustedMarkup(node))
                        WrapGrid = XamlReader.Parse(node.InnerXml) as WrapGrid;
                }
            }
        }

        /// <summary>
        /// Returns false on the first descendant element, attribute owner type or markup extension
        /// name that IsTrustedXamlName rejects.
        /// </summary>
        private static bool IsTrustedMarkup(XmlElement root)
        {
            // The descendant axis leaves out the wrapper element itself, such as Strokes, and
            // checks everything beneath it.
            foreach (XmlElement node in root.SelectNodes("descendant::*"))
            {
                if (!IsTrustedXamlName(node.NamespaceURI, node.LocalName))
                    return false;
                foreach (XmlAttribute attr in node.Attributes)
                {
                    string ns = attr.NamespaceURI;
                    // Namespace declarations, xml: attributes and x: directive attributes are
                    // skipped.
                    if (ns == "http://www.w3.org/2000/xmlns/" || ns == "http://www.w3.org/XML/1998/namespace" || ns == "http://schemas.microsoft.com/winfx/2006/xaml")
                        continue;
                    // Only namespaced or dotted attribute names, such as Pen.Brush, are checked; a
                    // dotted name without a prefix is resolved in the default namespace. Plain
                    // property attributes such as Thickness pass.
                    if ((ns.Length > 0 || attr.LocalName.Contains(".")) && !IsTrustedXamlName(ns.Length > 0 ? ns : node.GetNamespaceOfPrefix(""), attr.LocalName))
                        return false;
                    string value = attr.Value.TrimStart();
                    // "{}" escapes literal text. Any other value starting with a brace is read as
                    // a markup extension.
                    if (value.StartsWith("{") && !value.StartsWith("{}"))
                    {
                        // Example: "{x:Static Brushes.Red}" gives ext "x:Static", so the prefix x
                        // is resolved in scope and the name checked is "Static".
                        string ext = value.Substring(1).Split(' ', ',', '}')[0].Trim();
                        int colon = ext.IndexOf(':');
                        string extNs = node.GetNamespaceOfPrefix(colon < 0 ? "" : ext.Substring(0, colon));
                        if (!IsTrustedXamlName(extNs, ext.Substring(colon + 1)))
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Decides whether a XAML type name in the given namespace may be parsed.
        /// </summary>
        private static bool IsTrustedXamlName(string ns, string name)
        {
            // Only the owner type counts: "Pen.Thickness" is checked as "Pen".
            int dot = name.IndexOf('.');
            if (dot >= 0)
                name = name.Substring(0, dot);
            if (ns == "http://schemas.microsoft.com/winfx/2006/xaml/presentation")
            {
                // In the presentation namespace, any type directly in System.Windows.Media of the
                // assembly defining Pen is accepted, such as SolidColorBrush.
                if (typeof(Pen).Assembly.GetType("System.Windows.Media." + name) != null)
                    return true;
                // Otherwise only a struct in System.Windows of the assembly defining Point is
                // accepted, such as Rect; classes there are rejected.
                Type baseType = typeof(Point).Assembly.GetType("System.Windows." + name);
                return baseType != null && baseType.IsValueType;
            }
            // In the x: namespace only these four names pass.
            if (ns == "http://schemas.microsoft.com/winfx/2006/xaml")
                return name == "Array" || name == "Null" || name == "Type" || name == "Static";
            if (ns == "clr-namespace:System;assembly=mscorlib")
            {
                // From System, only primitives such as Double, plus String, are accepted; DateTime
                // is not primitive and is rejected.
                Type t = typeof(int).Assembly.GetType("System." + name);
                return t != null && (t.IsPrimitive || t == typeof(string));
            }
            // Any other namespace must be a clr-namespace within PelbeTro, either a sub-namespace
            // or the root one; an empty namespace fails this test.
            return ns.StartsWith("clr-namespace:PelbeTro.", StringComparison.Ordinal) || ns.StartsWith("clr-namespace:PelbeTro;", StringComparison.Ordinal);
        }
    }
}
