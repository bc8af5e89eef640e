/*
 * Builds an editor control for one property of a dependency object, chosen by a type-name string,
 * and binds it two-way to that property with the object as binding source. The main CreateControl
 * overload walks an if/else chain in which the first matching name wins. It sets ranges or fixed
 * sizes per control, and for some names loads extra data or wires a second binding; the two
 * shorter overloads forward to it. After the chain, a non-empty style key is looked up in the
 * assembly's Generic.xaml and applied. Stroke files loaded for stroke pickers are kept in one
 * static cache shared by every call.
 */
namespace PelbeTro.Controls
{
  using System;
  using System.Collections.Generic;
  using System.Text;
  using System.Windows.Controls;
  using System.Windows;
  using System.Windows.Data;
  using System.Reflection;
  using PelbeTro.Graphics.Media;
  using PelbeTro.Controls.Converters;
  using System.Diagnostics;
  using System.Windows.Media;
  using PelbeTro.Graphics;
  using Microsoft.Win32;
  using System.IO;
  using PelbeTro.Utilities.Drawing;
  using PelbeTro.Utilities;
  using PelbeTro.Utilities.Helpers;

  public static class ControlHelper
  {
    /// <summary>
    /// Maps each stroke file path, as Directory.GetFiles returns it, to its loaded Stroke. Only the
    /// StrokeComboBox branch fills it and nothing in this class removes entries, so a file is
    /// loaded once per process and later changes to that file are not picked up.
    /// </summary>
    private static Dictionary<String, Stroke> s_strokeCache = new Dictionary<String, Stroke>();

    /// <summary>
    /// Passes no style and a value step of 0; because 0 is not NaN, a numeric box built through
    /// this overload gets ValueChange 0.
    /// </summary>
    public static FrameworkElement CreateControl(DependencyObject d, String path, String controlType, double min, double max)
    {
      return CreateControl(d, path, controlType, "", min, max, 0);
    }

    /// <summary>
    /// Same as the main overload with a value step of 0.
    /// </summary>
    public static FrameworkElement CreateControl(DependencyObject d, String path, String controlType, string style, double min, double max)
    {
      return CreateControl(d, path, controlType, style, min, max, 0);
    }

