/*
 * Shows spin boxes for an auto number's start, step and digits. When AutoNumInline is bound, box
 * edits go to that number and re-render it. When it is null, they change the shared defaults on
 * AutoNumControl, which are used by numbers created later. Each rebinding reloads the boxes from
 * the new number or from those defaults.
 */
using System.Windows;
using System.Windows.Controls;
using PelbeTro.Design;
using PelbeTro.Plugin;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Plugins
{
    /// <summary>
    /// Interaction logic for AutoNumProperty.xaml
    /// </summary>
    public partial class AutoNumProperty : UserControl
    {
        public AutoNumProperty()
        {
            InitializeComponent();
            // On load the boxes show the bound number's values, or the shared defaults when none is bound.
            this.Loaded += delegate { OnAutoNumChanged(null, this.AutoNumInline); };
        }
        /// <summary>
        /// Changing the value, as the selection handler and the create tool do, runs
        /// OnAutoNumChanged with the new number.
        /// </summary>
        public static readonly DependencyProperty AutoNumInlineProperty = DependencyProperty.Register("AutoNumInline", typeof(AutoNumInline), typeof(AutoNumProperty), new UIPropertyMetadata(null, new PropertyChangedCallback(OnAutoNumChanged)));

        public AutoNumInline AutoNumInline
        {
            get { return (AutoNumInline)GetValue(AutoNumInlineProperty); }
            set { SetValue(AutoNumInlineProperty, value); }

        }

        public static void OnAutoNumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AutoNumProperty)d).OnAutoNumChanged((AutoNumInline)e.OldValue, (AutoNumInline)e.NewValue);
        }

        private void OnAutoNumChanged(AutoNumInline oldValue, AutoNumInline newValue)
        {
            // The old number is not used, and a null new value falls back to the shared defaults.
            this.start.Value = newValue != null ? newValue.Start : AutoNumControl.Start;
            this.step.Value = newValue != null ? newValue.Step : AutoNumControl.Step;
            this.digit.Value = newValue != null ? newValue.Digit : AutoNumControl.Digit;
        }

        private void StartValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.AutoNumInline != null)
            {
                this.AutoNumInline.Start = this.start.Value;
                this.AutoNumInline.UpdateContent();
            }
            else
            {
                // Nothing already in the document changes; only numbers created from now on start
                // here.
                AutoNumControl.Start = this.start.Value;
            }
        }

        private void StepValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.AutoNumInline != null)
            {
                this.AutoNumInline.Step = this.step.Value;
                this.AutoNumInline.UpdateContent();
            }
            else
            {
                AutoNumControl.Step = this.step.Value;
            }
        }

        private void DigitValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.AutoNumInline != null)
            {
                // The spin box holds a double and the cast drops any fraction, so 2.7 becomes 2
                // digits.
                this.AutoNumInline.Digit = (int)this.digit.Value;
                this.AutoNumInline.UpdateContent();
            }
            else
            {
                AutoNumControl.Digit = (int)this.digit.Value;
            }
        }
    }
}
