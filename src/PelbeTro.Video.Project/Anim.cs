using System.ComponentModel;
using System.Xml.Serialization;
using PelbeTro.Video.Core;
using System.Xml;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using System.Linq;
using System.Windows.Threading;
using PelbeTro.Video.Utilities;
using System.IO;

namespace PelbeTro.Video.Project
{
    /// <summary>
    /// Анимационный клип
    /// </summary>
    public class Anim : VideoClip
    {
        /// <summary>
        /// Режим видео
        /// </summary>
        public static readonly DependencyProperty ResizeFlagProperty = DependencyProperty.Register("ResizeFlag", typeof(ResizeFlagEnum), typeof(Anim), new PropertyMetadata(ResizeFlagEnum.Freeze));

        /// <summary>
        /// Мапит ключ локализации на имя файла
        /// </summary>
        public static Dictionary<string, string> FilenameToLocalizedNameDict = new Dictionary<string, string>();

        /// <summary>
        /// Список изображений для анимационного клипа
        /// </summary>
        private AnimImagesList _images;

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public Anim()
          : base(ClipSrcType.Anim)
        {
        }

        /// <summary>
        /// Режим видео
        /// </summary>
        [XmlAttribute(AttributeName = "Resize")]
        public ResizeFlagEnum ResizeFlag
        {
            get { return (ResizeFlagEnum)GetValue(ResizeFlagProperty); }
            set { SetValue(ResizeFlagProperty, value); }
        }

        /// <summary>
        /// Список картинок для анимации
        /// </summary>
        [XmlArray("Images"), XmlArrayItem("Img")]
        public AnimImagesList Images
        {
            get
            {
                // The list is created on first read, so XML deserialization, which only reads this
                // getter-only property and fills it, and callers never see null.
                if (_images == null)
                {
                    _images = new AnimImagesList(this);
                }

                return _images;
            }
        }

        /// <summary>
        /// Максимальное количество изображений, разрешенное для этого анимационного клипа
        /// </summary>
        public int MaximumImagesCount
        {
            get
            {
                return TimelineAnimSource.GetMaximumImagesCount(SourcePath);
            }
        }

        /// <summary>
        ///  Разрешает ли этот объект добавить данный объект в свой список детей
        /// </summary>
        /// <param name="child">
        ///  Объект
        /// </param>
        /// <returns>
        ///  True - можно добавлять
        /// </returns>
        public override bool AcceptsChild(TimelineObject child)
        {
            // A still image or another animation can be dropped here only while it is not yet
            // attached to any parent.
            if (child is Image && child.Parent == null)
            {
                return true;
            }

            if (child is Anim && child.Parent == null)
            {
                return true;
            }

            return base.AcceptsChild(child);
        }

        /// <summary>
        /// Добавляет ребенка
        /// </summary>
        /// <param name="child">
        /// Объект
        /// </param>
        public override void AddChild(TimelineObject child)
        {
            if (child is Image)
            {
                // Adding through the path overload goes through InsertItem, which may evict the
                // oldest images to stay within MaximumImagesCount.
                Images.Add((child as Image).SourcePath);
            }
            else if (child is Anim)
            {
                // Dropping another animation replaces this clip's source and name instead of
                // nesting it as a child.
                SourcePath = (child as Anim).SourcePath;
                Name = child.Name;
            }
            else
            {
                base.AddChild(child);
            }
        }

        /// <summary>
        /// Добавляет ребенка по указанному индексу
        /// </summary>
        /// <param name="child">
        /// Объект
        /// </param>
        /// <param name="index">
        /// Индекс
        /// </param>
        public override void AddChild(TimelineObject child, int index)
        {
            if (child is Image)
            {
                // Index is clamped by AnimImagesList.InsertItem, so an index past the end appends;
                // eviction from the front can shift where the image lands.
                Images.Insert(index, new AnimImage() { SourcePath = (child as Image).SourcePath });
            }
            else
            {
                base.AddChild(child, index);
            }
        }

        /// <summary>
        /// Добавить на таймлайн
        /// </summary>
        /// <param name="timeline">
        /// Таймлайн
        /// </param>
        /// <param name="container">
        /// Контейнер
        /// </param>
        /// <returns>
        /// Возвращает true при успешном добавлении
        /// </returns>
        public override bool AddToTimeline(VideoTimeline timeline, object container)
        {
            // The container carries the track index as a boxed int; any other type would fail the
            // cast below.
            if (container == null) return false;
            // A muted animation is left off the timeline entirely, and its effects and subclips
            // are not added either.
            if (Muted) return false;
            int containerIndex = (int)container;

            TimelineAnimSource source = new TimelineAnimSource();
            source.Path = SourcePath;
            source.ResizeFlag = ResizeFlag;
            // ToPathsArray returns null, not an empty array, when the clip has no images.
            source.Images = Images.ToPathsArray();
            // The source is inserted before base.AddToTimeline so that effects and subclips added
            // there follow it on the same track.
            timeline.InsertVideoSource(containerIndex, Start, Stop, source);

            // Add video effects and subclips
            base.AddToTimeline(timeline, container);

            return true;
        }

        /// <summary>
        /// Копирует объект
        /// </summary>
        /// <param name="src">
        /// Объект источник
        /// </param>
        public override void CopyFrom(TimelineObject src)
        {
            // Copying from a clip of another type does nothing.
            Anim video = src as Anim;
            if (video == null) return;

            // Do not run the function of the base class
            ResizeFlag = video.ResizeFlag;
        }

        /// <summary>
        /// Очищает выполняющиеся операции с миниатюрными картинками
        /// </summary>
        public override void Clear()
        {
            // A copy of the list is iterated so that a handler reacting to an image change cannot
            // break the enumeration.
            Images.ToList().ForEach(img => img.Clear());
        }

        /// <summary>
        /// Выгружает анимационный клип
        /// </summary>
        public override void Unload()
        {
            // Images release their cache references before the base clip unloads.
            Images.ToList().ForEach(img => img.Unload());
            base.Unload();
        }

        /// <summary>
        /// Устанавливает имя файла
        /// </summary>
        /// <param name="path">
        /// Путь
        /// </param>
        public void SetNameFromPath(string path)
        {
            // A composition whose path matches, ignoring case, supplies its description as the
            // name; otherwise the file name without extension is used.
            if (Content.AvailableContent != null && Content.AvailableContent.Compositions != null)
            {
                foreach (AnimContentObject co in Content.AvailableContent.Compositions)
                {
                    // Every composition's Content is assumed to be an Anim; any other type makes
                    // this throw.
                    if (path.Equals((co.Content as Anim).SourcePath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Name = co.Description;
                        return;
                    }
                }
            }

            Name = Path.GetFileNameWithoutExtension(path);
        }
    }    
}
