/*
 * Keeps one shared, key-indexed store of CachedItem objects in a Hashtable. Items are created on
 * demand through the type-and-key indexer, and the add, remove and key-check methods lock a
 * private object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PelbeTro.Video.Core;
using System.Windows;
using PelbeTro.Video.Project;

namespace PelbeTro.Video.Project
{
    public class MediaCache
    {
        private Hashtable _cache;

        private object _accessSync = new object();

        public MediaCache()
        {
            _cache = new Hashtable();
        }

        /// <summary>
        /// Replaces any item already stored under the same key, and the replaced item is not
        /// disposed.
        /// </summary>
        public void AddItem(CachedItem item)
        {
            lock (_accessSync)
            {
                if (_cache.ContainsKey(item.Key))
                {
                    _cache.Remove(item.Key);
                }

                _cache.Add(item.Key, item);
            }
        }

        /// <summary>
        /// Disposes the item passed in rather than the stored one, and only when its key is
        /// present.
        /// </summary>
        public void RemoveItem(CachedItem item)
        {
            lock (_accessSync)
            {
                if (_cache.ContainsKey(item.Key))
                {
                    item.Dispose();
                    _cache.Remove(item.Key);
                }
            }
        }

        public bool ContainsKey(string key)
        {
            lock (_accessSync)
            {
                return _cache.ContainsKey(key);
            }
        }

        /// <summary>
        /// On a miss, this creates an instance of the given type through its parameterless
        /// constructor and lets CreateFromKey load it. A type that is not a CachedItem, or a failed
        /// load, returns null and caches nothing. The new item is read back by the requested key,
        /// so it is found only when its Key equals that key.
        /// </summary>
        public CachedItem this[Type type, string key]
        {
            get
            {
                if (ContainsKey(key) == false)
                {
                    CachedItem item = Activator.CreateInstance(type) as CachedItem;
                    if (null == item)
                    {
                        return null;
                    }
                    if (item.CreateFromKey(key) == false)
                    {
                        item = null;
                        return null;
                    }
                    AddItem(item);
                }
                return _cache[key] as CachedItem;
            }
        }

        public CachedItem this[string key]
        {
            get
            {
                return _cache[key] as CachedItem;
            }

        }

        public static MediaCache Cache = new MediaCache();

    }

    public abstract class CachedItem: IDisposable
    {
        public abstract string Key { get; }

        public abstract double Duration { get; set; }

        public abstract bool CreateFromKey(string key);

        public abstract void Dispose();
    }
}
