/*
 * Builds a day, week or month calendar grid in code from the DateTime property, the culture's day
 * names and a set of styling dependency properties. Changing DateTime, IsLandscape,
 * FirstDayOfWeek, TitleIsVisible, YearIsVisible, CalendarType or DayType, or setting Offset, runs
 * RebuildCalendar. RebuildCalendar clears daysGrid, shows the day or month panel and calls one of
 * three builders, and the dependency property callbacks then raise a matching bubbling routed
 * event. The builders make one ContentControl per cell with CreateContentControl and tie its font,
 * colour and alignment to the Days* or Numbers* properties through BindingHelper.
 * InitContentControl then gives each cell a border bound to StrokeColor and the two stroke
 * thicknesses. Because those styling properties reach the cells through bindings, changing them
 * restyles existing cells without a rebuild.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Controls.Converters;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Interaction logic for CalendarControl.xaml
    /// </summary>
    public partial class CalendarControl : UserControl
    {
        #region DependencyProperties
        /// <summary>
        /// DateTime.Today is read once, when this static field is initialized, so every instance
        /// created later in the same process defaults to that same date until DateTime is set.
        /// </summary>
        [Category("Calendar")]
        public static readonly DependencyProperty DateTimeProperty =
            DependencyProperty.Register("DateTime", typeof(DateTime), typeof(CalendarControl),
            new UIPropertyMetadata(DateTime.Today, new PropertyChangedCallback(OnDateTimeChanged)));
        /// <summary>
        /// WPF calls this only when the effective value changes, so assigning the same date again
        /// neither rebuilds nor raises DateTimeChanged; the old and new values are forwarded to the
        /// instance's virtual handler.
        /// </summary>
        private static void OnDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CalendarControl).OnDateTimeChanged((DateTime)e.OldValue, (DateTime)e.NewValue);
        }
        /// <summary>
        /// Raised after each rebuild caused by a DateTime change; handlers get both the old and the
        /// new date in the event arguments.
        /// </summary>
        public static readonly RoutedEvent DateTimeChangedEvent = EventManager.RegisterRoutedEvent("DateTimeChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<DateTime>), typeof(CalendarControl));

        /// <summary>
        /// In month view this swaps the grid's rows and columns; in week view it switches between a
        /// one-column list of seven days and a two-row strip of names over numbers.
        /// </summary>
        public static readonly DependencyProperty IsLandscapeProperty =
            DependencyProperty.Register("IsLandscape", typeof(Boolean), typeof(CalendarControl),
            new UIPropertyMetadata(false, new PropertyChangedCallback(OnIsLandscapeChanged)));
        private static void OnIsLandscapeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CalendarControl).OnIsLandscapeChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        public static readonly RoutedEvent IsLandscapeChangedEvent = EventManager.RegisterRoutedEvent("IsLandscapeChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<bool>), typeof(CalendarControl));

        /// <summary>
        /// Monday is only the registered default; the constructor replaces it with the current
        /// culture's first day of the week.
        /// </summary>
        public static readonly DependencyProperty FirstDayOfWeekProperty =
            DependencyProperty.Register("FirstDayOfWeek", typeof(DayOfWeek), typeof(CalendarControl),
            new UIPropertyMetadata(DayOfWeek.Monday, new PropertyChangedCallback(OnFirstDayOfWeekChanged)));
        private static void OnFirstDayOfWeekChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CalendarControl).OnFirstDayOfWeekChanged((DayOfWeek)e.OldValue, (DayOfWeek)e.NewValue);
        }
        public static readonly RoutedEvent FirstDayOfWeekChangedEvent = EventManager.RegisterRoutedEvent("FirstDayOfWeekChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<DayOfWeek>), typeof(CalendarControl));

        /// <summary>
        /// StrokeColor and the two thicknesses have no change callback, because InitContentControl
        /// binds every cell's BorderBrush and BorderThickness to them and new values reach existing
        /// cells directly.
        /// </summary>
        public static readonly DependencyProperty StrokeColorProperty =
            DependencyProperty.Register("StrokeColor", typeof(Brush), typeof(CalendarControl),
            new UIPropertyMetadata(Brushes.Black));
        /// <summary>
        /// Enters the cell border multibinding as its second value, after VerticalStrokeThickness.
        /// </summary>
        public static readonly DependencyProperty HorizontalStrokeThicknessProperty =
            DependencyProperty.Register("HorizontalStrokeThickness", typeof(double), typeof(CalendarControl),
            new UIPropertyMetadata(1.0));
        public static readonly DependencyProperty VerticalStrokeThicknessProperty =
            DependencyProperty.Register("VerticalStrokeThickness", typeof(double), typeof(CalendarControl),
            new UIPropertyMetadata(1.0));

        /// <summary>
        /// When false, InitContentControl gives the first row of cells, the first `column` children
        /// of daysGrid, a zero top border instead of 0.5.
        /// </summary>
        public static readonly DependencyProperty TitleIsVisibleProperty =
            DependencyProperty.Register("TitleIsVisible", typeof(bool), typeof(CalendarControl),
            new UIPropertyMetadata(true, new PropertyChangedCallback(OnTitleIsVisibleChanged)));
        private static void OnTitleIsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CalendarControl).OnTitleIsVisibleChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        public static readonly RoutedEvent TitleIsVisibleChangedEvent = EventManager.RegisterRoutedEvent("TitleIsVisibleChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<bool>), typeof(CalendarControl));

        /// <summary>
        /// Picks the title format in week and month views: true uses the "Y" year-and-month
        /// pattern, false the "MMMM" full month name.
        /// </summary>
        public static readonly DependencyProperty YearIsVisibleProperty =
            DependencyProperty.Register("YearIsVisible", typeof(bool), typeof(CalendarControl),
            new UIPropertyMetadata(true, new PropertyChangedCallback(OnYearIsVisibleChanged)));
        private static void OnYearIsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CalendarControl).OnYearIsVisibleChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        public static readonly RoutedEvent YearIsVisibleChangedEvent = EventManager.RegisterRoutedEvent("YearIsVisibleChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<bool>), typeof(CalendarControl));

        /// <summary>
        /// Selects the builder RebuildCalendar runs: Day shows the day panel with one date line,
        /// while Week and Month fill daysGrid inside the month panel.
        /// </summary>
        public static readonly DependencyProperty CalendarTypeProperty =
            DependencyProperty.Register("CalendarType", typeof(CalendarType), typeof(CalendarControl),
            new UIPropertyMetadata(CalendarType.Month, new PropertyChangedCallback(OnCalendarTypeChanged)));
        private static void OnCalendarTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CalendarControl).OnCalendarTypeChanged((CalendarType)e.OldValue, (CalendarType)e.NewValue);
        }
        public static readonly RoutedEvent CalendarTypeChangedEvent = EventManager.RegisterRoutedEvent("CalendarTypeChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<CalendarType>), typeof(CalendarControl));

        /// <summary>
        /// SmallDays takes the culture's shortest day names and MediumDays the abbreviated ones;
        /// any other value keeps the full names from DayNames.
        /// </summary>
        public static readonly DependencyProperty DayTypeProperty =
            DependencyProperty.Register("DayType", typeof(DayType), typeof(CalendarControl),
            new UIPropertyMetadata(DayType.SmallDays, new PropertyChangedCallback(OnDayTypeChanged)));
        private static void OnDayTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CalendarControl).OnDayTypeChanged((DayType)e.OldValue, (DayType)e.NewValue);
        }
        public static readonly RoutedEvent DayTypeChangedEvent = EventManager.RegisterRoutedEvent("DayTypeChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<DayType>), typeof(CalendarControl));

        public static readonly DependencyProperty TitleHorizontalAlignmentProperty =
            DependencyProperty.Register("TitleHorizontalAlignment", typeof(HorizontalAlignment), typeof(CalendarControl),
            new UIPropertyMetadata(HorizontalAlignment.Center));
        public static readonly DependencyProperty TitleVerticalAlignmentProperty =
            DependencyProperty.Register("TitleVerticalAlignment", typeof(VerticalAlignment), typeof(CalendarControl),
            new UIPropertyMetadata(VerticalAlignment.Center));
        public static readonly DependencyProperty TitleFontSizeProperty =
            DependencyProperty.Register("TitleFontSize", typeof(Double), typeof(CalendarControl),
            new UIPropertyMetadata(12.0));
        public static readonly DependencyProperty TitleForegroundProperty =
            DependencyProperty.Register("TitleForeground", typeof(Brush), typeof(CalendarControl),
            new UIPropertyMetadata(Brushes.Black));
        public static readonly DependencyProperty TitleFontFamilyProperty =
            DependencyProperty.Register("TitleFontFamily", typeof(FontFamily), typeof(CalendarControl),
            new UIPropertyMetadata(new FontFamily("Arial")));
        /// <summary>
        /// One FontStyleEnh value drives three text properties of the title and date text blocks
        /// (FontWeight, FontStyle and TextDecorations), each through its own converter wired in the
        /// constructor.
        /// </summary>
        public static readonly DependencyProperty TitleFontStyleEnhProperty =
            DependencyProperty.Register("TitleFontStyleEnh", typeof(FontStyleEnh), typeof(CalendarControl),
            new UIPropertyMetadata(FontStyleEnh.None));

        /// <summary>
        /// The Days* group styles the weekday name cells: the header row or column of the month
        /// grid, the name row of the landscape week strip and the portrait week list.
        /// </summary>
        public static readonly DependencyProperty DaysHorizontalAlignmentProperty =
            DependencyProperty.Register("DaysHorizontalAlignment", typeof(HorizontalAlignment), typeof(CalendarControl),
            new UIPropertyMetadata(HorizontalAlignment.Center));
        public static readonly DependencyProperty DaysVerticalAlignmentProperty =
            DependencyProperty.Register("DaysVerticalAlignment", typeof(VerticalAlignment), typeof(CalendarControl),
            new UIPropertyMetadata(VerticalAlignment.Center));
        public static readonly DependencyProperty DaysFontSizeProperty =
            DependencyProperty.Register("DaysFontSize", typeof(Double), typeof(CalendarControl),
            new UIPropertyMetadata(6.0));
        public static readonly DependencyProperty DaysForegroundProperty =
            DependencyProperty.Register("DaysForeground", typeof(Brush), typeof(CalendarControl),
            new UIPropertyMetadata(Brushes.Black));
        public static readonly DependencyProperty DaysFontFamilyProperty =
            DependencyProperty.Register("DaysFontFamily", typeof(FontFamily), typeof(CalendarControl),
            new UIPropertyMetadata(new FontFamily("Arial")));
        public static readonly DependencyProperty DaysFontStyleEnhProperty =
            DependencyProperty.Register("DaysFontStyleEnh", typeof(FontStyleEnh), typeof(CalendarControl),
            new UIPropertyMetadata(FontStyleEnh.None));

        /// <summary>
        /// The Numbers* group styles the day number cells; blank padding cells in the month view
        /// get none of these bindings.
        /// </summary>
        public static readonly DependencyProperty NumbersHorizontalAlignmentProperty =
            DependencyProperty.Register("NumbersHorizontalAlignment", typeof(HorizontalAlignment), typeof(CalendarControl),
            new UIPropertyMetadata(HorizontalAlignment.Center));
        public static readonly DependencyProperty NumbersVerticalAlignmentProperty =
            DependencyProperty.Register("NumbersVerticalAlignment", typeof(VerticalAlignment), typeof(CalendarControl),
            new UIPropertyMetadata(VerticalAlignment.Center));
        public static readonly DependencyProperty NumbersFontSizeProperty =
            DependencyProperty.Register("NumbersFontSize", typeof(Double), typeof(CalendarControl),
            new UIPropertyMetadata(6.0));
        public static readonly DependencyProperty NumbersForegroundProperty =
            DependencyProperty.Register("NumbersForeground", typeof(Brush), typeof(CalendarControl),
            new UIPropertyMetadata(Brushes.Black));
        public static readonly DependencyProperty NumbersFontFamilyProperty =
            DependencyProperty.Register("NumbersFontFamily", typeof(FontFamily), typeof(CalendarControl),
            new UIPropertyMetadata(new FontFamily("Arial")));
        public static readonly DependencyProperty NumbersFontStyleEnhProperty =
            DependencyProperty.Register("NumbersFontStyleEnh", typeof(FontStyleEnh), typeof(CalendarControl),
            new UIPropertyMetadata(FontStyleEnh.None));
        #endregion //DependencyProperties

        /// <summary>
        /// Number of days added to DateTime before the day view formats it; negative values go
        /// back. Only BuildDayCalendar reads it.
        /// </summary>
        private int _offset = 0;

        /// <summary>
        /// Plain CLR property rather than a dependency property, so it cannot be a binding target
        /// and raises no event; every assignment, even of the same value, triggers a full rebuild.
        /// </summary>
        public int Offset
        {
            get { return _offset; }
            set { _offset = value; RebuildCalendar(); }
        }

        public DateTime DateTime
        {
            get { return (DateTime)GetValue(DateTimeProperty); }
            set { SetValue(DateTimeProperty, value); }
        }
        public event RoutedPropertyChangedEventHandler<DateTime> DateTimeChanged
        {
            add { AddHandler(DateTimeChangedEvent, value); }
            remove { RemoveHandler(DateTimeChangedEvent, value); }
        }
        /// <summary>
        /// The rebuild runs before the event is raised, so handlers already see the new cells; a
        /// handler that changes another rebuilding property starts a further rebuild.
        /// </summary>
        protected virtual void OnDateTimeChanged(DateTime oldValue, DateTime newValue)
        {
            RebuildCalendar();
            RaiseEvent(new RoutedPropertyChangedEventArgs<DateTime>(oldValue, newValue, DateTimeChangedEvent));
        }

        public bool IsLandscape
        {
            get { return (bool)GetValue(IsLandscapeProperty); }
            set { SetValue(IsLandscapeProperty, value); }
        }
        public event RoutedPropertyChangedEventHandler<bool> IsLandscapeChanged
        {
            add { AddHandler(IsLandscapeChangedEvent, value); }
            remove { RemoveHandler(IsLandscapeChangedEvent, value); }
        }
        /// <summary>
        /// Orientation changes the grid's Rows and Columns and the order cells are added in, so all
        /// cells are recreated.
        /// </summary>
        protected virtual void OnIsLandscapeChanged(bool oldValue, bool newValue)
        {
            RebuildCalendar();
            RaiseEvent(new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, IsLandscapeChangedEvent));
        }

        public DayOfWeek FirstDayOfWeek
        {
            get { return (DayOfWeek)GetValue(FirstDayOfWeekProperty); }
            set { SetValue(FirstDayOfWeekProperty, value); }
        }
        public event RoutedPropertyChangedEventHandler<DayOfWeek> FirstDayOfWeekChanged
        {
            add { AddHandler(FirstDayOfWeekChangedEvent, value); }
            remove { RemoveHandler(FirstDayOfWeekChangedEvent, value); }
        }
        /// <summary>
        /// The header rotation and the month's leading blank count both depend on this value, so
        /// the grid is rebuilt.
        /// </summary>
        protected virtual void OnFirstDayOfWeekChanged(DayOfWeek oldValue, DayOfWeek newValue)
        {
            RebuildCalendar();
            RaiseEvent(new RoutedPropertyChangedEventArgs<DayOfWeek>(oldValue, newValue, FirstDayOfWeekChangedEvent));
        }

        public Brush StrokeColor
        {
            get { return (Brush)GetValue(StrokeColorProperty); }
            set { SetValue(StrokeColorProperty, value); }
        }
        public Double HorizontalStrokeThickness
        {
            get { return (Double)GetValue(HorizontalStrokeThicknessProperty); }
            set { SetValue(HorizontalStrokeThicknessProperty, value); }
        }
        public Double VerticalStrokeThickness
        {
            get { return (Double)GetValue(VerticalStrokeThicknessProperty); }
            set { SetValue(VerticalStrokeThicknessProperty, value); }
        }

        public bool TitleIsVisible
        {
            get { return (bool)GetValue(TitleIsVisibleProperty); }
            set { SetValue(TitleIsVisibleProperty, value); }
        }
        public event RoutedPropertyChangedEventHandler<bool> TitleIsVisibleChanged
        {
            add { AddHandler(TitleIsVisibleChangedEvent, value); }
            remove { RemoveHandler(TitleIsVisibleChangedEvent, value); }
        }
        /// <summary>
        /// The only cell-level effect is the top border computed in InitContentControl, which is
        /// fixed when a cell is added, so a rebuild is needed to recompute it.
        /// </summary>
        protected virtual void OnTitleIsVisibleChanged(bool oldValue, bool newValue)
        {
            RebuildCalendar();
            RaiseEvent(new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, TitleIsVisibleChangedEvent));
        }

        public bool YearIsVisible
        {
            get { return (bool)GetValue(YearIsVisibleProperty); }
            set { SetValue(YearIsVisibleProperty, value); }
        }
        public event RoutedPropertyChangedEventHandler<bool> YearIsVisibleChanged
        {
            add { AddHandler(YearIsVisibleChangedEvent, value); }
            remove { RemoveHandler(YearIsVisibleChangedEvent, value); }
        }
        /// <summary>
        /// The title text is set only inside the builders, so a rebuild is what applies the new
        /// format.
        /// </summary>
        protected virtual void OnYearIsVisibleChanged(bool oldValue, bool newValue)
        {
            RebuildCalendar();
            RaiseEvent(new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, YearIsVisibleChangedEvent));
        }

        public CalendarType CalendarType
        {
            get { return (CalendarType)GetValue(CalendarTypeProperty); }
            set { SetValue(CalendarTypeProperty, value); }
        }
        public event RoutedPropertyChangedEventHandler<CalendarType> CalendarTypeChanged
        {
            add { AddHandler(CalendarTypeChangedEvent, value); }
            remove { RemoveHandler(CalendarTypeChangedEvent, value); }
        }
        /// <summary>
        /// RebuildCalendar flips panel visibility and recreates every cell for the new type.
        /// </summary>
        protected virtual void OnCalendarTypeChanged(CalendarType oldValue, CalendarType newValue)
        {
            RebuildCalendar();
            RaiseEvent(new RoutedPropertyChangedEventArgs<CalendarType>(oldValue, newValue, CalendarTypeChangedEvent));
        }

        public DayType DayType
        {
            get { return (DayType)GetValue(DayTypeProperty); }
            set { SetValue(DayTypeProperty, value); }
        }
        public event RoutedPropertyChangedEventHandler<DayType> DayTypeChanged
        {
            add { AddHandler(DayTypeChangedEvent, value); }
            remove { RemoveHandler(DayTypeChangedEvent, value); }
        }
        protected virtual void OnDayTypeChanged(DayType oldValue, DayType newValue)
        {
            RebuildCalendar();
            RaiseEvent(new RoutedPropertyChangedEventArgs<DayType>(oldValue, newValue, DayTypeChangedEvent));
        }

        /// <summary>
        /// CategoryAttribute groups these properties under "Calendar" in a designer's property
        /// grid.
        /// </summary>
        [Category("Calendar")]
        public HorizontalAlignment TitleHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(TitleHorizontalAlignmentProperty); }
            set { SetValue(TitleHorizontalAlignmentProperty, value); }
        }
        [Category("Calendar")]
        public VerticalAlignment TitleVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(TitleVerticalAlignmentProperty); }
            set { SetValue(TitleVerticalAlignmentProperty, value); }
        }
        [Category("Calendar")]
        public Double TitleFontSize
        {
            get { return (Double)GetValue(TitleFontSizeProperty); }
            set { SetValue(TitleFontSizeProperty, value); }
        }
        [Category("Calendar")]
        public Brush TitleForeground
        {
            get { return (Brush)GetValue(TitleForegroundProperty); }
            set { SetValue(TitleForegroundProperty, value); }
        }
        [Category("Calendar")]
        public FontFamily TitleFontFamily
        {
            get { return (FontFamily)GetValue(TitleFontFamilyProperty); }
            set { SetValue(TitleFontFamilyProperty, value); }
        }
        [Category("Calendar")]
        public FontStyleEnh TitleFontStyleEnh
        {
            get { return (FontStyleEnh)GetValue(TitleFontStyleEnhProperty); }
            set { SetValue(TitleFontStyleEnhProperty, value); }
        }

        [Category("Calendar")]
        public HorizontalAlignment DaysHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(DaysHorizontalAlignmentProperty); }
            set { SetValue(DaysHorizontalAlignmentProperty, value); }
        }
        [Category("Calendar")]
        public VerticalAlignment DaysVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(DaysVerticalAlignmentProperty); }
            set { SetValue(DaysVerticalAlignmentProperty, value); }
        }
        [Category("Calendar")]
        public Double DaysFontSize
        {
            get { return (Double)GetValue(DaysFontSizeProperty); }
            set { SetValue(DaysFontSizeProperty, value); }
        }
        [Category("Calendar")]
        public Brush DaysForeground
        {
            get { return (Brush)GetValue(DaysForegroundProperty); }
            set { SetValue(DaysForegroundProperty, value); }
        }
        [Category("Calendar")]
        public FontFamily DaysFontFamily
        {
            get { return (FontFamily)GetValue(DaysFontFamilyProperty); }
            set { SetValue(DaysFontFamilyProperty, value); }
        }
        [Category("Calendar")]
        public FontStyleEnh DaysFontStyleEnh
        {
            get { return (FontStyleEnh)GetValue(DaysFontStyleEnhProperty); }
            set { SetValue(DaysFontStyleEnhProperty, value); }
        }

        [Category("Calendar")]
        public HorizontalAlignment NumbersHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(NumbersHorizontalAlignmentProperty); }
            set { SetValue(NumbersHorizontalAlignmentProperty, value); }
        }
        [Category("Calendar")]
        public VerticalAlignment NumbersVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(NumbersVerticalAlignmentProperty); }
            set { SetValue(NumbersVerticalAlignmentProperty, value); }
        }
        [Category("Calendar")]
        public Double NumbersFontSize
        {
            get { return (Double)GetValue(NumbersFontSizeProperty); }
            set { SetValue(NumbersFontSizeProperty, value); }
        }
        [Category("Calendar")]
        public Brush NumbersForeground
        {
            get { return (Brush)GetValue(NumbersForegroundProperty); }
            set { SetValue(NumbersForegroundProperty, value); }
        }
        [Category("Calendar")]
        public FontFamily NumbersFontFamily
        {
            get { return (FontFamily)GetValue(NumbersFontFamilyProperty); }
            set { SetValue(NumbersFontFamilyProperty, value); }
        }
        [Category("Calendar")]
        public FontStyleEnh NumbersFontStyleEnh
        {
            get { return (FontStyleEnh)GetValue(NumbersFontStyleEnhProperty); }
            set { SetValue(NumbersFontStyleEnhProperty, value); }
        }

        public CalendarControl()
        {
            // Must come first: the named elements title, date, day, month and daysGrid used below
            // and in RebuildCalendar are created here.
            InitializeComponent();
            // Fires OnFirstDayOfWeekChanged, and with it a rebuild, only when the culture's day
            // differs from the Monday default; as a local value it is replaced if FirstDayOfWeek
            // is later set in markup or code.
            FirstDayOfWeek = DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek;

            // The title and date text blocks share TitleFontStyleEnh; each of the three target
            // properties gets a separate binding because a binding has a single converter.
            BindingHelper.SetBinding(TitleFontStyleEnhProperty, this, title, TextBlock.FontWeightProperty,
                new FontStyleEnhToFontWeightConverter(), TitleFontStyleEnh);
            BindingHelper.SetBinding(TitleFontStyleEnhProperty, this, title, TextBlock.FontStyleProperty,
                new FontStyleEnhToFontStyleConverter(), TitleFontStyleEnh);
            BindingHelper.SetBinding(TitleFontStyleEnhProperty, this, title, TextBlock.TextDecorationsProperty,
                new FontStyleEnhToTextDecorationsConverter(), TitleFontStyleEnh);
            BindingHelper.SetBinding(TitleFontStyleEnhProperty, this, date, TextBlock.FontWeightProperty,
                new FontStyleEnhToFontWeightConverter(), TitleFontStyleEnh);
            BindingHelper.SetBinding(TitleFontStyleEnhProperty, this, date, TextBlock.FontStyleProperty,
                new FontStyleEnhToFontStyleConverter(), TitleFontStyleEnh);
            BindingHelper.SetBinding(TitleFontStyleEnhProperty, this, date, TextBlock.TextDecorationsProperty,
                new FontStyleEnhToTextDecorationsConverter(), TitleFontStyleEnh);
            // Makes sure the cells exist even when the culture's first day equals the default and
            // no callback ran above.
            RebuildCalendar();
        }

        /// <summary>
        /// Shared entry point for every rebuilding change; it throws away all cells, so the
        /// per-cell bindings are created afresh each time.
        /// </summary>
        private void RebuildCalendar()
        {
            daysGrid.Children.Clear();
            // Both panels are collapsed first so only the branch that matches CalendarType becomes
            // visible; a CalendarType outside the three cases leaves both collapsed and daysGrid
            // empty.
            day.Visibility = Visibility.Collapsed;
            month.Visibility = Visibility.Collapsed;
            // Restores the 150 by 150 size because BuildWeekCalendar changes month.Width or
            // month.Height; without it, a switch back to month view would keep the week layout's
            // size.
            month.Width = 150;
            month.Height = 150;
            switch (this.CalendarType)
            {
                case CalendarType.Day:
                    day.Visibility = Visibility.Visible;
                    BuildDayCalendar();
                    break;
                case CalendarType.Week:
                    month.Visibility = Visibility.Visible;
                    BuildWeekCalendar();
                    break;
                case CalendarType.Month:
                    month.Visibility = Visibility.Visible;
                    BuildMonthCalendar();
                    break;
            }
        }

        private void BuildDayCalendar()
        {
            // "D" is the culture's long date pattern; with Offset 1 the panel shows the day after
            // DateTime, with Offset -1 the day before.
            date.Text = DateTime.AddDays(Offset).ToString("D");
        }

        /// <summary>
        /// Shows the seven days starting at the latest FirstDayOfWeek on or before DateTime, either
        /// as a vertical list or as a two-row strip.
        /// </summary>
        private void BuildWeekCalendar()
        {
            var current = DateTime;
            var targetDayOfWeek = FirstDayOfWeek;
            // Steps back one day per pass until the weekday matches, so at most six passes: a
            // Wednesday with FirstDayOfWeek Monday goes back two days.
            while (current.DayOfWeek != targetDayOfWeek)
                current = new DateTime(current.Ticks - new TimeSpan(1, 0, 0, 0).Ticks);
            // The title follows the week's first day, so a week that starts in one month and ends
            // in the next is titled with the earlier month.
            title.Text = current.ToString(YearIsVisible ? "Y" : "MMMM");
            // Only the landscape branch reads these names; the portrait list formats each date
            // with a resource pattern instead.
            var dayNames = DateTimeFormatInfo.CurrentInfo.DayNames;
            switch (DayType)
            {
                case DayType.SmallDays:
                    dayNames = DateTimeFormatInfo.CurrentInfo.ShortestDayNames;
                    break;
                case DayType.MediumDays:
                    dayNames = DateTimeFormatInfo.CurrentInfo.AbbreviatedDayNames;
                    break;
            }
            if (!IsLandscape)
            {
                // NaN is WPF's Auto size, so the panel's width follows the list's content.
                month.Width = double.NaN;
                daysGrid.Rows = 7;
                daysGrid.Columns = 1;
                for (var i = 0; i < 7; i++)
                {
                    // The text comes entirely from the "dayPatern" string in the control's
                    // resources applied to the date, so changing that resource changes what each
                    // row shows.
                    var currentDayOfWeek = current.ToString((string)Resources["dayPatern"]);
                    // Only the first character is upper-cased, using invariant rules, and only for
                    // strings longer than two characters; two-letter forms stay as the culture
                    // gives them.
                    if (currentDayOfWeek.Length > 2)
                        currentDayOfWeek = char.ToUpperInvariant(currentDayOfWeek[0]) +
                            currentDayOfWeek.Substring(1, currentDayOfWeek.Length - 1);
                    // A ready TextBlock is passed, so CreateContentControl uses it unchanged and
                    // element1.Content is that TextBlock for the TextDecorations binding below.
                    var element1 = CreateContentControl(new TextBlock(new Run(currentDayOfWeek)));
                    BindingHelper.SetBinding(DaysHorizontalAlignmentProperty, this, element1, Control.HorizontalContentAlignmentProperty);
                    BindingHelper.SetBinding(DaysVerticalAlignmentProperty, this, element1, Control.VerticalContentAlignmentProperty);
                    BindingHelper.SetBinding(DaysFontSizeProperty, this, element1, Control.FontSizeProperty);
                    BindingHelper.SetBinding(DaysForegroundProperty, this, element1, Control.ForegroundProperty);
                    BindingHelper.SetBinding(DaysFontFamilyProperty, this, element1, Control.FontFamilyProperty);
                    BindingHelper.SetBinding(DaysFontStyleEnhProperty, this, element1, Control.FontWeightProperty,
                        new FontStyleEnhToFontWeightConverter(), DaysFontStyleEnh);
                    BindingHelper.SetBinding(DaysFontStyleEnhProperty, this, element1, Control.FontStyleProperty,
                        new FontStyleEnhToFontStyleConverter(), DaysFontStyleEnh);
                    // TextDecorations is bound on the inner TextBlock because ContentControl has
                    // no such property; the font properties set on the ContentControl are
                    // inherited by its content.
                    BindingHelper.SetBinding(DaysFontStyleEnhProperty, this, element1.Content as TextBlock, TextBlock.TextDecorationsProperty,
                        new FontStyleEnhToTextDecorationsConverter(), DaysFontStyleEnh);
                    // With column 1 every cell is the last in its row, so InitContentControl
                    // passes 0 instead of 0.5 for each cell's right side.
                    InitContentControl(element1, 1);
                    daysGrid.Children.Add(element1);
                    current = current.AddDays(1.0);
                }
            }
            else
            {
                // Two rows of seven: the weekday names first, then the day numbers of the same
                // seven dates.
                month.Height = 50;
                daysGrid.Rows = 2;
                // Générer les titres de colonnes
                daysGrid.Columns = 7;
                // DayNames arrays start at Sunday, matching DayOfWeek where Sunday is 0, so index
                // (i + FirstDayOfWeek) % 7 rotates the header: with Monday (1), i = 0 picks Monday
                // and i = 6 wraps to index 0, Sunday.
                for (var i = 0; i < dayNames.Length; i++)
                {
                    // définition du titre de la colonne
                    var dayName = dayNames[(i + (int)FirstDayOfWeek) % dayNames.Length];
                    if (dayName.Length > 2)
                        dayName = char.ToUpperInvariant(dayName[0]) +
                            dayName.Substring(1, dayName.Length - 1);
                    // A string is wrapped in a TextBlock by CreateContentControl, which gives the
                    // TextDecorations binding below its target.
                    var element1 = CreateContentControl(dayName);
                    BindingHelper.SetBinding(DaysHorizontalAlignmentProperty, this, element1, Control.HorizontalContentAlignmentProperty);
                    BindingHelper.SetBinding(DaysVerticalAlignmentProperty, this, element1, Control.VerticalContentAlignmentProperty);
                    BindingHelper.SetBinding(DaysFontSizeProperty, this, element1, Control.FontSizeProperty);
                    BindingHelper.SetBinding(DaysForegroundProperty, this, element1, Control.ForegroundProperty);
                    BindingHelper.SetBinding(DaysFontFamilyProperty, this, element1, Control.FontFamilyProperty);
                    BindingHelper.SetBinding(DaysFontStyleEnhProperty, this, element1, Control.FontWeightProperty,
                        new FontStyleEnhToFontWeightConverter(), DaysFontStyleEnh);
                    BindingHelper.SetBinding(DaysFontStyleEnhProperty, this, element1, Control.FontStyleProperty,
                        new FontStyleEnhToFontStyleConverter(), DaysFontStyleEnh);
                    BindingHelper.SetBinding(DaysFontStyleEnhProperty, this, element1.Content as TextBlock, TextBlock.TextDecorationsProperty,
                        new FontStyleEnhToTextDecorationsConverter(), DaysFontStyleEnh);
                    // With 7 columns, every seventh cell counts as the last in its row and gets 0
                    // on its right side.
                    InitContentControl(element1, 7);
                    daysGrid.Children.Add(element1);
                }

                // Continues from the week's first day, so the numbers can cross a month boundary,
                // for example 30, 31, 1, 2; only the day of the month is shown.
                for (var i = 0; i < 7; i++)
                {
                    var element1 = CreateContentControl(current.Day.ToString());
                    BindingHelper.SetBinding(NumbersHorizontalAlignmentProperty, this, element1, Control.HorizontalContentAlignmentProperty);
                    BindingHelper.SetBinding(NumbersVerticalAlignmentProperty, this, element1, Control.VerticalContentAlignmentProperty);
                    BindingHelper.SetBinding(NumbersFontSizeProperty, this, element1, Control.FontSizeProperty);
                    BindingHelper.SetBinding(NumbersForegroundProperty, this, element1, Control.ForegroundProperty);
                    BindingHelper.SetBinding(NumbersFontFamilyProperty, this, element1, Control.FontFamilyProperty);
                    BindingHelper.SetBinding(NumbersFontStyleEnhProperty, this, element1, Control.FontWeightProperty,
                        new FontStyleEnhToFontWeightConverter(), NumbersFontStyleEnh);
                    BindingHelper.SetBinding(NumbersFontStyleEnhProperty, this, element1, Control.FontStyleProperty,
                        new FontStyleEnhToFontStyleConverter(), NumbersFontStyleEnh);
                    BindingHelper.SetBinding(NumbersFontStyleEnhProperty, this, element1.Content as TextBlock, TextBlock.TextDecorationsProperty,
                        new FontStyleEnhToTextDecorationsConverter(), NumbersFontStyleEnh);
                    InitContentControl(element1, 7);
                    daysGrid.Children.Add(element1);
                    current = current.AddDays(1.0);
                }
            }
        }

        /// <summary>
        /// Lays out a header of weekday names, leading blanks, the day numbers and trailing blanks
        /// for the month of DateTime, transposed when IsLandscape is true.
        /// </summary>
        private void BuildMonthCalendar()
        {
            var current = DateTime;
            // DateTime.Month here reads the DateTime property, because C# binds the name to the
            // property for instance members, so this is day 1 of the displayed month.
            var firstDayOfMonth = new DateTime(current.Year, DateTime.Month, 1);
            title.Text = firstDayOfMonth.ToString(YearIsVisible ? "Y" : "MMMM");
            // Number of blank cells before day 1, kept in 0..6: a month starting Wednesday (3)
            // with FirstDayOfWeek Monday (1) gives 2, and one starting Sunday (0) gives -1,
            // corrected to 6.
            var dayWeekOffset = (int)firstDayOfMonth.DayOfWeek - (int)FirstDayOfWeek;
            if (dayWeekOffset < 0)
                dayWeekOffset = dayWeekOffset + 7;
            // This local named month hides the month panel field for the rest of the method, so
            // this.month is needed here to reach the panel.
            var month = DateTime;
            // Here DateTime.DaysInMonth is the static method of the type, whereas DateTime.Month
            // is the property's month.
            var numberOfDays = DateTime.DaysInMonth(month.Year, DateTime.Month);
            // Weeks needed are the ceiling of (offset + days) / 7, plus one header line: offset 2
            // and 31 days give 33, which is 4 weeks with remainder 5, so 5 weeks, 6 rows and 7
            // columns in portrait, or 7 rows and 6 columns in landscape.
            daysGrid.Rows = this.IsLandscape == true ?
                7 : 1 + (dayWeekOffset + numberOfDays) / 7 +
                ((dayWeekOffset + numberOfDays) % 7 == 0 ? 0 : 1);
            daysGrid.Columns = this.IsLandscape == true ?
                1 + (dayWeekOffset + numberOfDays) / 7 + ((dayWeekOffset + numberOfDays) % 7 == 0 ? 0 : 1) : 7;
            var dayNames = DateTimeFormatInfo.CurrentInfo.DayNames;
            switch (this.DayType)
            {
                case DayType.SmallDays:
                    dayNames = DateTimeFormatInfo.CurrentInfo.ShortestDayNames;
                    break;
                case DayType.MediumDays:
                    dayNames = DateTimeFormatInfo.CurrentInfo.AbbreviatedDayNames;
                    break;
            }
            // Préparation de la grille de dates
            var datesList = new List<UIElement>();
            // Cells are collected in portrait reading order, row by row, so the same list can be
            // laid out directly or transposed; the culture arrays hold seven names, giving one
            // full header row.
            for (var i = 0; i < dayNames.Length; i++)
            {
                // définition du titre de la colonne
                var dayName = dayNames[(i + (int)FirstDayOfWeek) % dayNames.Length];
                if (dayName.Length > 2)
                    dayName = char.ToUpperInvariant(dayName[0]) +
                        dayName.Substring(1, dayName.Length - 1);
                var element1 = CreateContentControl(dayName);
                BindingHelper.SetBinding(DaysHorizontalAlignmentProperty, this, element1, Control.HorizontalContentAlignmentProperty);
                BindingHelper.SetBinding(DaysVerticalAlignmentProperty, this, element1, Control.VerticalContentAlignmentProperty);
                BindingHelper.SetBinding(DaysFontSizeProperty, this, element1, Control.FontSizeProperty);
                BindingHelper.SetBinding(DaysForegroundProperty, this, element1, Control.ForegroundProperty);
                BindingHelper.SetBinding(DaysFontFamilyProperty, this, element1, Control.FontFamilyProperty);
                BindingHelper.SetBinding(DaysFontStyleEnhProperty, this, element1, Control.FontWeightProperty,
                        new FontStyleEnhToFontWeightConverter(), DaysFontStyleEnh);
                BindingHelper.SetBinding(DaysFontStyleEnhProperty, this, element1, Control.FontStyleProperty,
                    new FontStyleEnhToFontStyleConverter(), DaysFontStyleEnh);
                BindingHelper.SetBinding(DaysFontStyleEnhProperty, this, element1.Content as TextBlock, TextBlock.TextDecorationsProperty,
                    new FontStyleEnhToTextDecorationsConverter(), DaysFontStyleEnh);
                datesList.Add(element1);
            }
            // Leading blanks hold null content; they get the cell style and a border but no font
            // bindings.
            for (var i = 0; i < dayWeekOffset; i++)
                datesList.Add(CreateContentControl(null));
            // With 7 header cells in the list, datesList.Count % 7 equals (dayWeekOffset +
            // numberOfDays) % 7, so the padding after this loop adds 7 minus that remainder: 33
            // cells of offset and days leave remainder 5 and get 2 blanks, 42 cells in all.
            for (var i = 0; i < numberOfDays; i++)
            {
                var element1 = CreateContentControl((i + 1).ToString());
                BindingHelper.SetBinding(NumbersHorizontalAlignmentProperty, this, element1, Control.HorizontalContentAlignmentProperty);
                BindingHelper.SetBinding(NumbersVerticalAlignmentProperty, this, element1, Control.VerticalContentAlignmentProperty);
                BindingHelper.SetBinding(NumbersFontSizeProperty, this, element1, Control.FontSizeProperty);
                BindingHelper.SetBinding(NumbersForegroundProperty, this, element1, Control.ForegroundProperty);
                BindingHelper.SetBinding(NumbersFontFamilyProperty, this, element1, Control.FontFamilyProperty);
                BindingHelper.SetBinding(NumbersFontStyleEnhProperty, this, element1, Control.FontWeightProperty,
                        new FontStyleEnhToFontWeightConverter(), NumbersFontStyleEnh);
                BindingHelper.SetBinding(NumbersFontStyleEnhProperty, this, element1, Control.FontStyleProperty,
                    new FontStyleEnhToFontStyleConverter(), NumbersFontStyleEnh);
                BindingHelper.SetBinding(NumbersFontStyleEnhProperty, this, element1.Content as TextBlock, TextBlock.TextDecorationsProperty,
                    new FontStyleEnhToTextDecorationsConverter(), NumbersFontStyleEnh);
                datesList.Add(element1);
            }
            // Completer la première et dernière semaine du mois
            if (datesList.Count % 7 != 0)
                for (var i = (dayWeekOffset + numberOfDays) % 7; i < 7; i++)
                    datesList.Add(CreateContentControl(null));
            // Remplir la grille
            if (this.IsLandscape)
            {
                // Children are added weekday by weekday: list index i * 7 + j is weekday j of list
                // row i, where row 0 is the header, so each weekday contributes Count / 7
                // children, the same number as Columns set above.
                for (var j = 0; j < 7; j++)
                    for (var i = 0; i < datesList.Count / 7; i++)
                    {
                        var e = datesList[i * 7 + j] as ContentControl;
                        // The cells per grid row in landscape are Count / 7, so that is the column
                        // count InitContentControl uses to detect the last cell of a row.
                        InitContentControl(e, datesList.Count / 7);
                        daysGrid.Children.Add(e);
                    }
            }
            else
            {
                // In portrait the list is already in row order, and each row has 7 cells.
                for (var i = 0; i < datesList.Count; i++)
                {
                    var e = datesList[i] as ContentControl;
                    InitContentControl(e, 7);
                    daysGrid.Children.Add(e);
                }
            }
        }

        /// <summary>
        /// Strings are wrapped in a TextBlock with a Run so TextDecorations can be bound on the
        /// TextBlock; other content, including null for blank cells and a ready TextBlock, is used
        /// as is. The style comes from the "ContentControlStyleDay" resource and is null if that
        /// key is absent.
        /// </summary>
        private ContentControl CreateContentControl(object content)
        {
            return new ContentControl()
            {
                Content = (content is string) ?
                  new TextBlock(new Run(content as string)) : content,
                Style = Resources["ContentControlStyleDay"] as Style
            };
        }

        /// <summary>
        /// Must run before the cell is added to daysGrid, because daysGrid.Children.Count is taken
        /// as this cell's index; column is the number of cells per grid row.
        /// </summary>
        private void InitContentControl(ContentControl contentControl, int column)
        {
            // The cell is the last in its row when index + 1 is a multiple of column: with 7
            // columns and 6 children already added, index 6 gives 7 % 7 == 0.
            var right = ((daysGrid.Children.Count + 1) % column) == 0;
            var left = 0.0;
            // Zero only for cells of the first row while the title is hidden; every other cell
            // gets 0.5.
            var top = !TitleIsVisible && daysGrid.Children.Count < column ? 0.0 : 0.5;
            var bottom = right ? 0.0 : 0.5;
            var reserved = 0.0;
            // The border colour follows StrokeColor for the life of the cell.
            BindingHelper.SetBinding(StrokeColorProperty, this, contentControl, Control.BorderBrushProperty);
            var thicknessBinding = new MultiBinding();
            thicknessBinding.Mode = BindingMode.OneWay;
            // Source is set to this control, so the path resolves against the control itself and
            // not the cell's DataContext.
            var bindingVerticalStrokeThickness = new Binding(VerticalStrokeThicknessProperty.Name);
            bindingVerticalStrokeThickness.Source = this;
            thicknessBinding.Bindings.Add(bindingVerticalStrokeThickness);
            var bindingHorizontalStrokeThickness = new Binding(HorizontalStrokeThicknessProperty.Name);
            bindingHorizontalStrokeThickness.Source = this;
            thicknessBinding.Bindings.Add(bindingHorizontalStrokeThickness);
            // The converter receives the vertical stroke thickness, then the horizontal one, plus
            // the per-side parameter below; how it combines them is defined in
            // MultiThicknessToThicknessConverter.
            thicknessBinding.Converter = new MultiThicknessToThicknessConverter();
            // Thickness takes left, top, right and bottom in that order, so the value held in
            // bottom fills the Right slot and reserved fills the Bottom slot.
            thicknessBinding.ConverterParameter = new Thickness(left, top, bottom, reserved);
            contentControl.SetBinding(Control.BorderThicknessProperty, thicknessBinding);
        }
    }
}
