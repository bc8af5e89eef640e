using System;

namespace PelbeTro.Utilities.ResourceManager
{
    /// <summary>
    /// A resource held by a <see cref="ResourceManager"/>: known by its source, it can be released
    /// to free memory and restored later.
    /// </summary>
    public abstract class Resource : IResource
    {
        internal ResourceManager _owner;
        protected string _uriSource;
        private int _priority;
        private int _memSize;
        private bool _isDisposed;
        private bool _isLocked;

        /// <summary>
        /// Raised when the source of the resource changes.
        /// </summary>
        public event EventHandler UriSourceChanged;

        /// <summary>
        /// Gets the manager that holds the resource.
        /// </summary>
        public ResourceManager Owner
        {
            get { return _owner; }
        }

        /// <summary>
        /// Gets or sets the source of the resource.
        /// </summary>
        public string UriSource
        {
            get { return _uriSource; }
            set
            {
                if (_uriSource != value)
                {
                    _uriSource = value;
                    if (UriSourceChanged != null)
                        UriSourceChanged(this, EventArgs.Empty);
                }
            }
        }

        public int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        public int MemSize
        {
            get { return _memSize; }
            protected set { _memSize = value; }
        }

        /// <summary>
        /// Gets whether the resource has been released.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
            protected set { _isDisposed = value; }
        }

        /// <summary>
        /// Gets or sets whether the manager may not release the resource.
        /// </summary>
        public bool IsLocked
        {
            get { return _isLocked; }
            set { _isLocked = value; }
        }

        /// <summary>
        /// Frees the data of the resource.
        /// </summary>
        public abstract void Release();

        /// <summary>
        /// Loads the data of the resource again.
        /// </summary>
        /// <returns>true when the resource is available.</returns>
        public abstract bool Restore();
    }
}
