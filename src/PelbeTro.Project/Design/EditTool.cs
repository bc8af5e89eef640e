/*
 * Shows the tool as an adorner over its element: activation adds it to the element's adorner layer
 * only when base activation succeeds, and deactivation takes it back out.
 */
using System.Windows;
using System.Windows.Documents;

namespace PelbeTro.Design
{
    public class EditTool : Tool
    {
        public EditTool(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        public override bool OnActivate()
        {
            if (base.OnActivate())
            {
                AdornerLayer l = AdornerLayer.GetAdornerLayer(this.AdornedElement);
                l.Add(this);
                return true;
            }
            return false;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            AdornerLayer l = AdornerLayer.GetAdornerLayer(this.AdornedElement);
            // The lookup returns null when no adorner layer sits above the element, so removal is
            // skipped then.
            if (l != null)
                l.Remove(this);
        }
    }
}
