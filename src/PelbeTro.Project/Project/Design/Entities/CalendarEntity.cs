/*
 * Places a calendar inside a design entity. The entity holds every calendar setting as a
 * dependency property, and a CalendarControl hosted in a Viewbox draws it. The constructor creates
 * the Viewbox, makes it the only visual child and installs the control; the control's property
 * setter ties each control property to the entity property of the same name. Layout overrides hand
 * measure and arrange to the Viewbox, so the calendar is stretched to the entity's Width and
 * Height. UpdateContent passes the document element's repeat index into the control for month
 * calendars. Save writes the whole entity as XAML under an Entity.Calendar element, and Load
 * parses that XAML into a temporary entity and copies its values back one property at a time.
 */
#region using

using System;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;

using PelbeTro.Controls;
using PelbeTro.Plugin;
using PelbeTro.Utilities.Helpers;

#endregion

namespace PelbeTro.Project.Design.Entities
{
    /// <summary>
    /// Rectangle here is the base class that supplies the virtual Save, Load, UpdateContent and
    /// UpdateDefaultValues members overridden below, and the StrokeColor property that Load also
    /// copies.
    /// </summary>
    public class CalendarEntity : Rectangle
    {
        #region Dependency properties

        /// <summary>
        /// DateTime.Today in the metadata is read once, when the static field is initialised, so
        /// the default is the date on which the type was first used, not the date at each later
        /// read. The Argument attribute carries the Name, Category and ControlType values for this
        /// property.
        /// </summary>
        [Argument(Name = "name_DateTime", ControlType = "DatePicker", Category = "category_Calendar")]
        public static readonly DependencyProperty DateTimeProperty = DependencyProperty.Register("DateTime", typeof(DateTime), typeof(CalendarEntity), new UIPropertyMetadata(DateTime.Today));
        public DateTime DateTime
        {
            get { return (DateTime)GetValue(DateTimeProperty); }
            set { SetValue(DateTimeProperty, value); }
        }

        /// <summary>
        /// Kept separate from the base StrokeColor: this brush is bound to the control's
        /// StrokeColorProperty, while StrokeColor is only copied in Load. Defaults to null.
        /// </summary>
        [Argument(Name = "name_StrokeColor", Category = "category_Calendar", ControlType = "ColorButtonSlider")]
        public static readonly DependencyProperty CalendarStrokeColorProperty = DependencyProperty.Register("CalendarStrokeColor", typeof(Brush), typeof(CalendarEntity), new UIPropertyMetadata(null));
        public Brush CalendarStrokeColor
        {
            get { return (Brush)GetValue(CalendarStrokeColorProperty); }
            set { SetValue(CalendarStrokeColorProperty, value); }
        }

        /// <summary>
        /// Both thickness properties default to 0.0. The attribute's Minimum of 0 and Maximum of
        /// 100 are not enforced by the registration, which has no validation callback, so code can
        /// still set values outside that range.
        /// </summary>
        [Argument(Name = "name_HorizontalStrokeThickness", Category = "category_Calendar", ControlType = "NumericUpDown", Minimum = 0d, Maximum = 100d, DefaultWidth=50)]
        public static readonly DependencyProperty HorizontalStrokeThicknessProperty = DependencyProperty.Register("HorizontalStrokeThickness", typeof(Double), typeof(CalendarEntity), new UIPropertyMetadata(0.0));
        public double HorizontalStrokeThickness
        {
            get { return (double)GetValue(HorizontalStrokeThicknessProperty); }
            set { SetValue(HorizontalStrokeThicknessProperty, value); }
        }

