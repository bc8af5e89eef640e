using System;
using System.Xml.Serialization;
using PelbeTro.Video.Core;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using System.IO;
using PelbeTro.Video.Utilities;

namespace PelbeTro.Video.Project
{
    /// <summary>
    /// Картинка
    /// </summary>
    public class AnimImage : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Флаг, что зарезервировали картинку в кеше
        /// </summary>
        private bool _linkedToCache;

        /// <summary>
        /// Путь к файлу картинки
        /// </summary>
        public static readonly DependencyProperty SourcePathProperty =
            DependencyProperty.Register("SourcePath", typeof(String), typeof(AnimImage));

        /// <summary>
        /// Действие в очереди
        /// </summary>
        CalloutAction _loadingAction;

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public AnimImage()
        {
        }

        /// <summary>
        /// Деструктор
        /// </summary>
        ~AnimImage()
        {
            // The finalizer runs on the finalizer thread, so the cache release is marshalled to
            // the object's dispatcher, which blocks until that thread handles it.
            if (_linkedToCache)
            {
                _linkedToCache = false;

                // Release the media file as well
                Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                     {
                         ImageFileCache f = MediaCache.Cache[SourcePath] as ImageFileCache;
                         if (f != null)
                         {
                             // Dec reports when the count drops to zero, and only then is the
                             // entry removed from the shared cache.
                             if (f.Dec())
                             {
                                 MediaCache.Cache.RemoveItem(f);
                             }
                         }
                     });
            }
        }

        /// <summary>
        /// Путь
        /// </summary>
        [XmlAttribute("Src")]
        public String SourcePath
        {
            get { return (string)GetValue(SourcePathProperty); }
            set { SetValue(SourcePathProperty, value); }
        }

        /// <summary>
        /// Миниатюрная картинка фрейма
        /// </summary>
        public MemoryStream Thumbnail
        {
            get
            {
                // Check if image has been cached already
                ImageFileCache thumb = MediaCache.Cache[SourcePath] as ImageFileCache;
                if (thumb != null)
                {
                    // The cache count is raised once per image, no matter how often the thumbnail
                    // is read, and is lowered by Unload or the finalizer.
                    if (!_linkedToCache)
                    {
                        _linkedToCache = true;
                        thumb.Inc();
                    }

                    return thumb.Thumbnail;
                }

                // Resulting Image is not in cache, calculate it
                string sourcePath = SourcePath;

                // On a cache miss the getter returns null at once and queues a load; the binding
                // re-reads the property when PropertyChanged fires.
                _loadingAction = new CalloutAction(
                    delegate()
                    {
                        // This lookup, unlike the plain indexer above, takes the entry type and is
                        // the one expected to load the file into the cache.
                        ImageFileCache thumbAfter = MediaCache.Cache[typeof(ImageFileCache), sourcePath] as ImageFileCache;

                        if (thumbAfter != null && PropertyChanged != null)
                        {
                            // Only if action is still active and not cancelled
                            if (_loadingAction != null && !_loadingAction.Cancelled)
                            {
                                // Send PropertyChangedEvent
                                Dispatcher.Invoke(DispatcherPriority.Background, (Action)delegate()
                                {
                                    PropertyChanged(this, new PropertyChangedEventArgs("Thumbnail"));
                                });
                            }
                        }
                        // Cleared even when cancelled or when loading failed, so a later read
                        // queues a fresh load.
                        _loadingAction = null;
                    });

                // Add the action to the queue
                TimelineObject._calloutQueue.Add(_loadingAction);

                return null;
            }
        }

        /// <summary>
        /// Отменяет действия с очередью
        /// </summary>
        public void Clear()
        {
            // Cancel loading job in queue if any
            if (_loadingAction != null)
            {
                // The queued action still runs but sees the flag and raises no notification.
                _loadingAction.Cancelled = true;
                _loadingAction = null;
            }
        }

        /// <summary>
        /// Выгружает картинку
        /// </summary>
        public void Unload()
        {
            Clear();

            // The cache count is lowered only if this image raised it, keeping Inc and Dec paired.
            if (_linkedToCache)
            {
                _linkedToCache = false;

                // Decrement the counter to 0
                ImageFileCache f = MediaCache.Cache[SourcePath] as ImageFileCache;
                if (f != null)
                {
                    if (f.Dec())
                    {
                        MediaCache.Cache.RemoveItem(f);
                    }
                }

            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Происходит при нотификации, что свойство было изменено
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
