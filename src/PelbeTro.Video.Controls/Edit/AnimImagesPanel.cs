/*
 * Lays out children on a 2×2 grid whose cells are each half of the panel. Any children past the
 * fourth are stacked in a centred cell of the same size.
 */
using System.Windows.Controls;
using System.Windows;

namespace PelbeTro.Video.Controls.Edit
{
    public class AnimImagesPanel : Panel
    {
        /// <summary>
        /// Each child gets the full available size, but the panel asks for twice the first child's
        /// size. An empty panel asks for 0×0.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in Children)
            {
                child.Measure(availableSize);
            }
            double width = Children.Count > 0 ? Children[0].DesiredSize.Width * 2 : 0;
            double height = Children.Count > 0 ? Children[0].DesiredSize.Height * 2 : 0;

            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // With no children there is nothing to place, so the whole size is accepted.
            if (Children.Count < 1) return finalSize;

            double width = finalSize.Width / 2;
            double height = finalSize.Height / 2;

            for (int i = 0; i < Children.Count; i++)
            {
                Rect rect;
                if (i < 4)
                {
                    // For example, with a final size of 200×100 the cells are 100×50, and child 3
                    // goes to (100, 50).
                    rect = new Rect((i % 2) * width, (i / 2) * height, width, height);
                }
                else

                    rect = new Rect((finalSize.Width - width) / 2, (finalSize.Height - height) / 2, width, height);


                Children[i].Arrange(rect);
            }


            return finalSize;
        }


    }
}
