using System.Windows.Controls;

namespace PelbeTro.Controls
{
    /// <summary>
    /// The combo box ControlHelper builds for a "StrokeComboBox" property: it lists the stroke
    /// files, each drawn by <see cref="StrokeTemplateSelector"/>. Property panels recognise it by
    /// its type.
    /// </summary>
    public class StrokeComboBox : ComboBox
    {
    }
}
