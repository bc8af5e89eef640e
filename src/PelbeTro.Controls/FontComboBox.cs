using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace PelbeTro.Controls
{
    /// <summary>
    /// A combo box listing the system font families by name, each shown in its own font.
    /// SelectedItem is the chosen FontFamily.
    /// </summary>
    public class FontComboBox : ComboBox
    {
        public FontComboBox()
        {
            ItemsSource = Fonts.SystemFontFamilies.OrderBy(family => family.Source).ToList();

            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding("Source"));
            text.SetBinding(TextBlock.FontFamilyProperty, new Binding());
            ItemTemplate = new DataTemplate() { VisualTree = text };

            VirtualizingStackPanel.SetIsVirtualizing(this, true);
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(VirtualizingStackPanel)));
        }
    }
}
