using System.Collections.Generic;
using System.Windows;
using PelbeTro.Design;
using PelbeTro.Photos;
using PelbeTro.Project.Design.Entities;
using PelbeTro.Project.Design.UndoActions;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Project.Extensions
{
    /// <summary>
    /// Adding photos to a scene.
    /// </summary>
    public static class SceneExtensions
    {
        /// <summary>
        /// Adds the photos in the middle of the active container.
        /// </summary>
        public static void AddPhotosAt(this Scene scene, PhotoCollection photos)
        {
            ContainerEntity container = scene.ActiveContainer;
            scene.AddPhotosAt(photos, new Point(container.Width / 2, container.Height / 2));
        }

        /// <summary>
        /// Adds each photo as a rectangle filled with it to the active container, the first centred
        /// on the point (in the container's frame) and the next ones each a little further down and
        /// to the right. A photo's longer side takes a third of the container's shorter side. The
        /// new entities are selected and their adding is one undo step.
        /// </summary>
        public static void AddPhotosAt(this Scene scene, PhotoCollection photos, Point position)
        {
            ContainerEntity container = scene.ActiveContainer;
            double size = System.Math.Min(container.Width, container.Height) / 3;
            if (double.IsNaN(size) || size <= 0)
            {
                size = 100;
            }
            Vector step = new Vector(size / 10, size / 10);

            List<Entity> entities = new List<Entity>();
            bool enabled = scene.UndoManager.IsEnabled;
            scene.UndoManager.IsEnabled = false;
            foreach (Photo photo in photos)
            {
                if (photo.CurrentImageSource == null)
                {
                    photo.IsLoading = true;
                    photo.DoLoadImage();
                }

                Rectangle rect = new Rectangle();
                rect.Photo = photo;
                double width = photo.Width;
                double height = photo.Height;
                if (width <= 0 || height <= 0)
                {
                    width = height = 1;
                }
                rect.Width = width >= height ? size : size * width / height;
                rect.Height = width >= height ? size * height / width : size;
                rect.Position = position;
                position += step;

                container.Children.Add(rect);
                entities.Add(rect);
            }
            scene.UndoManager.IsEnabled = enabled;

            if (entities.Count > 0)
            {
                scene.UndoManager.Register(new AddAction(entities.ToArray(), true, StringTableHelper.GetString(typeof(AddAction), "add")));
                if (SelectionAdorner.Current != null && SelectionAdorner.Current.Container == container)
                {
                    SelectionAdorner.Current.Select(entities.ToArray());
                }
            }
        }
    }
}
