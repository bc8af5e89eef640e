/*
 * Shows a double Value as rounded text with a unit, and lets it be changed by typing or by
 * dragging a panner. Value is a dependency property coerced into Minimum..Maximum. Each change
 * rewrites the text through UpdateValueString and raises the bubbling ValueChanged event. Typed
 * text is parsed back only when it differs from the text last shown, so unedited rounded or "---"
 * text never overwrites Value. SetMultiBinding binds Value to one path on several sources through
 * EditBoxConverter, which marks the box as mixed when the sources disagree.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using PelbeTro.Utilities;

namespace PelbeTro.Controls
{
   /// <summary>
   /// Represents a text box and a panner that can change values.
   /// </summary>
   /// <remarks>
   /// The template of this user control must contain a text box with the name
   /// "PART_TextBox" and a panner with the name "PART_Panner".
   /// </remarks>
   public class EditBox : Control
   {
      /// <summary>
      /// Set by EditBoxConverter when bound values differ; while true the text box shows "---". Any
      /// committed edit or panner drag clears it.
      /// </summary>
      internal bool _isMixed = false;

      /// <summary>
      /// The text last written into the text box by UpdateValueString.
      /// </summary>
      private string _shownText = null;

      public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(EditBox), new UIPropertyMetadata(new CornerRadius()));
      public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(EditBox));
      /// <summary>
      /// Defaults to 0; CoerceValue clamps every set value, and OnValueChanged refreshes the text
      /// and raises ValueChanged.
      /// </summary>
      public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(EditBox), new FrameworkPropertyMetadata((double)0, new PropertyChangedCallback(OnValueChanged), new CoerceValueCallback(CoerceValue)));
      /// <summary>
      /// The extreme double defaults leave Value effectively unbounded until Minimum or Maximum is
      /// set.
      /// </summary>
      public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(EditBox), new PropertyMetadata((double)double.MinValue));
      public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(EditBox), new PropertyMetadata((double)double.MaxValue));
      /// <summary>
      /// Amount added to Value per unit of horizontal panner drag.
      /// </summary>
      public static readonly DependencyProperty ValueChangeProperty = DependencyProperty.Register("ValueChange", typeof(double), typeof(EditBox), new UIPropertyMetadata((double)1.0));
      /// <summary>
      /// Number of decimal places passed to Math.Round when formatting the shown text.
      /// </summary>
      public static readonly DependencyProperty DigitsProperty = DependencyProperty.Register("Digits", typeof(int), typeof(EditBox), new UIPropertyMetadata(3));
      /// <summary>
      /// Appended after a space when shown, and passed to Unit.Convert when typed text is parsed;
      /// an empty or null unit adds no suffix.
      /// </summary>
      public static readonly DependencyProperty UnitProperty = DependencyProperty.Register("Unit", typeof(string), typeof(EditBox), new UIPropertyMetadata("m"));
      /// <summary>
      /// Display scale: the text shows Value * Multiplier, and parsed text is divided by it again.
      /// </summary>
      public static readonly DependencyProperty MultiplierProperty = DependencyProperty.Register("Multiplier", typeof(double), typeof(EditBox), new UIPropertyMetadata(1.0));

      /// <remarks>
      /// Manual non-typesafe update of the edit text (in case typeformat is set).
      /// </remarks>
      internal void UpdateText(double value)
      {
         // EditBoxConverter calls this after changing _isMixed, because Value may stay equal and
         // then OnValueChanged would not refresh the text.
         UpdateValueString(value);
      }

      /// <summary>
      /// Sets a new multibinding for all of the specified sources.
      /// </summary>
      /// <param name="sources">The sources to bind to.</param>
      /// <param name="path">The path that specifies the source property.</param>
      /// <param name="mode">The mode of the binding.</param>
      /// <remarks>
      /// If none of the specified sources have a mixed property path then the trailing
      /// value of the bindings is used (treated as a BestFit multibinding).
      /// </remarks>
      public void SetMultiBinding(object[] sources, string path, BindingMode mode)
      {
         // An empty array removes any existing Value binding; a null array throws here.
         if (sources.Length > 0)
         {
            MultiBinding binding = new MultiBinding();
            binding.Converter = new EditBoxConverter();
            // Passing this box as the parameter lets the converter set _isMixed and refresh the
            // text on each conversion.
            binding.ConverterParameter = this;
            binding.Mode = mode;

            foreach (object source in sources)
            {
               Binding valBinding = new Binding(path);
               valBinding.Source = source;
               binding.Bindings.Add(valBinding);
            }
            SetBinding(ValueProperty, binding);
         }
         else
            BindingOperations.ClearBinding(this, ValueProperty);
      }

      static EditBox()
      {
         // Registered with handledEventsToo true, so it also runs when the inner text box already
         // handled the press. It listens to Mouse.MouseDownEvent, so any mouse button triggers it.
         EventManager.RegisterClassHandler(typeof(EditBox), Mouse.MouseDownEvent, new MouseButtonEventHandler(OnMouseLeftButtonDown), true);
         DefaultStyleKeyProperty.OverrideMetadata(typeof(EditBox), new FrameworkPropertyMetadata(typeof(EditBox)));
      }

      public CornerRadius CornerRadius
      {
         get { return (CornerRadius)GetValue(CornerRadiusProperty); }
         set { SetValue(CornerRadiusProperty, value); }
      }

      public event RoutedPropertyChangedEventHandler<double> ValueChanged
      {
         add { AddHandler(ValueChangedEvent, value); }
         remove { RemoveHandler(ValueChangedEvent, value); }
      }

      public double Value
      {
         get { return (double)GetValue(ValueProperty); }
         set { SetValue(ValueProperty, value); }
      }

      private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         EditBox self = (EditBox)d;
         // Wraps the old and new values in routed arguments so the virtual overload can raise them
         // as ValueChanged.
         self.OnValueChanged(new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue, ValueChangedEvent));
      }

      protected virtual void OnValueChanged(RoutedPropertyChangedEventArgs<double> e)
      {
         // The text is refreshed before handlers run, so they see it already matching the new
         // value.
         UpdateValueString(e.NewValue);
         RaiseEvent(e);
      }

      private static object CoerceValue(DependencyObject d, object baseValue)
      {
         // Example: Minimum 0, Maximum 10 and 12 requested gives Min(10, 12) = 10, then Max(0, 10)
         // = 10. If Minimum exceeds Maximum, Minimum wins.
         return System.Math.Max(((EditBox)d).Minimum, System.Math.Min(((EditBox)d).Maximum, (double)baseValue));
      }

      public double Minimum
      {
         get { return (double)GetValue(MinimumProperty); }
         set { SetValue(MinimumProperty, value); }
      }

      public double Maximum
      {
         get { return (double)GetValue(MaximumProperty); }
         set { SetValue(MaximumProperty, value); }
      }

      public double ValueChange
      {
         get { return (double)GetValue(ValueChangeProperty); }
         set { SetValue(ValueChangeProperty, value); }
      }

      public int Digits
      {
         get { return (int)GetValue(DigitsProperty); }
         set { SetValue(DigitsProperty, value); }
      }

      public string Unit
      {
         get { return (string)GetValue(UnitProperty); }
         set { SetValue(UnitProperty, value); }
      }

      public double Multiplier
      {
         get { return (double)GetValue(MultiplierProperty); }
         set { SetValue(MultiplierProperty, value); }
      }

      [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();

         // Both template parts are optional; a missing part only disables typing or dragging.
         TextBox textBox = GetTemplateChild("PART_TextBox") as TextBox;
         if (textBox != null)
         {
            textBox.GotFocus += new RoutedEventHandler(textBox_GotFocus);
            textBox.LostFocus += new RoutedEventHandler(textBox_LostFocus);
            textBox.KeyDown += new KeyEventHandler(textBox_KeyDown);
         }

         Panner panner = GetTemplateChild("PART_Panner") as Panner;
         if (panner != null)
         {
            panner.DragDelta += new DragDeltaEventHandler(panner_DragDelta);
         }

         // Value may have been set before the template existed, when UpdateValueString found no
         // text box and did nothing.
         UpdateValueString(Value);
      }

      protected virtual void UpdateValueString(double value)
      {
         // A missing part yields null and the method does nothing; a part of another type makes
         // this cast throw.
         TextBox textBox = (TextBox)GetTemplateChild("PART_TextBox");
         if (textBox != null)
         {
            if (_isMixed)
               textBox.Text = "---";
            else
            {
               // Example: value 1.23456, Multiplier 1, Digits 2 gives 1.23, shown as "1.23 m".
               // ToString uses the current culture.
               string newText = System.Math.Round(value * Multiplier, Digits).ToString();
               if (Unit != null && Unit.Length > 0)
                  newText += " " + Unit;

               textBox.Text = newText;
            }
            // The shown text, including "---", is kept so later edits can be detected by comparing
            // text.
            _shownText = textBox.Text;
         }
      }

      protected override void OnGotFocus(RoutedEventArgs e)
      {
         base.OnGotFocus(e);

         TextBox textBox = GetTemplateChild("PART_TextBox") as TextBox;
         if (textBox != null)
         {
            // Focus received by the control itself is passed to the inner text box, with all its
            // text selected for replacement.
            textBox.Focus();
            textBox.SelectAll();
         }
      }

      private void textBox_GotFocus(object sender, RoutedEventArgs e)
      {
         TextBox textBox = (TextBox)sender;
         textBox.SelectAll();
      }

      private void textBox_LostFocus(object sender, RoutedEventArgs e)
      {
         TextBox textBox = (TextBox)sender;
         // Reparsing unchanged text would lose precision: a Value of 1.23456 shown as "1.23 m"
         // would become 1.23.
         if (textBox.Text == _shownText)
            return;
         this._isMixed = false;
         // The explicit clamp repeats CoerceValue, so out-of-range input ends at the nearest
         // bound.
         this.Value = System.Math.Max(Minimum, System.Math.Min(Maximum, ConvertFromString(textBox.Text)));
         // Needed when the parsed value equals the current Value: no change callback fires, and
         // the typed text would otherwise stay on screen.
         UpdateValueString(Value);
      }

      /// <summary>
      /// Reads a typed text in the display unit and undoes the display scaling.
      /// </summary>
      protected virtual double ConvertFromString(string text)
      {
         // Dividing by Multiplier reverses the scaling applied in UpdateValueString.
         return PelbeTro.Utilities.Unit.Convert(text, Unit) / Multiplier;
      }

      private void textBox_KeyDown(object sender, KeyEventArgs e)
      {
         // Escape commits the typed text exactly as Return does; it does not restore the previous
         // text.
         if ((e.Key == Key.Return) || (e.Key == Key.Escape))
         {
            TextBox textBox = (TextBox)sender;
            // Unedited text ("---" or the rounded value) is not parsed and written back.
            if (textBox.Text != _shownText)
            {
               this._isMixed = false;
               this.Value = System.Math.Max(Minimum, System.Math.Min(Maximum, ConvertFromString(textBox.Text)));
               UpdateValueString(Value);
            }

            // Only Return reselects the text, so the next keystrokes replace it.
            if (e.Key == Key.Return)
               textBox.SelectAll();
         }
      }

      private void panner_DragDelta(object sender, DragDeltaEventArgs e)
      {
         this._isMixed = false;
         // Example: ValueChange 0.5 and a 10-unit drag to the right raise Value by 5, clamped into
         // Minimum..Maximum.
         this.Value = System.Math.Max(Minimum, System.Math.Min(Maximum, Value + (e.HorizontalChange * ValueChange)));
      }

      private static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         EditBox editBox = (EditBox)sender;
         // Focus is taken only when the box does not already hold it, so clicks inside an active
         // text box keep their caret. Any earlier Handled state is preserved.
         if (!editBox.IsKeyboardFocusWithin)
            e.Handled = editBox.Focus() || e.Handled;
      }
   }

   /// <summary>
   /// Converter to retrieve values for a multibinding expression.
   /// </summary>
   public class EditBoxConverter : IMultiValueConverter
   {
      /// <summary>
      /// Example: bound values 2, 2, 3 set _isMixed, so "---" is shown while Value becomes 3, the
      /// last value. Every value must be a boxed double, and the array must not be empty.
      /// </summary>
      public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
      {
         if (parameter is EditBox)
         {
            EditBox editBox = (EditBox)parameter;
            editBox._isMixed = false;
            for (int i = 1; i < values.Length; ++i)
            {
               // Every value is compared with the first; the first difference is enough to mark
               // the box mixed.
               if ((double)values[i] != (double)values[0])
               {
                  editBox._isMixed = true;
                  break;
               }
            }
            editBox.UpdateText((double)values[values.Length - 1]);
         }
         // Without an EditBox parameter, the last value is still returned, but no mixed state is
         // tracked.
         return values[values.Length - 1];
      }

      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
      {
         // Each source receives the same value, so a committed edit makes all bound sources equal
         // again.
         object[] result = new object[targetTypes.Length];
         for (int i = 0; i < targetTypes.Length; ++i)
            result[i] = (double)value;
         return result;
      }
   }
}