    /// <summary>
    /// Returns null when controlType matches no branch, and the style step is then skipped.
    /// valuechange is used only by the shared numeric-box branch; pass NaN there to leave the box's
    /// own step untouched.
    /// </summary>
    public static FrameworkElement CreateControl(DependencyObject d, String path, String controlType, string style, double min, double max, double valuechange)
    {
      FrameworkElement el = null;

      if (controlType == "NumericUpDown")
      {
        NumericUpDown udn = new NumericUpDown();
        // Bounds are rounded to the nearest int: min 0.6 and max 9.5 become 1 and 10, and because
        // Math.Round sends halves to the even neighbour, 10.5 would also become 10.
        udn.Minimum = (int)System.Math.Round(min);
        udn.Maximum = (int)System.Math.Round(max);
        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        udn.SetBinding(NumericUpDown.ValueProperty, bnd);
        el = udn;
      }
      else if (controlType == "SeedButton")
      {
        SeedButton snb = new SeedButton();
        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        snb.SetBinding(SeedButton.ValueProperty, bnd);
        el = snb;
      }
      else if (controlType == "AngleBox")
      {
        AngleBox angleBox = new AngleBox();

        angleBox.Minimum = min;
        angleBox.Maximum = max;

        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        angleBox.SetBinding(NumericBox.ValueProperty, bnd);
        el = angleBox;
      }
      else if (controlType == "ColorBox")
      {
        // When the property currently holds a Brush, the converter turns it into the Color the
        // control edits; otherwise the value is bound without conversion. The check looks only at
        // the value present when the control is created.
        DependencyProperty dP = d.GetDependencyProperty(path);
        ColorBox sl = new ColorBox();
        Binding bnd = new Binding(path);
        bnd.Source = d;
        if ((d.GetValue(dP) is Brush))
        {
          bnd.Converter = new BrushToColorConverter();
        }
        bnd.Mode = BindingMode.TwoWay;
        sl.SetBinding(ColorBox.ColorProperty, bnd);
        el = sl;
      }
      else if (controlType == "ColorButtonSlider")
      {
        DependencyProperty dP = d.GetDependencyProperty(path);
        ColorButtonSlider sl = new ColorButtonSlider();
        Binding bnd = new Binding(path);
        bnd.Source = d;
        if ((d.GetValue(dP) is Brush))
        {
          bnd.Converter = new BrushToColorConverter();
        }
        bnd.Mode = BindingMode.TwoWay;
        sl.SetBinding(ColorButtonSlider.ColorProperty, bnd);
        el = sl;
      }
      else if (controlType == "ColorPicker")
      {
        ColorPicker cbbt = new ColorPicker();
        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        cbbt.SetBinding(ColorPicker.ColorProperty, bnd);

        cbbt.MinHeight = 90;
        el = cbbt;
      }
      else if (controlType == "ComboBox")
      {
        ComboBox cbox = new ComboBox();
        // Here the property is looked up by path plus the "Property" suffix, unlike the other
        // branches, and its type must be an enum for Enum.GetNames to succeed.
        DependencyProperty dP = d.GetDependencyProperty(path + "Property");
        string[] nameArray = Enum.GetNames(dP.PropertyType);
        // Items are added in the order Enum.GetNames returns, which is by underlying value; each
        // item's text comes from the string table for the owner's type and the member name.
        foreach (string name in nameArray)
        {
          cbox.Items.Add(StringTableHelper.GetString(d.GetType(), name));
        }

        Binding bnd = new System.Windows.Data.Binding(path);
        bnd.Source = d;
        bnd.Mode = System.Windows.Data.BindingMode.TwoWay;
        // The converter maps value to index by its numeric value and back by position, so an enum
        // whose members are 0, 1, 2 lines up: value 2 selects the third item, and selecting index
        // 1 writes the second member.
        bnd.Converter = new EnumToSelectedIndexConverter();
        cbox.SetBinding(ComboBox.SelectedIndexProperty, bnd);
        el = cbox;
      }
      else if (controlType == "StrokeComboBox")
      {
        ComboBox cbox = new StrokeComboBox();
        cbox.ItemTemplateSelector = new StrokeTemplateSelector();

        DependencyProperty dP = d.GetDependencyProperty(path);
        Stroke stroke = d.GetValue(dP) as Stroke;
        // The current stroke's file name is kept so that the directory scan below does not list
        // that stroke a second time.
        String current = stroke != null ? stroke.FileName : "";

        // The current stroke, or an empty string when there is none, is always item 0, which
        // SelectedIndex = 0 later selects.
        if (stroke != null)
        {
          cbox.Items.Add(stroke);
        }
        else
        {
          cbox.Items.Add("");
        }

        // Any failure, such as a missing folder or a file that fails to load, ends the scan
        // silently; items added before it stay in the list, and a file that failed to load is not
        // cached.
        try
        {
          // Stroke files are read relative to the process's current directory; a "TailStroke" path
          // uses the TailStrokes folder and every other path uses the Strokes folder.
          string dir = Path.Combine(Environment.CurrentDirectory, path == "TailStroke" ? @"Data\TailStrokes" : @"Data\Strokes");

          string[] strs = Directory.GetFiles(dir);

          foreach (string fileName in strs)
          {
            Stroke strk = null;

            // A cache hit reuses the Stroke object loaded by an earlier call, so every
            // StrokeComboBox shows the same instances for the same file.
            if (!s_strokeCache.TryGetValue(fileName, out strk))
            {
              strk = Stroke.Load(fileName);
              s_strokeCache.Add(fileName, strk);
            }

            if (strk.FileName != current)
            {
              cbox.Items.Add(strk);
            }
          }
        }
        catch (Exception)
        {
        }

        // Selecting item 0 before binding shows the current stroke; the binding then drives
        // SelectedValue from the source property.
        cbox.SelectedIndex = 0;

        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        cbox.SetBinding(ComboBox.SelectedValueProperty, bnd);
        el = cbox;
      }
      else if (controlType == "DistanceBox")
      {
        DistanceBox dstBox = new DistanceBox();
        dstBox.Minimum = min;
        dstBox.Maximum = max;

        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        dstBox.SetBinding(NumericBox.ValueProperty, bnd);
        el = dstBox;
      }
      else if (controlType == "CheckBox")
      {
        CheckBox cbox = new CheckBox();
        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        cbox.SetBinding(CheckBox.IsCheckedProperty, bnd);
        el = cbox;
      }
      else if (controlType == "Slider")
      {
        Slider sli = new Slider();
        sli.Minimum = min;
        sli.Maximum = max;

        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        sli.SetBinding(Slider.ValueProperty, bnd);
        el = sli;
      }
      else if (controlType == "NumericBox" || controlType == "DistanceBox" || controlType == "AngleBox" || controlType == "PercentBox" || controlType == "TimeBox")
      {
        NumericBox numBox = null;

        if (controlType == "DistanceBox")
        {
          numBox = new DistanceBox();
        }
        else if (controlType == "AngleBox")
        {
          numBox = new AngleBox();
        }
        else if (controlType == "PercentBox")
        {
          numBox = new PercentBox();
        }
        else if (controlType == "TimeBox")
        {
          numBox = new TimeBox();
        }
        else
        {
          numBox = new NumericBox();
        }
        numBox.Minimum = min;
        numBox.Maximum = max;

        // NaN keeps the control's own step; any other value, including the 0 from the shorter
        // overloads, replaces it.
        if (!Double.IsNaN(valuechange))
        {
          numBox.ValueChange = valuechange;
        }

        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        numBox.SetBinding(NumericBox.ValueProperty, bnd);
        el = numBox;

      }
      else if (controlType == "NumericSlider")
      {
        NumericSlider numSlider = new NumericSlider();
        numSlider.RadiusX = 3;
        numSlider.RadiusY = 3;
        numSlider.Minimum = min;
        numSlider.Maximum = max;

        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        numSlider.SetBinding(NumericSlider.ValueProperty, bnd);
        el = numSlider;
      }
      else if (controlType == "FontComboBox")
      {
        FontComboBox fntBox = new FontComboBox();

        // A public Locked property on the source object, when present, is set true across
        // SetBinding, where the binding first reads the source, and is then set to false
        // regardless of the value it held before.
        PropertyInfo lockProp = d.GetType().GetProperty("Locked");

        if (lockProp != null)
        {
          lockProp.GetSetMethod().Invoke(d, new object[] { true });
        }

        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        fntBox.SetBinding(FontComboBox.SelectedItemProperty, bnd);
        el = fntBox;

        if (lockProp != null)
        {
          lockProp.GetSetMethod().Invoke(d, new object[] { false });
        }
      }
      else if (controlType == "TextAlignmentControl")
      {
        TextAlignmentControl algn = new TextAlignmentControl();
        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        algn.SetBinding(TextAlignmentControl.TextAlignmentProperty, bnd);
        el = algn;
      }
      else if (controlType == "FontStyleControl")
      {
        FontStyleControl algn = new FontStyleControl();
        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        algn.SetBinding(FontStyleControl.FontStyleEnhProperty, bnd);
        el = algn;
      }
      else if (controlType == "BrushBox")
      {
        ComicBrushControl brushControl = new ComicBrushControl();
        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        brushControl.SetBinding(ComicBrushControl.BrushProperty, bnd);
        el = brushControl;
      }
      else if (controlType == "ShadowControl")
      {
        ShadowControl brushControl = new ShadowControl();
        // This control always binds the source's ShadowDistance property; the path argument is not
        // used here, and size, range and brushes are fixed.
        Binding bnd = new Binding("ShadowDistance");
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;

        brushControl.DistanceMax = 100;
        brushControl.Width = 40;
        brushControl.Height = 40;
        brushControl.Margin = new Thickness(0, 5, 0, 0);
        brushControl.WheelBrush = Brushes.Transparent;
        brushControl.HandleBrush = Brushes.Gray;

        brushControl.SetBinding(ShadowControl.DistanceProperty, bnd);
        el = brushControl;
      }
      else if (controlType == "PenListBox")
      {
        PenListBox strokeListBox = new PenListBox();
        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        strokeListBox.SetBinding(PenListBox.ValueProperty, bnd);
        el = strokeListBox;
      }
      else if (controlType == "PenListControl")
      {
        PenListControl strokeList = new PenListControl();
        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        strokeList.SetBinding(PenListControl.StrokesProperty, bnd);
        strokeList.BorderThickness = new Thickness(2, 2, 2, 2);
        el = strokeList;

        // A second binding always targets the source's Widths property, independent of path.
        bnd = new Binding("Widths");
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        strokeList.SetBinding(PenListControl.WidthsProperty, bnd);

      }
      else if (controlType == "InnerSelectionToolControl")
      {
        var innerBox = new InnerSelectionToolControl();
        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        innerBox.SetBinding(InnerSelectionToolControl.ParametersProperty, bnd);
        el = innerBox;
      }
      else if (controlType == "SpinSlider")
      {
        NumericUpDown udn = new NumericUpDown();
        // Unlike the NumericUpDown branch, bounds here are truncated toward zero: min -1.7 becomes
        // -1 and max 9.9 becomes 9.
        udn.Minimum = (int)min;
        udn.Maximum = (int)max;
        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        udn.SetBinding(NumericUpDown.ValueProperty, bnd);
        el = udn;
      }
      else if (controlType == "TextBox")
      {
        TextBox btb = new TextBox();

        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        btb.SetBinding(TextBox.TextProperty, bnd);
        el = btb;
      }
      else if (controlType == "TextBoxControl" || controlType == "ImageMetadataTextBox")
      {
        TextBoxControl btb = new TextBoxControl();
        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        btb.SetBinding(TextBoxControl.TextProperty, bnd);
        // The handler only writes a trace line.
        btb.TextChanged += new RoutedPropertyChangedEventHandler<String>(txt_TextChanged);

        el = btb;
      }
      else if (controlType == "PercentBox")
      {
        PercentBox sp = new PercentBox();
        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        sp.SetBinding(PercentBox.ValueProperty, bnd);
        el = sp;
      }
      else if (controlType == "DatePicker")
      {
        DatePicker sp = new DatePicker();
        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        sp.SetBinding(DatePicker.DateTimeProperty, bnd);
        el = sp;
      }
      else if (controlType == "AlignmentBox")
      {
        var algnBox = new AlignmentBox();
        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        algnBox.SetBinding(AlignmentBox.HorizontalValueProperty, bnd);
        // The vertical path is derived by name: "Label.HorizontalAlignment" becomes
        // "Label.VerticalAlignment". A path without that text stays the same, so both axes bind to
        // one property.
        bnd = new Binding(path.Replace("HorizontalAlignment", "VerticalAlignment"));
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        algnBox.SetBinding(AlignmentBox.VerticalValueProperty, bnd);
        el = algnBox;
      }
      else if (controlType == "ImageSelector")
      {
        Grid grid = new Grid();

        ColumnDefinition column = new ColumnDefinition();
        ColumnDefinition column2 = new ColumnDefinition();

        // The text box takes the remaining width and the "..." button only what it needs, with a
        // 5-pixel gap to its left.
        column.Width = new GridLength(1, GridUnitType.Star);
        column2.Width = new GridLength(0, GridUnitType.Auto);

        grid.ColumnDefinitions.Add(column);
        grid.ColumnDefinitions.Add(column2);

        TextBox box = new TextBox();

        Button btn = new Button();
        btn.Margin = new Thickness(5, 0, 0, 0);
        btn.Content = "...";
        btn.SetValue(Grid.ColumnProperty, 1);
        grid.Children.Add(box);
        grid.Children.Add(btn);

        btn.Click += delegate(object sender, RoutedEventArgs e)
        {
          OpenFileDialog openFileDialog = new OpenFileDialog();

          openFileDialog.RestoreDirectory = true;
          openFileDialog.Filter = StringTableHelper.GetString(typeof(ControlHelper), "wpfImageFilter");
          System.Nullable<bool> ret = openFileDialog.ShowDialog();
          if (ret.HasValue && ret.Value)
          {
            // On OK the chosen file is written to the source property found through the text box's
            // binding, not to the text box itself, so the two-way binding refreshes the text and
            // the source holds the new path.
            Binding bnd = BindingOperations.GetBinding(box, TextBox.TextProperty);

            DependencyObject dep = bnd.Source as DependencyObject;
            DependencyProperty depProperty = dep.GetDependencyProperty(bnd.Path.Path, false);
            d.SetValue(depProperty, openFileDialog.FileName);
          }
        };

        // The binding is attached after the click handler is wired, which works because the
        // handler reads it back only when the button is clicked.
        Binding bnd = new Binding(path);
        bnd.Source = d;
        bnd.Mode = BindingMode.TwoWay;
        box.SetBinding(TextBox.TextProperty, bnd);
        el = grid;
      }

      if (el != null && style != null && style.Length > 0)
      {
        // A new ResourceDictionary is loaded from this assembly's Themes/Generic.xaml on every
        // call with a style; a key not found there gives null and the style is left unset.
        Object styleSource = new ResourceDictionary() { Source = new Uri("pack://application:,,,/" + typeof(ControlHelper).Assembly.FullName + ";Component/Themes/Generic.xaml") }[style];
        if (styleSource != null)
        {
          el.SetValue(FrameworkElement.StyleProperty, styleSource);
        }
      }

      return el;
    }

    private static void txt_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
    {
      System.Diagnostics.Trace.WriteLine("--------CONTROL HELPER txt_TextChanged----------------");
    }
  }
}
