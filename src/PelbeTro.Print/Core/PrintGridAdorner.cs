using System.Windows;
using PelbeTro.Controls.Adorners;

namespace PelbeTro.Print.Core
{
    /// <summary>
    /// The grid of the print designer; its square size follows the designer's unit.
    /// </summary>
    public class PrintGridAdorner : GridAdorner
    {
        public PrintGridAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }
    }
}