        [Argument(Name = "name_VerticalStrokeThickness", Category = "category_Calendar", ControlType = "NumericUpDown", Minimum = 0d, Maximum = 100d, DefaultWidth = 50)]
        public static readonly DependencyProperty VerticalStrokeThicknessProperty = DependencyProperty.Register("VerticalStrokeThickness", typeof(Double), typeof(CalendarEntity), new UIPropertyMetadata(0.0));
        public double VerticalStrokeThickness
        {
            get { return (double)GetValue(VerticalStrokeThicknessProperty); }
            set { SetValue(VerticalStrokeThicknessProperty, value); }
        }

        /// <summary>
        /// Defaults to month, and only the month value makes UpdateContent pass the repeat index to
        /// the control.
        /// </summary>
        [Argument(Name = "name_Type", Category = "category_Calendar", ControlType = "ComboBox")]
        public static readonly DependencyProperty CalendarTypeProperty = DependencyProperty.Register("CalendarType", typeof(CalendarType), typeof(CalendarEntity), new UIPropertyMetadata(CalendarType.month));
        public CalendarType CalendarType
        {
            get { return (CalendarType)GetValue(CalendarTypeProperty); }
            set { SetValue(CalendarTypeProperty, value); }
        }

        [Argument(Name = "name_Landscape", Category = "category_Calendar", ControlType = "CheckBox")]
        public static readonly DependencyProperty IsLandscapeProperty = DependencyProperty.Register("IsLandscape", typeof(Boolean), typeof(CalendarEntity), new UIPropertyMetadata(false));
        public bool IsLandscape
        {
            get { return (bool)GetValue(IsLandscapeProperty); }
            set { SetValue(IsLandscapeProperty, value); }
        }

        /// <summary>
        /// The Sunday default is a fixed value and is not taken from the current culture.
        /// </summary>
        [Argument(Name = "name_FirstDayOfWeek", Category = "category_Calendar", ControlType = "ComboBox")]
        public static readonly DependencyProperty FirstDayOfWeekProperty = DependencyProperty.Register("FirstDayOfWeek", typeof(DayOfWeek), typeof(CalendarEntity), new UIPropertyMetadata(DayOfWeek.Sunday));
		public DayOfWeek FirstDayOfWeek
        {
            get { return (DayOfWeek)GetValue(FirstDayOfWeekProperty); }
            set { SetValue(FirstDayOfWeekProperty, value); }
        }

        /// <summary>
        /// The title and year flags both start as false. The control receives them through the
        /// bindings made in the CalendarControl setter.
        /// </summary>
        [Argument(Name = "name_Title", Category = "category_Calendar_Text", Subcategory="category_Title", ControlType = "CheckBox")]
        public static readonly DependencyProperty TitleIsVisibleProperty = DependencyProperty.Register("TitleIsVisible", typeof(bool), typeof(CalendarEntity), new UIPropertyMetadata(false));
        public bool TitleIsVisible
        {
            get { return (bool)GetValue(TitleIsVisibleProperty); }
            set { SetValue(TitleIsVisibleProperty, value); }
        }

        [Argument(Name = "name_Year", Category = "category_Calendar_Text", Subcategory = "category_Title", ControlType = "CheckBox")]
        public static readonly DependencyProperty YearIsVisibleProperty = DependencyProperty.Register("YearIsVisible", typeof(bool), typeof(CalendarEntity), new UIPropertyMetadata(false));
        public bool YearIsVisible
        {
            get { return (bool)GetValue(YearIsVisibleProperty); }
            set { SetValue(YearIsVisibleProperty, value); }
        }

