/*
 * Pins managed arrays so that native code can use their addresses, and records each pin in one
 * static table keyed by the address. Each Pin call allocates a pinned GCHandle, stores it with the
 * array and an optional related object, and returns the address. The address, the array or the
 * related object then serves to look up or release entries. Every release frees the handle before
 * dropping the table entry, so the array can move and be collected again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PelbeTro.Interop
{
    public class ArrayManager
    {
        private static readonly Dictionary<IntPtr, PinnedArray> _PinnedArrays = new Dictionary<IntPtr, PinnedArray>();
        private static Dictionary<IntPtr, PinnedArray> PinnedArrays { get => _PinnedArrays; set { } }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the returned address is already a key in the
        /// table.
        /// </summary>
        public static IntPtr Pin(System.Array array)
        {
            if(array == null)
                throw new ArgumentNullException("array", "Trying to pin 'nullptr'");

            var handle = GCHandle.Alloc(array, GCHandleType.Pinned);
            var ptr = handle.AddrOfPinnedObject();
            PinnedArrays.Add(ptr, new PinnedArray(handle, array));
            return ptr;
        }

        public static IntPtr Pin(System.Array array, object related)
        {
            if(array == null)
                throw new ArgumentNullException("array", "Trying to pin 'nullptr'");

            var handle = GCHandle.Alloc(array, GCHandleType.Pinned);
            var ptr = handle.AddrOfPinnedObject();
            PinnedArrays.Add(ptr, new PinnedArray(handle, array, related));
            return ptr;
        }

        /// <summary>
        /// The pointer must be the exact address that Pin returned; any other value returns false
        /// and frees nothing.
        /// </summary>
        public static bool UnPinPtr(IntPtr ptr)
        {
            if(PinnedArrays.ContainsKey(ptr))
            {
                PinnedArrays[ptr].Handle.Free();
                PinnedArrays.Remove(ptr);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches by reference and releases only the first match.
        /// </summary>
        public static bool UnPinArray(System.Array array)
        {
            IntPtr? removeTarget = null;

            foreach(var kvPair in PinnedArrays)
            {
                if(kvPair.Value.Array == array)
                {
                    kvPair.Value.Handle.Free();
                    removeTarget = kvPair.Key;
                    break;
                }
            }

            // The removal happens after the loop, because changing a Dictionary while it is being
            // enumerated throws.
            if(removeTarget.HasValue)
                PinnedArrays.Remove(removeTarget.Value);

            return removeTarget.HasValue;
        }

        /// <summary>
        /// Freeing handles inside the loop leaves the dictionary unchanged, so enumerating it while
        /// freeing is allowed.
        /// </summary>
        public static void UnPinAll()
        {
            foreach(var kvPair in PinnedArrays)
                kvPair.Value.Handle.Free();
            
            PinnedArrays.Clear();
        }

        /// <summary>
        /// Matching uses reference equality, so passing null releases every array pinned through
        /// the overload without a related object.
        /// </summary>
        public static void UnPinAll(Object relatedObject)
        {
            List<IntPtr> _delete = new List<IntPtr>();
            foreach(var kvPair in PinnedArrays)
            {
                if(kvPair.Value.RelatedObject == relatedObject)
                {
                    kvPair.Value.Handle.Free();
                    _delete.Add(kvPair.Key);
                }
            }

            // Keys are removed only after enumeration finishes, again to avoid changing the
            // dictionary during the loop.
            _delete.ForEach(pinned => PinnedArrays.Remove(pinned));
        }

        /// <summary>
        /// Does a linear scan and returns IntPtr.Zero when the array is not in the table.
        /// </summary>
        public static IntPtr GetPtr(System.Array array)
        {
            foreach(var kvPair in PinnedArrays)
            {
                if(kvPair.Value.Array == array)
                    return kvPair.Key;
            }

            return IntPtr.Zero;
        }

        public static System.Array GetArray(IntPtr ptr)
        {
            if(PinnedArrays.ContainsKey(ptr))
                return PinnedArrays[ptr].Array;

            return null;
        }

        public static bool IsPinned(System.Array array)
        {
            foreach(var kvPair in PinnedArrays)
            {
                if(kvPair.Value.Array == array)
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Keeps the handle so it can be freed later, the array for reverse lookups, and the related
    /// object for group release.
    /// </summary>
    internal class PinnedArray
    {
        public GCHandle Handle { get; set; }
        public System.Array Array { get; set; }
        public Object RelatedObject { get; set; }

        public PinnedArray(GCHandle handle, System.Array array)
        {
            Handle = handle;
            Array = array;
        }

        public PinnedArray(GCHandle handle, System.Array array, Object relatedObject)
        {
            Handle = handle;
            Array = array;
            RelatedObject = relatedObject;
        }
    }
}
