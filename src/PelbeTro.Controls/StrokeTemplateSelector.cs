/*
 * Chooses the item template for a stroke list, building the two templates in code on first use and
 * caching them in static fields shared by every selector. Stroke items get a horizontal panel with
 * a thumbnail image 16 high (at most 80 wide) bound to Thumbnail, followed by a TextBlock bound to
 * Name. Any other item, including null, gets a TextBlock bound to the item itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PelbeTro.Graphics.Media;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Item template of the stroke combo box: a stroke shows its thumbnail and name, anything else
    /// (the empty first slot) shows as text.
    /// </summary>
    public class StrokeTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Built lazily on first request and sealed, so one instance can serve every combo box.
        /// </summary>
        private static DataTemplate s_strokeTemplate;
        private static DataTemplate s_textTemplate;

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is Stroke)
            {
                if (s_strokeTemplate == null)
                {
                    FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
                    panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
                    FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
                    image.SetBinding(Image.SourceProperty, new Binding("Thumbnail"));
                    image.SetValue(FrameworkElement.HeightProperty, 16.0);
                    image.SetValue(FrameworkElement.MaxWidthProperty, 80.0);
                    FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
                    text.SetBinding(TextBlock.TextProperty, new Binding("Name"));
                    text.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 0, 0, 0));
                    panel.AppendChild(image);
                    panel.AppendChild(text);
                    // Passing typeof(Stroke) sets the template's DataType.
                    s_strokeTemplate = new DataTemplate(typeof(Stroke)) { VisualTree = panel };
                    s_strokeTemplate.Seal();
                }
                return s_strokeTemplate;
            }

            if (s_textTemplate == null)
            {
                FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
                // A Binding with no path binds to the item itself, so the TextBlock shows its
                // string form.
                text.SetBinding(TextBlock.TextProperty, new Binding());
                s_textTemplate = new DataTemplate() { VisualTree = text };
                s_textTemplate.Seal();
            }
            return s_textTemplate;
        }
    }
}
