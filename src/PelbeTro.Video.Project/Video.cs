using System.ComponentModel;
using System.Xml.Serialization;
using PelbeTro.Video.Core;
using System.Xml;
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Linq;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using PelbeTro.Video.Utilities;
using System.IO;
using System.Windows.Media;
using System.Windows.Data;  

namespace PelbeTro.Video.Project
{
    /// <summary>
    /// Видео клип
    /// </summary>
    public class Video : VideoClip, INotifyPropertyChanged
    {
        /// <summary>
        /// Флаг, указывающий является ли видео файл с источника звукового файла для видео
        /// </summary>
        public static readonly DependencyProperty HasAudioProperty =
            DependencyProperty.Register("HasAudio", typeof(bool), typeof(Video), new PropertyMetadata(false));

        /// <summary>
        /// Режим видео        
        /// </summary>
        public static readonly DependencyProperty ResizeFlagProperty = 
            DependencyProperty.Register("ResizeFlag", typeof(ResizeFlagEnum), typeof(Video), new PropertyMetadata(ResizeFlagEnum.PreserveAR));

        /// <summary>
        /// Угол вращения
        /// </summary>
        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(int), typeof(Video), new PropertyMetadata(0));

        /// <summary>
        /// Аудиодорожка
        /// </summary>
        private Audio _audioTrack;

        /// <summary>
        /// Минитюрная картинка видео
        /// </summary>
        MemoryStream _thumbnail;

        /// <summary>
        /// Действие в очереди загрузки
        /// </summary>
        CalloutAction _loadingAction;

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public Video()
            : base(ClipSrcType.Video)
        {
        }

