using System;
using System.Collections.Generic;

namespace PelbeTro.Utilities.ResourceManager
{
    /// <summary>
    /// Defines a resource manager who manages distributed ressources.
    /// </summary>
    public class ResourceManager
    {
        /// <summary>
        /// Gets the static instance.
        /// </summary>
        public static ResourceManager Current
        {
            get
            {
                if (s_current == null)
                {
                    s_current = new ResourceManager();
                }

                return s_current;
            }
        }

        /// <summary>
        /// Gets or sets the total memory.
        /// </summary>
        public int TotalMemory
        {
            get
            {
                return _totalMemory;
            }
            set
            {
                // Lowering the limit at once releases unlocked resources until usage fits, and it
                // may throw from CheckForOverallocation.
                _totalMemory = value;
                CheckForOverallocation();
            }
        }

        /// <summary>
        /// Gets the available memory.
        /// </summary>
        public int AvailableMemory
        {
            get
            {
                // Goes negative when usage exceeds the limit and not enough resources could be
                // released.
                return TotalMemory - _usedMemory;
            }
        }

        /// <summary>
        /// Gets the Used Memory.
        /// </summary>
        public int UsedMemory
        {
            get
            {
                return _usedMemory;
            }
        }

        /// <summary>
        /// Gets the resource list.
        /// </summary>
        public List<Resource> Resources
        {
            get
            {
                return _resources;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceManager"/> class.
        /// </summary>
        public ResourceManager()
        {
            // Every construction replaces the shared Current instance, so Current is the most
            // recently created manager.
            s_current = this;
        }

        /// <summary>
        /// Checks for overallocation.
        /// </summary>
        /// <returns>A value indicating the resource manager capacity.</returns>
        /// <exception type="Exception"/>
        public bool CheckForOverallocation()
        {
            if (UsedMemory > TotalMemory)
            {
                // Candidates are released in list order, which is the order they were added,
                // skipping locked and already disposed ones.
                Queue<Resource> queue = new Queue<Resource>();
                foreach (Resource resource in _resources)
                {
                    if (resource.IsDisposed == false && resource.IsLocked == false)
                        queue.Enqueue(resource);
                }
                while (queue.Count > 0 && UsedMemory > TotalMemory)
                {
                    Resource resource = queue.Dequeue();
                    resource.Release();
                    // A resource that stays undisposed after Release stops the whole pass with an
                    // exception; memory freed before it stays freed.
                    if (resource.IsDisposed == true)
                    {
                        _usedMemory -= resource.MemSize;
                    }
                    else
                    {
                        throw new Exception("Error while disposing the resource!");
                    }
                }
                // False means every candidate was released and usage still exceeds the limit.
                if (queue.Count == 0 && UsedMemory > TotalMemory)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Adds a resource.
        /// </summary>
        /// <param name="res">The res.</param>
        public void AddResource(Resource res)
        {
            _resources.Add(res);
            // Adding does not change UsedMemory or check capacity. Duplicates are allowed, and the
            // resource's owner becomes this manager.
            res._owner = this;
        }

        /// <summary>
        /// Unloads all.
        /// </summary>
        public void UnloadAll()
        {
            foreach (Resource resource in _resources)
            {
                resource.Release();
            }
        }

        /// <summary>
        /// Finds a resource depending on its Uri.
        /// </summary>
        /// <param name="uriSource">The URI source.</param>
        /// <returns>The found resource.</returns>
        public Resource Find(string uriSource)
        {
            foreach (Resource resource in _resources)
            {
                if (resource.UriSource == uriSource)
                    return resource;
            }
            return null;
        }

        private List<Resource> _resources = new List<Resource>();
        private bool _isReserved = false;
        private int _totalMemory = int.MaxValue;
        private int _usedMemory = 0;

        static ResourceManager s_current;
    }
}
