// Stand-in for the native video engine of PelbeTro.Video (DirectShow graph, Windows Media / MPEG encoders, GDI+,
// MFC and CRT helpers that the decompiled C++/CLI code calls). Compiled into PelbeTro.Video. Memory and
// copy helpers work on real unmanaged memory; the engine itself has no decoder, renderer or encoder:
// media files open with no length, playback delivers no frames and encoding writes no file.
using System;
using System.IO;
using System.Runtime.InteropServices;

internal partial class Module1
{
    // CRT / C++ runtime.
    internal static unsafe void* @new(uint size) { return (void*)Marshal.AllocHGlobal((int)size); }
    internal static unsafe void delete(void* p) { if (p != null) Marshal.FreeHGlobal((IntPtr)p); }
    internal static unsafe void* bib(uint size) { return @new(size); }
    internal static unsafe void bcy(void* p) { delete(p); }
    internal static unsafe void* memset(void* p, int value, uint count)
    {
        for (uint i = 0; i < count; i++) ((byte*)p)[i] = (byte)value;
        return p;
    }
    internal static unsafe void aum(void* dest, uint destSize, void* src, uint count)
    {
        Buffer.MemoryCopy(src, dest, destSize, count);
    }
    /// <summary>
    /// Unlike the CRT wcscpy_s, which returns an error code when src does not fit, this copies at
    /// most destSize - 1 characters, terminates the string and returns 0. For example, with
    /// destSize 4 and src "ABCDEF" it gives "ABC" and reports success.
    /// </summary>
    internal static unsafe int wcscpy_s(char* dest, uint destSize, char* src)
    {
        uint i = 0;
        for (; i + 1 < destSize && src[i] != '\0'; i++) dest[i] = src[i];
        dest[i] = '\0';
        return 0;
    }
    internal static unsafe void aqp(NativeCopyHelper* target, NativeCopyHelper* source) { *target = *source; }

    // MFC.
    internal static void AfxThrowInvalidArgException() { throw new ArgumentException(); }
    internal static unsafe void aup(CObject* obj, CArchive* ar) { }
    internal static unsafe int auo(CArchive* ar) { return 1; }
    internal static unsafe void bid(CArchive* ar, uint count) { }
    internal static unsafe uint bic(CArchive* ar) { return 0; }
    internal static unsafe void ban(hv* array, int newSize, int growBy) { }
    internal static unsafe void bia(CArchive* ar, void* buffer, uint count) { }
    internal static unsafe void aul(CArchive* ar, void* buffer, uint count) { }
    internal static unsafe void bav(tw* holder) { }

    // GDI+: no native graphics here, every call reports NotImplemented.
    internal static unsafe void* GdipAlloc(uint size) { return @new(size); }
    internal static unsafe void GdipFree(void* p) { delete(p); }
    internal static unsafe void bbl(Gdiplus.Image* image) { }
    /// <summary>
    /// GDI+ would fill data with the locked pixel buffer; here data is left as the caller passed
    /// it, so only the NotImplemented status tells the caller there are no pixels to read.
    /// </summary>
    internal static unsafe Gdiplus.Status GdipBitmapLockBits(Gdiplus.GpBitmap* bitmap, Gdiplus.Rect* rect, uint flags, int format, Gdiplus.BitmapData* data) { return Gdiplus.Status.NotImplemented; }
    internal static unsafe Gdiplus.Status GdipBitmapUnlockBits(Gdiplus.GpBitmap* bitmap, Gdiplus.BitmapData* data) { return Gdiplus.Status.NotImplemented; }
    /// <summary>
    /// This delete and GdipDeletePen report Ok but free nothing, while GDI+ would release the
    /// object.
    /// </summary>
    internal static unsafe Gdiplus.Status GdipDeleteGraphics(Gdiplus.GpGraphics* graphics) { return Gdiplus.Status.Ok; }
    internal static unsafe Gdiplus.Status GdipDrawImageI(Gdiplus.GpGraphics* graphics, Gdiplus.GpImage* image, int x, int y) { return Gdiplus.Status.NotImplemented; }
    internal static unsafe Gdiplus.Status GdipDrawRectangleI(Gdiplus.GpGraphics* graphics, Gdiplus.GpPen* pen, int x, int y, int width, int height) { return Gdiplus.Status.NotImplemented; }
    internal static unsafe Gdiplus.Status GdipSetPenMode(Gdiplus.GpPen* pen, Gdiplus.PenAlignment alignment) { return Gdiplus.Status.NotImplemented; }
    internal static unsafe Gdiplus.Status GdipDeletePen(Gdiplus.GpPen* pen) { return Gdiplus.Status.Ok; }
    /// <summary>
    /// GDI+ would store a new pen in *pen; this stub stores null, so the pen that later reaches
    /// GdipSetPenMode or GdipDeletePen is null.
    /// </summary>
    internal static unsafe Gdiplus.Status GdipCreatePen1(uint argb, float width, int unit, Gdiplus.GpPen** pen) { *pen = null; return Gdiplus.Status.NotImplemented; }

    // Timeline playback graph: no renderer, so no frame or position callback ever comes.
    internal static unsafe void bkz(CTimeline* timeline, int a, int b, int c, int d, int e) { }
    internal static unsafe void blc(CTimeline* timeline, int run) { }
    internal static unsafe void blb(CTimeline* timeline) { }
    internal static unsafe void bla(CTimeline* timeline) { }
    internal static unsafe void bld(CTimeline* timeline) { }
    internal static unsafe void bkx(CTimeline* timeline, long position) { }
    internal static unsafe void bky(CTimeline* timeline, int volume) { }
}

