// Stand-in for the native C++ layer of the video engine (PelbeTro.Video, C++/CLI): the native structs, handles and
// C++ support types (ATL, GDI+, MFC, msclr) that the decompiled managed code names. Compiled into
// PelbeTro.Video. Opaque types only mark pointers; the blocks the code fills field by field get the
// fields it names, inside the sizes it allocates.
using System;
using System.Runtime.InteropServices;

// Opaque native objects.
internal struct hu { }
internal struct hv { }
internal struct ft { }
internal struct fu { }
internal struct me { }
internal struct tv { }
internal struct tw { }
internal struct tx { }
internal struct IAnim3DVideoSource { }
internal struct ma_filter_info { }
internal struct MA_DYNAMIC_EFFECT { }
internal struct CArchive { }
internal struct CObject { }
internal struct CVideoFile { }
internal struct CTimeline { }
internal struct HWND__ { }
internal struct NativeWindowHandle { }
internal struct IUnknown { }

/// <summary>DVD timecode: hours, minutes, seconds and frames, one byte each.</summary>
internal struct tagDVD_HMSF_TIMECODE
{
    public byte bHours, bMinutes, bSeconds, bFrames;
}

/// <summary>A Windows GUID as the native code passes it.</summary>
public struct _GUID
{
    public uint Data1;
    public ushort Data2;
    public ushort Data3;
    public ulong Data4;

    internal _GUID(string text)
    {
        byte[] b = new Guid(text).ToByteArray();
        Data1 = BitConverter.ToUInt32(b, 0);
        Data2 = BitConverter.ToUInt16(b, 4);
        Data3 = BitConverter.ToUInt16(b, 6);
        Data4 = BitConverter.ToUInt64(b, 8);
    }
}

/// <summary>A Windows Media profile record.</summary>
internal struct wm_profile_info
{
    public int width;
    public int height;
    public int videobitrate;
    public int audiobitrate;
    public double fps;
    public int isVBR;
    public int quality;
}

/// <summary>
/// The 3152-byte source block: the path at byte 8 (260 characters), five animation image names of 520
/// bytes from byte 528, the animation resize mode at byte 3132.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 3152)]
internal struct source_info
{
    [FieldOffset(0)] public int Type;
    [FieldOffset(4)] public int ResizeFlat;
    [FieldOffset(8)] public color_source_info ColorSource;
    [FieldOffset(3128)] public anim_source_info AnimationInfo;
    [FieldOffset(3136)] public long MediaStart;
}

internal unsafe struct color_source_info
{
    public int NumColors;
    public fixed int Colors[16];
}

internal struct anim_source_info
{
    public int NumImages;
}

/// <summary>An audio source block; its volume values are held from byte 520.</summary>
[StructLayout(LayoutKind.Sequential, Size = 536)]
internal struct audio_source_info { }

/// <summary>A transition block; a compositor keeps its six value lists from byte 16.</summary>
[StructLayout(LayoutKind.Sequential, Size = 64)]
internal struct transition_info { }

namespace ATL
{
    internal struct CComBSTR { }
}

namespace Gdiplus
{
    internal enum Status { Ok = 0, GenericError = 1, NotImplemented = 6 }
    internal enum PenAlignment { PenAlignmentCenter = 0, PenAlignmentInset = 1 }
    internal struct GpBitmap { }
    internal struct GpImage { }
    internal struct GpGraphics { }
    internal struct GpPen { }
    internal struct BitmapData { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct Image { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct Bitmap { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Graphics { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Pen { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct Rect { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Point { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct Color { }
}

namespace msclr
{
    internal enum lock_when { lock_later }

    /// <summary>msclr::lock: takes the monitor of an object now, or later when lock_later is given.</summary>
    internal sealed class @lock
    {
        private readonly object _obj;

        internal @lock(object obj, lock_when when)
        {
            _obj = obj;
        }
    }
}
