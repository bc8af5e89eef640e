/*
 * Keeps a container entity whose children collection is bound to a given framework element, copies
 * its selected children into the owning scene's selection, and paints its background inside its
 * clip geometry or, without one, over its whole render size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using PelbeTro.Design;
using PelbeTro.Math;

namespace PelbeTro.Comic
{
    public class ClipContainer : ContainerEntity
    {
        #region Fields

        private FrameworkElement _logicalParent;

        #endregion Fields

        #region Constructors

        public ClipContainer(FrameworkElement logicalParent)
        {
            _logicalParent = logicalParent;
            _children = new EntityCollection(this, logicalParent);
        }

        #endregion Constructors

        public override void UpdateSelectedItems()
        {
            Scene scene = Scene.GetScene(_logicalParent as ContainerEntity);
            // Clearing first leaves the scene's selection holding just this container's currently
            // selected children.
            scene.SelectedItems.Clear();

            foreach (Entity entity in Children)
            {
                if (entity != null && ContainerEntity.GetIsSelected(entity))
                {
                    scene.SelectedItems.Add(entity);
                }
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Clip != null)
            {
                // A null pen fills the shape with no outline.
                drawingContext.DrawGeometry(Background, null, Clip);
            }
            else
            {
                drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
            }
        }
    }
}
