/*
 * Each click replaces Value with a nonnegative random integer from one generator shared by all
 * instances; Value binds two-way by default, so the new seed reaches a bound source.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Controls
{
    /// <summary>
    /// A button that draws a new random seed into Value each time it is clicked.
    /// </summary>
    public class SeedButton : Button
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(SeedButton),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private static readonly Random s_random = new Random();

        public SeedButton()
        {
            Content = "?";
            MinWidth = 24;
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            int seed;
            // Drawing again until the seed differs from the current Value makes every click an
            // actual change that bindings will see.
            do
            {
                seed = s_random.Next();
            }
            while (seed == Value);
            Value = seed;
        }
    }
}
