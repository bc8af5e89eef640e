/*
 * Stacks a ProgressBar and a centered TextBlock in one grid cell so the text overlays the bar.
 * Both are driven from the Progress property through Update.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Controls
{
    /// <summary>
    /// A small progress bar with the percentage written over it. Progress runs from 0 to 100.
    /// </summary>
    public class ProgressControl : UserControl
    {
        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(int), typeof(ProgressControl), new UIPropertyMetadata(0, OnProgressChanged));

        /// <summary>
        /// The bar's 0 to 100 range clamps what it draws, but the text shows the raw number:
        /// Progress 150 fills the bar and reads "150 %".
        /// </summary>
        private readonly ProgressBar _bar = new ProgressBar() { Minimum = 0, Maximum = 100 };
        private readonly TextBlock _text = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

        public ProgressControl()
        {
            Grid grid = new Grid();
            grid.Children.Add(_bar);
            grid.Children.Add(_text);
            Content = grid;
            // Called here because the change callback does not run for the default 0, so the text
            // would otherwise start empty.
            Update();
        }

        public int Progress
        {
            get { return (int)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        private static void OnProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ProgressControl)d).Update();
        }

        private void Update()
        {
            _bar.Value = Progress;
            // The number is formatted in the current culture, then followed by a space and a
            // percent sign.
            _text.Text = Progress + " %";
        }
    }
}
