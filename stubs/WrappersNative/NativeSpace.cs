// Stand-in for the native allocator of the C++/CLI object remover (ObjectRemoverWrapperCLR, not rebuilt):
// blocks come from and go back to the process heap through Marshal.AllocHGlobal / FreeHGlobal.
using System;
using System.Runtime.InteropServices;

namespace ObjectRemoverWrapperCLR.NativeMemory
{
    public static unsafe class NativeSpace
    {
        public static void* Alloc(int size)
        {
            return Marshal.AllocHGlobal(size).ToPointer();
        }

        public static void Free(void* block)
        {
            Marshal.FreeHGlobal(new IntPtr(block));
        }
    }
}