        /// <summary>
        /// Деструктор
        /// </summary>
        ~Video()
        {
            // The finalizer reuses Unload, so it also cancels the pending load and disposes the
            // thumbnail stream.
            Unload();
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса Video
        /// </summary>
        /// <param name="file">
        /// Видео файл
        /// </param>
        public Video(VideoFile file)
        {
            // This constructor does not call the ClipSrcType.Video base constructor that the
            // default one uses.
            SourcePath = file.Path;

            if (file.HasAudio)
            {
                AttachAudio();                
            }
        }

        /// <summary>
        /// Прикрепляет аудиодорожку
        /// </summary>
        public void AttachAudio()
        {
            // The track shares the video's file path and points back to this video as its parent.
            _audioTrack = new Audio() { SourcePath = SourcePath, Parent = this };
            _audioTrack.AttachToVideoParent(this);

            Binding bnd = new Binding();
            bnd.Path = new PropertyPath("HasAudioEffects");
            bnd.Mode = BindingMode.OneWay;
            bnd.Source = _audioTrack;
            // HasAudioEffects mirrors the track's value one way, so effects applied to the track
            // show on the video.
            BindingOperations.SetBinding(this, Video.HasAudioEffectsProperty, bnd);

            HasAudio = true;
        }

        /// <summary>
        /// Аудиодорожка
        /// </summary>
        public Audio AudioTrack
        {
            get
            {
                return _audioTrack;
            }

            set
            {
                // Setting null drops the track and resets HasAudioEffects, but leaves the earlier
                // binding on it in place.
                if (value == null)
                {
                    HasAudio = false;
                    SetValue(Video.HasAudioEffectsProperty, false);
                    _audioTrack = null;
                    return;
                }

                _audioTrack = value;
                // An assigned track is forced onto this video's file, whatever path it carried.
                _audioTrack.SourcePath = SourcePath;
                _audioTrack.Parent = this;
                _audioTrack.AttachToVideoParent(this);

                Binding b = new Binding();
                b.Path = new PropertyPath("HasAudioEffects");
                b.Mode = BindingMode.OneWay;
                b.Source = _audioTrack;
                BindingOperations.SetBinding(this, Video.HasAudioEffectsProperty, b);

                HasAudio = true;
            }
        }

        /// <summary>
        /// Возвращает или задает, содержит ли видео объект аудиодорожку
        /// </summary>
        [XmlIgnore]
        public bool HasAudio
        {
            get
            {
                // The value comes from the track field, not from the dependency property; the
                // setter only keeps that property in step for bindings.
                return (AudioTrack != null);
            }

            private set
            {
                SetValue(HasAudioProperty, value);
            }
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
        /// Угол вращения
        /// </summary>
        [XmlAttribute]
        public int Angle
        {
            get { return (int)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }             
        }

        /// <summary>
        /// Возвращает, или задает, установлен ли угловой поворот
        /// </summary>
        public bool AngleSpecified
        {
            // Angles that are whole turns count as unset, so 360 or -720 is treated as no rotation
            // and the Angle attribute is left out of the XML.
            get { return (Angle % 360) != 0; }
        }

        /// <summary>
        /// Миниатюрное изображение видео
        /// </summary>
        public MemoryStream Thumbnail
        {
            get
            {
                if (_thumbnail == null)
                {
                    // The frame is taken 0.1 seconds into the media, or at its end for shorter
                    // clips. The stream is stored at once but null is returned until the loader
                    // fills it and raises PropertyChanged.
                    _thumbnail = GetThumbnail("Thumbnail", Math.Min(MediaStart + 0.1, MediaStart + Duration));
                    return null;
                }
                else
                {
                    return _thumbnail;
                }
            }
        }

        /// <summary>
        /// Создает миниатюрное изображение
        /// </summary>
        /// <param name="propertyName">
        /// Имя свойства
        /// </param>
        /// <param name="time">
        /// Время
        /// </param>
        /// <returns>
        /// Миниатюрное изображение
        /// </returns>
        public MemoryStream GetThumbnail(string propertyName, double time)
        {
            MemoryStream thumbnail = new MemoryStream();

            // Resulting Image is not in cache, calculate it
            string sourcePath = SourcePath;

            CalloutAction loadingAction = null;
            loadingAction = new CalloutAction(
                delegate()
                {
                    VideoFileCache vid = MediaCache.Cache[typeof(VideoFileCache), sourcePath] as VideoFileCache;

                    // CanSeek is false once the stream is closed, so a thumbnail cleared before
                    // the job runs is not written.
                    if (vid != null && thumbnail.CanSeek)
                    {
                        BitmapSource frame = vid.GetFrame(time);

                        // Release unused resources
                        vid.Dispose();
                        // The video cache entry is disposed and a collection forced right after
                        // one frame is read, to free decoder memory.
                        GC.Collect();
                             
                        // Resize thumbnail to fit it into 120x120 box and encode as JPEG                                
                        BitmapSource resized = ImageUtilities.Resize(frame, 120, 120, vid.AspectRatio, ImageUtilities.ResizeFlags.PreserveAR);

                        // In case of unsupported image size
                        if (resized == null)
                        {
                            // Fallback 100x100 black Bgr32 image: 32 bits per pixel gives a stride
                            // of (100*32+7)/8 = 400 bytes, so the buffer is 40000 bytes.
                            int stride = ((100 * PixelFormats.Bgr32.BitsPerPixel) + 7) / 8;
                            byte[] emptyThumbBytes = new byte[stride * 100];
                            resized = BitmapSource.Create(100, 100, 96, 96, PixelFormats.Bgr32, null, emptyThumbBytes, stride);
                        }

                        try
                        {
                            thumbnail.Seek(0, SeekOrigin.Begin);
                            JpegBitmapEncoder enc = new JpegBitmapEncoder();
                            enc.QualityLevel = 50;
                            enc.Frames.Add(BitmapFrame.Create(resized));
                            enc.Save(thumbnail);
                        }
                        catch (Exception)
                        {
                            // An encoding failure leaves the stream as is and raises no
                            // notification.
                            return;
                        }

                        resized = null;
                        frame = null;

                        // Send PropertyChangedEvent
                        if (PropertyChanged != null && loadingAction != null && !loadingAction.Cancelled)
                        {
                            // Only if action is still active and not cancelled
                            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                        }
                    }

                    // The closure's own variable is cleared; the _loadingAction field is never set
                    // here, so Clear and Unload do not cancel this job.
                    loadingAction = null;
                });

            // Add the action to the queue
            _calloutQueue.Add(loadingAction);

            // The stream is empty when returned and is filled later by the queued job.
            return thumbnail;
        }

        /// <summary>
        /// Максимальная длительность видео
        /// </summary>
        public override double MaximumDuration
        {
            get
            {
                // Without a cached entry for the file, the duration falls back to the base class
                // limit.
                VideoFileCache vid = MediaCache.Cache[SourcePath] as VideoFileCache;
                if (vid != null)
                {
                    return vid.Duration;
                }

                return base.MaximumDuration;
            }
        }

        /// <summary>
        /// Максимально допустимое значение свойства Stop
        /// </summary>
        public override double MaximumStop
        {
            get
            {
                // The clip may not run past the end of the media: Start 2, media start 1, duration
                // 10 gives a maximum Stop of 11.
                return this.Start + this.MaximumDuration - this.MediaStart;
            }
        }

        /// <summary>
        /// Минимально допустимое значение свойства Start
        /// </summary>
        public override double MinimumStart
        {
            get
            {
                // The clip cannot start before zero or earlier than a full media duration before
                // Stop.
                return Math.Max(0, Stop - MaximumDuration);
            }
        }

        /// <summary>
        /// Устанавливает стартовое медиа время
        /// </summary>
        /// <param name="value">
        /// Значение стартового времени
        /// </param>
        protected override void SetMediaStart(double value)
        {            
            base.SetMediaStart(value);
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
            // With an attached track, audio effects go to the track rather than to the video.
            if (child is AudioEffect && HasAudio)
            {
                return AudioTrack.AcceptsChild(child);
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
            if (child is AudioEffect && HasAudio)
            {
                AudioTrack.AddChild(child);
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
            if (child is AudioEffect && HasAudio)
            {
                AudioTrack.AddChild(child, index);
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
            int containerIndex = (int)container;

            TimelineVideoSource source = new TimelineVideoSource();
            // MediaStart sets where in the file playback begins on the timeline.
            source.MediaStart = MediaStart;
            source.Path = SourcePath;
            source.ResizeFlag = ResizeFlag;
            timeline.InsertVideoSource(containerIndex, Start, Stop, source);

            // Add video effects and subclips
            base.AddToTimeline(timeline, container);

            return true;
        }

        /// <summary>
        /// Копирует объект
        /// </summary>
        /// <param name="src">
        /// Объект
        /// </param>
        public override void CopyFrom(TimelineObject src)
        {
            Video video = src as Video;
            if (video == null) return;

            ResizeFlag = video.ResizeFlag;
            // Copying from a clip of another type does nothing; only the resize mode and chroma
            // key are taken over.
            CopyChromaKeyFrom(video);            
        }

        /// <summary>
        /// Обновляет миниатюрное изображение
        /// </summary>
        public void RefreshThumbnail()
        {
            // Dropping the cached stream before notifying makes the binding re-read Thumbnail,
            // which queues a fresh load.
            ClearThumbnail();

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Thumbnail"));
            }
        }

        /// <summary>
        /// Очищает предыдущее миниатюрное изображение
        /// </summary>
        public void ClearThumbnail()
        {
            // Discard previous thumbnail
            if (_thumbnail != null)
            {
                // Closing makes CanSeek false, which stops a queued job from writing into this
                // stream.
                _thumbnail.Close();
                _thumbnail.Dispose();
                _thumbnail = null;
            }
        }

        /// <summary>
        /// Отменяет запланированные действия в очереди
        /// </summary>
        public override void Clear()
        {
            // Cancel loading job in queue if any
            if (_loadingAction != null)
            {
                _loadingAction.Cancelled = true;
                _loadingAction = null;
            }
        }

        /// <summary>
        /// Выгружает видео из памяти
        /// </summary>
        public override void Unload()
        {
            Clear();
            ClearThumbnail();
            base.Unload();
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Происходит при изменении свойства
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Освобождает ресурсы
        /// </summary>
        public void CleanUp()
        {
            ClearThumbnail();
        }
    }
}