internal static unsafe class ModuleMain
{
    /// <summary>HRESULT E_NOTIMPL: what every encode returns here, as no encoder is present.</summary>
    internal const int E_NOTIMPL = unchecked((int)0x80004001);

    internal static float AspectRatio;
    internal static int VolumeNormalization;

    internal static void swap(std.jl* left, std.jl* right) { std.jl t = *left; *left = *right; *right = t; }
    internal static void SetAspectRatio(float ratio) { AspectRatio = ratio; }
    internal static void NormalizeVolume(int enable) { VolumeNormalization = enable; }

    // Effects and DirectShow filters: none are loaded here.
    internal static void SetEffectsDataPath(string path) { }
    internal static string GetEffectName(int id) { return string.Empty; }
    internal static PelbeTro.Video.Core.TypeInfos.GraphFilter[] GetLoadedFilters() { return new PelbeTro.Video.Core.TypeInfos.GraphFilter[0]; }
    internal static void SetBannedFilters(string[] ids) { }

    internal static CTimeline* CreateTimeline() { return (CTimeline*)Module1.@new(4); }
    internal static void DeleteTimeline(CTimeline* timeline) { Module1.delete(timeline); }
    internal static int Encode(CTimeline* timeline, string outputPath, string format) { return E_NOTIMPL; }
    internal static void AbortEncoding(CTimeline* timeline) { }

    /// <summary>Opens a media file when it exists; no decoder, so it has no length, size or audio.</summary>
    internal static CVideoFile* OpenVideoFile(string path)
    {
        return File.Exists(path) ? (CVideoFile*)Module1.@new(4) : null;
    }
    internal static void GetVideoFormat(CVideoFile* file, int* width, int* height, int* bpp, float* aspectRatio)
    {
        *width = 0; *height = 0; *bpp = 0; *aspectRatio = 0;
    }
    internal static byte* GetFrame(CVideoFile* file, long time, int* width, int* height) { *width = 0; *height = 0; return null; }
    internal static long GetMediaDuration(CVideoFile* file) { return 0; }
    internal static int GetAnimationImageCount(string path) { return 0; }
    internal static long GetAnimationDuration(string path) { return 0; }
    internal static int HasAudio(CVideoFile* file) { return 0; }
    internal static void DeleteVideoFile(CVideoFile* file, uint flags) { Module1.delete(file); }
}

internal static class NativeModule
{
    // The Windows Media 8 system profile GUIDs (wmsysprf.h).
    internal static _GUID WMProfile_V80_28856VideoMBR = new _GUID("D66920C4-C21F-4ec8-A0B4-95CF2BD57FC4");
    internal static _GUID WMProfile_V80_100768VideoMBR = new _GUID("5BDB5A0E-979E-47d3-9596-73B386392A55");
    internal static _GUID WMProfile_V80_288100VideoMBR = new _GUID("D8722C69-2419-4b36-B4E0-6E17B60564E5");
    internal static _GUID WMProfile_V80_288Video = new _GUID("3DF678D9-1352-4186-BBF8-74F0C19B6AE2");
    internal static _GUID WMProfile_V80_56Video = new _GUID("254E8A96-2612-405c-8039-F0BF725CED7D");
    internal static _GUID WMProfile_V80_100Video = new _GUID("A2E300B4-C2D4-4fc0-B5DD-ECBD948DC0DF");
    internal static _GUID WMProfile_V80_256Video = new _GUID("BBC75500-33D2-4466-B86B-122B201CC9AE");
    internal static _GUID WMProfile_V80_384Video = new _GUID("29B00C2B-09A9-48bd-AD09-CDAE117D1DA7");
    internal static _GUID WMProfile_V80_768Video = new _GUID("74D01102-E71A-4820-8F0D-13D2EC1E4872");
    internal static _GUID WMProfile_V80_700NTSCVideo = new _GUID("C8C2985F-E5D9-4538-9E23-9B21BF78F745");
    internal static _GUID WMProfile_V80_1400NTSCVideo = new _GUID("931D1BEE-617A-4bcd-9905-CCD0786683EE");
    internal static _GUID WMProfile_V80_384PALVideo = new _GUID("9227C692-AE62-4f72-A7EA-736062D0E21E");
    internal static _GUID WMProfile_V80_700PALVideo = new _GUID("EC298949-639B-45e2-96FD-4AB32D5919C2");

    /// <summary>Windows Media profile manager: not present, so no profile can be read.</summary>
    internal static unsafe int LoadSystemProfile(_GUID* profile, wm_profile_info* info) { *info = default(wm_profile_info); return ModuleMain.E_NOTIMPL; }
    internal static unsafe int LoadProfileFile(string path, wm_profile_info* info) { *info = default(wm_profile_info); return ModuleMain.E_NOTIMPL; }

    /// <summary>Total bits for a duration at the usual bitrate of an MPEG type code (0 MPEG-1 ... 4 DVD, 25 HD).</summary>
    internal static double bip(int bitrateType, double duration)
    {
        double bitsPerSecond;
        switch (bitrateType)
        {
            case 0: bitsPerSecond = 1500000; break;
            case 1: bitsPerSecond = 1150000 + 224000; break;
            case 2: bitsPerSecond = 4000000; break;
            case 3: bitsPerSecond = 2520000; break;
            case 25: bitsPerSecond = 15000000; break;
            default: bitsPerSecond = 6000000; break;
        }
        return bitsPerSecond * duration;
    }
}
