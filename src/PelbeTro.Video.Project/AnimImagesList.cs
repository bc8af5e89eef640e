using System.Collections.ObjectModel;
using PelbeTro.Video.Core;
using System.Linq;
using System.Windows;
using System;  

namespace PelbeTro.Video.Project
{
    /// <summary>
    /// Список изображений, которые представляют анимационный клип
    /// </summary>
    public class AnimImagesList : ObservableCollection<AnimImage>
    {
        /// <summary>
        /// Максимальный размер списка
        /// </summary>
        public const int MaxImagesCount = 5;

        /// <summary>
        /// Анимация
        /// </summary>
        private Anim _parent;

        /// <summary>
        /// Инициализирует новый экземпляр класса ImagesList
        /// </summary>
        /// <param name="parent">
        /// Анимация
        /// </param>
        public AnimImagesList(Anim parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Вставляет новую картинку
        /// </summary>
        /// <param name="index">
        /// Индекс
        /// </param>
        /// <param name="item">
        /// Картинка
        /// </param>
        protected override void InsertItem(int index, AnimImage item)
        {
            // Before an insert, the oldest images at the front are dropped until there is room;
            // with a maximum of 3 and 3 images, one is removed. The Count check stops the loop
            // when the maximum is zero or less.
            while (Count >= _parent.MaximumImagesCount && Count > 0)
            {
                RemoveItem(0);
            }

            // Clamped because eviction may have shrunk the list below the requested index.
            base.InsertItem(Math.Min(index, Count), item);
        }

        /// <summary>
        /// Добавляет картинку указанную по пути
        /// </summary>
        /// <param name="path">
        /// Путь к картинке
        /// </param>
        public void Add(string path)
        {
            base.Add(new AnimImage() { SourcePath = path });
        }

        /// <summary>
        /// Преобразует список в массив строк - путей к картинкам
        /// </summary>
        /// <returns>
        /// Массив строк путей к картинкам
        /// </returns>
        public string[] ToPathsArray()
        {
            // Callers get null for an empty list, not an empty array.
            if (Count == 0) return null;

            string[] paths = new string[Count];
            int i = 0;
            // Paths keep list order, which is the frame order passed to the timeline source.
            this.ToList().ForEach(img => paths[i++] = img.SourcePath);
            return paths;
        }
    }
}
