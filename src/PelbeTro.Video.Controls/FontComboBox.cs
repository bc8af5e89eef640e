/*
 * Font combo box whose empty override skips the base OnApplyTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Video.Controls
{
    public class FontComboBox : PelbeTro.Controls.FontComboBox
    {
        public override void OnApplyTemplate() {
        }
    }
}