        /// <summary>
        /// Only the horizontal alignment carries the AlignmentBox attribute; its vertical partner
        /// below has no Argument attribute at all. The same pairing repeats for the Days and
        /// Numbers groups.
        /// </summary>
        [Argument(Name = "name_Alignment",ControlType="AlignmentBox", Category = "category_Calendar_Text", Subcategory = "category_Title")]
        public static readonly DependencyProperty TitleHorizontalAlignmentProperty = DependencyProperty.Register("TitleHorizontalAlignment", typeof(HorizontalAlignment), typeof(CalendarEntity), new UIPropertyMetadata(HorizontalAlignment.Center));
        public HorizontalAlignment TitleHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(TitleHorizontalAlignmentProperty); }
            set { SetValue(TitleHorizontalAlignmentProperty, value); }
        }

        /// <summary>
        /// Defaults to Center like its horizontal partner. Although it has no attribute, it is
        /// still bound to the control and restored in Load.
        /// </summary>
        public static readonly DependencyProperty TitleVerticalAlignmentProperty = DependencyProperty.Register("TitleVerticalAlignment", typeof(VerticalAlignment), typeof(CalendarEntity), new UIPropertyMetadata(VerticalAlignment.Center));
        public VerticalAlignment TitleVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(TitleVerticalAlignmentProperty); }
            set { SetValue(TitleVerticalAlignmentProperty, value); }
        }

        [Argument(Name = "name_fontStyle", Category = "category_Calendar_Text", Subcategory = "category_Title", ControlType = "FontStyleControl")]
        public static readonly DependencyProperty TitleFontStyleEnhProperty = DependencyProperty.Register("TitleFontStyleEnh", typeof(FontStyleEnh), typeof(CalendarEntity), new UIPropertyMetadata(FontStyleEnh.None));
        public FontStyleEnh TitleFontStyleEnh
        {
            get { return (FontStyleEnh)GetValue(TitleFontStyleEnhProperty); }
            set { SetValue(TitleFontStyleEnhProperty, value); }
        }

        /// <summary>
        /// The registered default is 0.0. The Minimum of 4 and Maximum of 300 in the attribute are
        /// not checked by the registration, which has no validation callback. The same holds for
        /// the Days and Numbers font sizes.
        /// </summary>
        [Argument(Name = "name_fontSize", Category = "category_Calendar_Text", Subcategory = "category_Title", ControlType = "NumericUpDown", Minimum = 4.0d, Maximum = 300.0d, DefaultWidth=50)]
        public static readonly DependencyProperty TitleFontSizeProperty = DependencyProperty.Register("TitleFontSize", typeof(Double), typeof(CalendarEntity), new UIPropertyMetadata((Double)0.0));
        public Double TitleFontSize
        {
            get { return (Double)GetValue(TitleFontSizeProperty); }
            set { SetValue(TitleFontSizeProperty, value); }
        }

        /// <summary>
        /// Font families and foreground brushes default to null in the title, days and numbers
        /// groups alike.
        /// </summary>
        [Argument(Name = "name_fontFamily", Category = "category_Calendar_Text", Subcategory = "category_Title", ControlType = "FontComboBox")]
        public static readonly DependencyProperty TitleFontFamilyProperty = DependencyProperty.Register("TitleFontFamily", typeof(FontFamily), typeof(CalendarEntity), new UIPropertyMetadata(null));
        public FontFamily TitleFontFamily
        {
            get { return (FontFamily)GetValue(TitleFontFamilyProperty); }
            set { SetValue(TitleFontFamilyProperty, value); }
        }

        [Argument(Name = "name_foreground", Category = "category_Calendar_Text", Subcategory = "category_Title", ControlType = "ColorButtonSlider")]
        public static readonly DependencyProperty TitleForegroundProperty = DependencyProperty.Register("TitleForeground", typeof(Brush), typeof(CalendarEntity), new UIPropertyMetadata(null));
        public Brush TitleForeground
        {
            get { return (Brush)GetValue(TitleForegroundProperty); }
            set { SetValue(TitleForegroundProperty, value); }
        }

        /// <summary>
        /// Defaults to short3.
        /// </summary>
        [Argument(Name = "name_DayType", Category = "category_Calendar_Text", Subcategory = "category_Days", ControlType = "ComboBox")]
        public static readonly DependencyProperty DayTypeProperty = DependencyProperty.Register("DayType", typeof(DayType), typeof(CalendarEntity), new UIPropertyMetadata(DayType.short3));
		public DayType DayType
        {
            get { return (DayType)GetValue(DayTypeProperty); }
            set { SetValue(DayTypeProperty, value); }
        }

        [Argument(Name = "name_Alignment", ControlType = "AlignmentBox", Category = "category_Calendar_Text", Subcategory = "category_Days")]
        public static readonly DependencyProperty DaysHorizontalAlignmentProperty = DependencyProperty.Register("DaysHorizontalAlignment", typeof(HorizontalAlignment), typeof(CalendarEntity), new UIPropertyMetadata(HorizontalAlignment.Center));
        public HorizontalAlignment DaysHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(DaysHorizontalAlignmentProperty); }
            set { SetValue(DaysHorizontalAlignmentProperty, value); }
        }

        public static readonly DependencyProperty DaysVerticalAlignmentProperty = DependencyProperty.Register("DaysVerticalAlignment", typeof(VerticalAlignment), typeof(CalendarEntity), new UIPropertyMetadata(VerticalAlignment.Center));
        public VerticalAlignment DaysVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(DaysVerticalAlignmentProperty); }
            set { SetValue(DaysVerticalAlignmentProperty, value); }
        }

        [Argument(Name = "name_fontStyle", Category = "category_Calendar_Text", Subcategory = "category_Days", ControlType = "FontStyleControl")]
        public static readonly DependencyProperty DaysFontStyleEnhProperty = DependencyProperty.Register("DaysFontStyleEnh", typeof(FontStyleEnh), typeof(CalendarEntity), new UIPropertyMetadata(FontStyleEnh.None));
        public FontStyleEnh DaysFontStyleEnh
        {
            get { return (FontStyleEnh)GetValue(DaysFontStyleEnhProperty); }
            set { SetValue(DaysFontStyleEnhProperty, value); }
        }

        [Argument(Name = "name_fontSize", Category = "category_Calendar_Text", Subcategory = "category_Days", ControlType = "NumericUpDown", Minimum = 4.0d, Maximum = 300.0d, DefaultWidth=50)]
        public static readonly DependencyProperty DaysFontSizeProperty = DependencyProperty.Register("DaysFontSize", typeof(Double), typeof(CalendarEntity), new UIPropertyMetadata((Double)0.0));
        public Double DaysFontSize
        {
            get { return (Double)GetValue(DaysFontSizeProperty); }
            set { SetValue(DaysFontSizeProperty, value); }
        }

        [Argument(Name = "name_fontFamily", Category = "category_Calendar_Text", Subcategory = "category_Days", ControlType = "FontComboBox")]
        public static readonly DependencyProperty DaysFontFamilyProperty = DependencyProperty.Register("DaysFontFamily", typeof(FontFamily), typeof(CalendarEntity), new UIPropertyMetadata(null));
        public FontFamily DaysFontFamily
        {
            get { return (FontFamily)GetValue(DaysFontFamilyProperty); }
            set { SetValue(DaysFontFamilyProperty, value); }
        }

        [Argument(Name = "name_foreground", Category = "category_Calendar_Text", Subcategory = "category_Days", ControlType = "ColorButtonSlider")]
        public static readonly DependencyProperty DaysForegroundProperty = DependencyProperty.Register("DaysForeground", typeof(Brush), typeof(CalendarEntity), new UIPropertyMetadata(null));
        public Brush DaysForeground
        {
            get { return (Brush)GetValue(DaysForegroundProperty); }
            set { SetValue(DaysForegroundProperty, value); }
        }

        [Argument(Name = "name_Alignment", ControlType = "AlignmentBox", Category = "category_Calendar_Text", Subcategory = "category_Numbers")]
        public static readonly DependencyProperty NumbersHorizontalAlignmentProperty = DependencyProperty.Register("NumbersHorizontalAlignment", typeof(HorizontalAlignment), typeof(CalendarEntity), new UIPropertyMetadata(HorizontalAlignment.Center));
        public HorizontalAlignment NumbersHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(NumbersHorizontalAlignmentProperty); }
            set { SetValue(NumbersHorizontalAlignmentProperty, value); }
        }

        public static readonly DependencyProperty NumbersVerticalAlignmentProperty = DependencyProperty.Register("NumbersVerticalAlignment", typeof(VerticalAlignment), typeof(CalendarEntity), new UIPropertyMetadata(VerticalAlignment.Center));
        public VerticalAlignment NumbersVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(NumbersVerticalAlignmentProperty); }
            set { SetValue(NumbersVerticalAlignmentProperty, value); }
        }

        [Argument(Name = "name_fontStyle", Category = "category_Calendar_Text", Subcategory = "category_Numbers", ControlType = "FontStyleControl")]
        public static readonly DependencyProperty NumbersFontStyleEnhProperty = DependencyProperty.Register("NumbersFontStyleEnh", typeof(FontStyleEnh), typeof(CalendarEntity), new UIPropertyMetadata(FontStyleEnh.None));
        public FontStyleEnh NumbersFontStyleEnh
        {
            get { return (FontStyleEnh)GetValue(NumbersFontStyleEnhProperty); }
            set { SetValue(NumbersFontStyleEnhProperty, value); }
        }

        [Argument(Name = "name_fontSize", Category = "category_Calendar_Text", Subcategory = "category_Numbers", ControlType = "NumericUpDown", Minimum = 4.0d, Maximum = 300.0d, DefaultWidth=50)]
        public static readonly DependencyProperty NumbersFontSizeProperty = DependencyProperty.Register("NumbersFontSize", typeof(Double), typeof(CalendarEntity), new UIPropertyMetadata((Double)0.0));
        public Double NumbersFontSize
        {
            get { return (Double)GetValue(NumbersFontSizeProperty); }
            set { SetValue(NumbersFontSizeProperty, value); }
        }

        [Argument(Name = "name_fontFamily", Category = "category_Calendar_Text", Subcategory = "category_Numbers", ControlType = "FontComboBox")]
        public static readonly DependencyProperty NumbersFontFamilyProperty = DependencyProperty.Register("NumbersFontFamily", typeof(FontFamily), typeof(CalendarEntity), new UIPropertyMetadata(null));
        public FontFamily NumbersFontFamily
        {
            get { return (FontFamily)GetValue(NumbersFontFamilyProperty); }
            set { SetValue(NumbersFontFamilyProperty, value); }
        }

        [Argument(Name = "name_foreground", Category = "category_Calendar_Text", Subcategory = "category_Numbers", ControlType = "ColorButtonSlider")]
        public static readonly DependencyProperty NumbersForegroundProperty = DependencyProperty.Register("NumbersForeground", typeof(Brush), typeof(CalendarEntity), new UIPropertyMetadata(null));
        public Brush NumbersForeground
        {
            get { return (Brush)GetValue(NumbersForegroundProperty); }
            set { SetValue(NumbersForegroundProperty, value); }
        }
        #endregion

        #region Calendar

        /// <summary>
        /// Backing field for the hosted control. Write it only through the CalendarControl
        /// property, because its setter also moves the control into the Viewbox and binds it.
        /// </summary>
        private CalendarControl _calendarControl;
        /// <summary>
        /// The property shares its name with its type. Inside the setter,
        /// CalendarControl.XxxProperty still reaches the type's static dependency-property fields
        /// under C#'s same-name member lookup rule.
        /// </summary>
        private CalendarControl CalendarControl
        {
            get
            {
                return _calendarControl;
            }
            set
            {
				// Bindings on the outgoing control are cleared before the field is replaced, so a
				// discarded control stops following this entity's values. On the first assignment
				// the field is null and nothing is cleared.
				if (_calendarControl != null)
				{
					BindingOperations.ClearAllBindings(_calendarControl);
				}
                _calendarControl = value;
                // Replacing the Viewbox child detaches the previous control from the visual tree.
                // This relies on _viewbox already existing, which its field initialiser ensures.
                _viewbox.Child = _calendarControl;

                // One binding follows for each of the 28 entity dependency properties. Each pairs
                // the control's property with the entity's property of the same name, except
                // CalendarStrokeColor, which goes to the control's StrokeColorProperty. A new
                // entity property needs a matching line here, a copy line in Load and a property
                // on the control.
                BindingHelper.SetBinding(CalendarControl.DateTimeProperty, _calendarControl, this, DateTimeProperty);
                BindingHelper.SetBinding(CalendarControl.StrokeColorProperty, _calendarControl, this, CalendarStrokeColorProperty);
                BindingHelper.SetBinding(CalendarControl.HorizontalStrokeThicknessProperty, _calendarControl, this, HorizontalStrokeThicknessProperty);
                BindingHelper.SetBinding(CalendarControl.VerticalStrokeThicknessProperty, _calendarControl, this, VerticalStrokeThicknessProperty);
                BindingHelper.SetBinding(CalendarControl.CalendarTypeProperty, _calendarControl, this, CalendarTypeProperty);
                BindingHelper.SetBinding(CalendarControl.IsLandscapeProperty, _calendarControl, this, IsLandscapeProperty);
                BindingHelper.SetBinding(CalendarControl.FirstDayOfWeekProperty, _calendarControl, this, FirstDayOfWeekProperty);
                BindingHelper.SetBinding(CalendarControl.DayTypeProperty, _calendarControl, this, DayTypeProperty);

                BindingHelper.SetBinding(CalendarControl.TitleHorizontalAlignmentProperty, _calendarControl, this, TitleHorizontalAlignmentProperty);
                BindingHelper.SetBinding(CalendarControl.TitleVerticalAlignmentProperty, _calendarControl, this, TitleVerticalAlignmentProperty);
                BindingHelper.SetBinding(CalendarControl.TitleFontStyleEnhProperty, _calendarControl, this, TitleFontStyleEnhProperty);
                BindingHelper.SetBinding(CalendarControl.TitleFontSizeProperty, _calendarControl, this, TitleFontSizeProperty);
                BindingHelper.SetBinding(CalendarControl.TitleFontFamilyProperty, _calendarControl, this, TitleFontFamilyProperty);
                BindingHelper.SetBinding(CalendarControl.TitleForegroundProperty, _calendarControl, this, TitleForegroundProperty);
                BindingHelper.SetBinding(CalendarControl.TitleIsVisibleProperty, _calendarControl, this, TitleIsVisibleProperty);
                BindingHelper.SetBinding(CalendarControl.YearIsVisibleProperty, _calendarControl, this, YearIsVisibleProperty);

                BindingHelper.SetBinding(CalendarControl.DaysHorizontalAlignmentProperty, _calendarControl, this, DaysHorizontalAlignmentProperty);
                BindingHelper.SetBinding(CalendarControl.DaysVerticalAlignmentProperty, _calendarControl, this, DaysVerticalAlignmentProperty);
                BindingHelper.SetBinding(CalendarControl.DaysFontStyleEnhProperty, _calendarControl, this, DaysFontStyleEnhProperty);
                BindingHelper.SetBinding(CalendarControl.DaysFontSizeProperty, _calendarControl, this, DaysFontSizeProperty);
                BindingHelper.SetBinding(CalendarControl.DaysFontFamilyProperty, _calendarControl, this, DaysFontFamilyProperty);
                BindingHelper.SetBinding(CalendarControl.DaysForegroundProperty, _calendarControl, this, DaysForegroundProperty);

                BindingHelper.SetBinding(CalendarControl.NumbersHorizontalAlignmentProperty, _calendarControl, this, NumbersHorizontalAlignmentProperty);
                BindingHelper.SetBinding(CalendarControl.NumbersVerticalAlignmentProperty, _calendarControl, this, NumbersVerticalAlignmentProperty);
                BindingHelper.SetBinding(CalendarControl.NumbersFontStyleEnhProperty, _calendarControl, this, NumbersFontStyleEnhProperty);
                BindingHelper.SetBinding(CalendarControl.NumbersFontSizeProperty, _calendarControl, this, NumbersFontSizeProperty);
                BindingHelper.SetBinding(CalendarControl.NumbersFontFamilyProperty, _calendarControl, this, NumbersFontFamilyProperty);
                BindingHelper.SetBinding(CalendarControl.NumbersForegroundProperty, _calendarControl, this, NumbersForegroundProperty);
            }
        }
        #endregion

        /// <summary>
        /// Created at declaration, before any constructor body runs, and not reassigned in this
        /// class. The null checks in the layout overrides only matter if a derived class clears it.
        /// </summary>
        protected Viewbox _viewbox = new Viewbox();

        public CalendarEntity()
            : base()
        {
            Background = null;
            // Fill scales the calendar separately in each direction to match the Viewbox size, so
            // the aspect ratio follows the entity. For example, a control that measures 200 by 200
            // inside a 400 by 100 entity is stretched to twice its width and squashed to half its
            // height.
            _viewbox.Stretch = Stretch.Fill;
            // One-way bindings copy the entity's Width and Height to the Viewbox. Changes on the
            // Viewbox never flow back to the entity.
            BindingHelper.SetBinding("Width", this, _viewbox, WidthProperty, BindingMode.OneWay);
            BindingHelper.SetBinding("Height", this, _viewbox, HeightProperty, BindingMode.OneWay);
            // Registering the Viewbox as a visual child is what lets it render and be hit-tested.
            // VisualChildrenCount and GetVisualChild below must report it so that WPF can walk to
            // it.
            AddVisualChild(_viewbox);

            // The control is installed last, after the Viewbox is configured, because the setter
            // puts it into the Viewbox and binds it.
            CalendarControl = new CalendarControl();
        }

        #region Updates

        /// <summary>
        /// Empty override with no base call, so any defaults the base would apply are not applied
        /// to calendars.
        /// </summary>
        public override void UpdateDefaultValues()
        {
        }

        /// <summary>
        /// The base update runs first; month calendars are then given their position in the repeat
        /// sequence.
        /// </summary>
        public override void UpdateContent()
        {
            base.UpdateContent();
            if (CalendarType == CalendarType.month)
            {
                // Offset takes the element's repeat index directly, so a repeat index of 2 gives
                // Offset 2. Other calendar types keep whatever Offset the control already has.
                CalendarControl.Offset = DocElement.RepeatIndex;
                // Flagging NeedRepeatUpdate tells the document element to update its repeats
                // again, since the content now depends on the repeat index.
                DocElement.NeedRepeatUpdate = true;
            }
        }
        #endregion

        #region Layout

        protected override Size MeasureOverride(Size constraint)
        {
            // The base result is computed but is returned only when there is no Viewbox.
            Size size = base.MeasureOverride(constraint);
            if (_viewbox != null)
            {
                _viewbox.Measure(constraint);
                // When Width and Height are set, the bound values fix the Viewbox's desired size.
                // When they are NaN, the Viewbox sizes itself from the control's own desired size.
                return _viewbox.DesiredSize;
            }
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The base arrange decides the final size. The Viewbox is then placed at the entity's
            // top-left corner with exactly that size.
            Size entitySize = base.ArrangeOverride(finalSize);
            if (_viewbox != null)
            {
                _viewbox.Arrange(new Rect(entitySize));
            }
            return entitySize;
        }

        /// <summary>
        /// Reports one child, the Viewbox. This must stay consistent with GetVisualChild and with
        /// the AddVisualChild call in the constructor.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return _viewbox == null ? 0 : 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index == 0) return _viewbox;
            // Other indices fall through to the base, although with a count of 1 WPF only asks for
            // index 0.
            return base.GetVisualChild(index);
        }
        #endregion

        #region Save/Load

        /// <summary>
        /// The base writes its own data into element first. The calendar settings then go into a
        /// child element as a XAML string of this entire entity.
        /// </summary>
        public override void Save(Package package, XmlElement element)
        {
            base.Save(package, element);

            XmlElement xmlElement = element.OwnerDocument.CreateElement("Entity.Calendar");
            // XamlWriter.Save turns this entity's property values into XAML text, and assigning
            // InnerXml parses that text into child nodes of the new element.
            xmlElement.InnerXml = XamlWriter.Save(this);
            element.AppendChild(xmlElement);
        }
        /// <summary>
        /// Reverses Save: the base data is loaded first, and then any Entity.Calendar child
        /// supplies the calendar settings.
        /// </summary>
        public override void Load(Package package, XmlElement element)
        {
            base.Load(package, element);

            // The loop variable is typed XmlElement, so every child node must be an element; a
            // text or comment node would fail the cast. Elements with other names are ignored, and
            // if several Entity.Calendar children exist, the last one's values win.
            foreach (XmlElement itemElement in element.ChildNodes)
            {
                switch (itemElement.Name)
                {
                    case "Entity.Calendar":
                        {
                            // The XAML is parsed into a new, separate CalendarEntity. Its
                            // constructor runs and builds its own control, and this instance only
                            // reads values from it.
                            CalendarEntity entity = (CalendarEntity)PelbeTro.Utilities.Extensions.XamlReaderHelper.ParseChecked(itemElement.InnerXml);

                            // Values are copied one by one onto this instance so that its existing
                            // bindings push them into its own control, which stays in place.
                            DateTime = entity.DateTime;

                            // StrokeColor belongs to the base and is copied here alongside the
                            // calendar's own stroke settings.
                            StrokeColor = entity.StrokeColor;
                            CalendarStrokeColor = entity.CalendarStrokeColor;
                            HorizontalStrokeThickness = entity.HorizontalStrokeThickness;
                            VerticalStrokeThickness = entity.VerticalStrokeThickness;

                            TitleIsVisible = entity.TitleIsVisible;
                            YearIsVisible = entity.YearIsVisible;
                            CalendarType = entity.CalendarType;
                            IsLandscape = entity.IsLandscape;
                            FirstDayOfWeek = entity.FirstDayOfWeek;
                            DayType = entity.DayType;
                            TitleHorizontalAlignment = entity.TitleHorizontalAlignment;
                            TitleVerticalAlignment = entity.TitleVerticalAlignment;
                            TitleFontStyleEnh = entity.TitleFontStyleEnh;
                            TitleFontSize = entity.TitleFontSize;
                            TitleFontFamily = entity.TitleFontFamily;
                            TitleForeground = entity.TitleForeground;

                            DaysHorizontalAlignment = entity.DaysHorizontalAlignment;
                            DaysVerticalAlignment = entity.DaysVerticalAlignment;
                            DaysFontStyleEnh = entity.DaysFontStyleEnh;
                            DaysFontSize = entity.DaysFontSize;
                            DaysFontFamily = entity.DaysFontFamily;
                            DaysForeground = entity.DaysForeground;

                            NumbersHorizontalAlignment = entity.NumbersHorizontalAlignment;
                            NumbersVerticalAlignment = entity.NumbersVerticalAlignment;
                            NumbersFontStyleEnh = entity.NumbersFontStyleEnh;
                            NumbersFontSize = entity.NumbersFontSize;
                            NumbersFontFamily = entity.NumbersFontFamily;
                            NumbersForeground = entity.NumbersForeground;
                        }
                        break;
                }
            }
        }
        #endregion
    }
}
