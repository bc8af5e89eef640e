/*
 * Abstract base for the file items a browser shows. Each item keeps the file it stands for and the
 * category type that created it. Items are ordered by one static sort criterion shared by every
 * item, through Compare or CompareTo. Load, Unload, Reload and Reset make up the item's lifecycle,
 * and Unload ends in the subclass's CleanUp. Load failures are reported through a single handler
 * list that both the protected and the public event add to.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Utilities.Extensions;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Provides the base class for each browser item.
    /// </summary>
    public abstract class BrowserItemInfo : DependencyObject, ICleanUp
    {
        #region Static

        /// <summary>
        /// One value shared by all items, so setting it changes how every later comparison orders
        /// items.
        /// </summary>
        private static SortCriteria _CurrentCriteria;
        public static SortCriteria CurrentCriteria
        {
            get { return _CurrentCriteria; }
            set { _CurrentCriteria = value; }
        }

        /// <summary>
        /// Matches the Comparison&lt;BrowserItemInfo&gt; shape, so it can be passed straight to
        /// List.Sort. It sends the call to item1's CompareTo, which may be overridden.
        /// </summary>
        public static int Compare(BrowserItemInfo item1, BrowserItemInfo item2)
        {
            return item1.CompareTo(item2);
        }

        #endregion

        #region Properties

        /// <summary>
        /// <see cref="FileSystemInfo"/>.
        /// </summary>
        public FileInfo FileInfo
        {
            get;
            set;
        }

        /// <summary>
        /// <see cref="BrowserItemCategory"/>
        /// </summary>
        public Type ItemCategory
        {
            get;
            set;
        }

        #endregion

        #region ICleanUp Members

        public abstract void CleanUp();

        #endregion

        #region Methods

        public abstract void Load(string path);
        public virtual void Unload()
        {
            CleanUp();
        }

        public abstract void Reload();

        public virtual Visibility IsUsedVisibility
        {
            get
            {
                return isUsedVisibility;
            }
            set
            {
                isUsedVisibility = value;
            }
        }

        Visibility isUsedVisibility = Visibility.Collapsed;

        /// <summary>
        /// Loads the item again from its current file path, so FileInfo must already be set by an
        /// earlier Load.
        /// </summary>
        public virtual void Reset()
        {
            Load(FileInfo.FullName);
        }

        /// <summary>
        /// The base version hands back the same instance rather than a new one, so callers get a
        /// separate item only where a subclass overrides this.
        /// </summary>
        public virtual BrowserItemInfo Clone()
        {
            return this;
        }

        /// <summary>
        /// Gives -1, 0 or 1 based on CurrentCriteria. Both items must have FileInfo set. Filename
        /// compares full paths with string.CompareTo. The other cases compare the file length, last
        /// write time or creation time. Any other criterion returns 0, so items stay unordered by
        /// it.
        /// </summary>
        public virtual int CompareTo(BrowserItemInfo item)
        {
            switch (CurrentCriteria)
            {
                case SortCriteria.Filename:
                    return FileInfo.FullName.CompareTo(item.FileInfo.FullName);
                case SortCriteria.FileLength:
                    if (FileInfo.Length < item.FileInfo.Length)
                        return -1;
                    else if (FileInfo.Length != item.FileInfo.Length)
                        return 1;
                    else
                        return 0;
                case SortCriteria.ModificationTime:
                    if (FileInfo.LastWriteTime < item.FileInfo.LastWriteTime)
                        return -1;
                    else if (FileInfo.LastWriteTime != item.FileInfo.LastWriteTime)
                        return 1;
                    else
                        return 0;
                case SortCriteria.CreationTime:
                    if (FileInfo.CreationTime < item.FileInfo.CreationTime)
                        return -1;
                    else if (FileInfo.CreationTime != item.FileInfo.CreationTime)
                        return 1;
                    else
                        return 0;
                default:
                    return 0;
            }
        }

        #endregion

        #region Events

        #region Loading Delegates

        /// <summary>
        /// Represents a method that handles the load failed event from <see cref="BrowserItemInfo"/> object.
        /// </summary>
        /// <param name="sender">The <see cref="BrowserItemInfo"/> object from which the event was raised.</param>
        public delegate void LoadingFailedHandler(BrowserItemInfo sender);

        #endregion

        /// <summary>
        /// The handler list that both the protected _loadingFailed event and the public
        /// LoadingFailed event add to and remove from.
        /// </summary>
        LoadingFailedHandler _loadingFailedHandlers;

        /// <summary>
        /// This event is raised when the item fails to load its content.
        /// </summary>
        protected event LoadingFailedHandler _loadingFailed
        {
            // Synchronized accessors lock on the instance while they change the shared handler
            // list.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _loadingFailedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _loadingFailedHandlers -= value; }
        }

        /// <summary>
        /// This event is raised when the item fails to load its content.
        /// </summary>
        public virtual event LoadingFailedHandler LoadingFailed
        {
            add { _loadingFailedHandlers += value; }
            remove { _loadingFailedHandlers -= value; }
        }

        /// <summary>
        /// Raises the <see cref="_loadingFailed"/> event from the <see cref="BrowserItemInfo"/> object.
        /// </summary>
        protected virtual void RaiseLoadingFailed()
        {
            // Calls the handlers only when at least one is attached, passing this item as the
            // sender.
            if (_loadingFailedHandlers != null)
                _loadingFailedHandlers(this);
        }

        #endregion
    }
}
