// Stand-in for what is left of the native module of the C++/CLI PelbeTro.Wrappers (not rebuilt); the erasing
// itself is done by the managed PelbeTro.ObjectRemover.SmartEraser. The native eraser object keeps only the
// pixel counts the wrapper reports, its destructor has nothing to release, delete frees blocks from
// Marshal.AllocHGlobal, and the Lab to 32-bit converter has no native Lab buffer to read here, so it answers
// with transparent pixels.
using System;
using System.Runtime.InteropServices;

public enum PixelOrder
{
    BGRA,
    RGBA
}

public struct SmartEraserObject
{
    public int PixelsToFill;
    public int PixelsLeft;
}

public static unsafe class Module1
{
    public static void wg(SmartEraserObject* eraser)
    {
    }

    public static void delete(void* block)
    {
        Marshal.FreeHGlobal(new IntPtr(block));
    }

    public static byte* CIELABtoRGB_3_floats_to32bits(int lab, int pixelCount, PixelOrder order)
    {
        int size = pixelCount * 4;
        byte* pixels = (byte*)Marshal.AllocHGlobal(size).ToPointer();
        for (int i = 0; i < size; i++)
            pixels[i] = 0;
        return pixels;
    }
}
