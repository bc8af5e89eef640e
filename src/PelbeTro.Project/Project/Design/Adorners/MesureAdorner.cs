/*
 * An adorner that attaches to an element but draws nothing, because OnRender is empty.
 */
using PelbeTro.Controls;
using System.Windows.Controls;
using PelbeTro.Utilities;
using System.Windows.Media;
using System.Windows;

namespace PelbeTro.Project.Design.Adorners
{
    public class MesureAdorner : System.Windows.Documents.Adorner
    {
        public MesureAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
        }
    }
}
