// Stand-in for the native DirectShow capture layer of PelbeTro.Video (MACapture, the unmanaged graph of
// PelbeTro.Video.Capture.Graph). Compiled into PelbeTro.Video. It is a machine with no capture device:
// no device, transport, camera or timecode is found, dialogs do not open, commands answer E_NOTIMPL.
using System;

internal static unsafe class Graph_UnManaged
{
    /// <summary>
    /// Unlike C++ operator new, which leaves a new block uninitialised, this zero-fills every byte
    /// through memset before returning it, so code that reads a field before setting it sees zero
    /// here.
    /// </summary>
    internal static void* OperatorNew(uint size) { return Module1.memset(Module1.@new(size), 0, size); }
    internal static void OperatorDelete(void* p) { Module1.delete(p); }
    internal static int SetEventWindow(MACapture.CGraph* graph, NativeWindowHandle* hwnd, int msg) { return ModuleMain.E_NOTIMPL; }
    internal static int IsVideoCapture(MACapture.CGraph* graph) { return 0; }
    internal static int IsPreview(MACapture.CGraph* graph) { return 0; }
}

public static unsafe class MACapture
{
    public struct CGraph { }
    public struct CompatibleDevice { }
    public struct CVideoCapDevice { }
    public struct CATVCapture { }
    public struct CAudioDevice { }

    private const int E_NOTIMPL = ModuleMain.E_NOTIMPL;

    internal static CATVCapture* ATVCapture_Create() { return null; }
    internal static void* ATVCapture_CreateAllocator(CATVCapture* capture, IntPtr onNewFrame, IntPtr onNewSurface) { return null; }
    internal static void* GetBackSurface(void* allocator, int index) { return null; }

    internal static void VideoCapDevice_InitDevice(CVideoCapDevice* device, int deviceId) { }
    internal static bool VideoCapDevice_HasDevice(CVideoCapDevice* device) { return false; }
    internal static bool VideoCapDevice_HasTransport(CVideoCapDevice* device) { return false; }
    internal static bool VideoCapDevice_HasCamera(CVideoCapDevice* device) { return false; }
    internal static bool VideoCapDevice_HasTimecode(CVideoCapDevice* device) { return false; }
    internal static int VideoCapDevice_GetTimecode(CVideoCapDevice* device, tagDVD_HMSF_TIMECODE* timecode) { return E_NOTIMPL; }
    internal static int VideoCapDevice_GetRelativeTimecode(CVideoCapDevice* device, tagDVD_HMSF_TIMECODE* timecode) { return E_NOTIMPL; }
    internal static int VideoCapDevice_SeekATN(CVideoCapDevice* device, int hr, int mn, int sc, int fr, int avgTimePerFrame) { return E_NOTIMPL; }
    internal static int VideoCapDevice_GetPowerMode(CVideoCapDevice* device) { return 0; }
    internal static int VideoCapDevice_VtrPlay(CVideoCapDevice* device) { return E_NOTIMPL; }
    internal static int VideoCapDevice_VtrPause(CVideoCapDevice* device) { return E_NOTIMPL; }
    internal static int VideoCapDevice_VtrStop(CVideoCapDevice* device) { return E_NOTIMPL; }
    internal static int VideoCapDevice_VtrRecord(CVideoCapDevice* device) { return E_NOTIMPL; }
    internal static int VideoCapDevice_VtrRewind(CVideoCapDevice* device) { return E_NOTIMPL; }
    internal static int VideoCapDevice_VtrForward(CVideoCapDevice* device) { return E_NOTIMPL; }
    internal static int VideoCapDevice_VtrFastRewind(CVideoCapDevice* device) { return E_NOTIMPL; }
    internal static int VideoCapDevice_VtrFastForward(CVideoCapDevice* device) { return E_NOTIMPL; }
    internal static int VideoCapDevice_VtrPlayFastRewind(CVideoCapDevice* device) { return E_NOTIMPL; }
    internal static int VideoCapDevice_VtrPlayFastForward(CVideoCapDevice* device) { return E_NOTIMPL; }
    internal static int VideoCapDevice_IsPAL(CVideoCapDevice* device) { return 0; }
    internal static void VideoCapDevice_ShowDeviceProperties(CVideoCapDevice* device, HWND__* owner) { }
    internal static void VideoCapDevice_ShowDeviceOutputProperties(CVideoCapDevice* device, HWND__* owner) { }

    internal static int ATVCapture_GetAudioCaptureEnabled(CATVCapture* capture) { return 0; }
    internal static void ATVCapture_SetAudioCaptureEnabled(CATVCapture* capture, int enabled) { }
    internal static int ATVCapture_GetAudioPreviewEnabled(CATVCapture* capture) { return 0; }
    internal static void ATVCapture_SetAudioPreviewEnabled(CATVCapture* capture, int enabled) { }
    internal static int ATVCapture_HasVFWFormatDialog(CATVCapture* capture) { return 0; }
    internal static int ATVCapture_HasVFWSourceDialog(CATVCapture* capture) { return 0; }
    internal static int ATVCapture_HasVFWDisplayDialog(CATVCapture* capture) { return 0; }
    internal static int ATVCapture_HasVideoCaptureFilterDialog(CATVCapture* capture) { return 0; }
    internal static int ATVCapture_HasVideoCapturePinDialog(CATVCapture* capture) { return 0; }
    internal static int ATVCapture_HasVideoPreviewPinDialog(CATVCapture* capture) { return 0; }
    internal static int ATVCapture_HasVCrossbarDialog(CATVCapture* capture) { return 0; }
    internal static int ATVCapture_HasACrossbarDialog(CATVCapture* capture) { return 0; }
    internal static int ATVCapture_HasTVTunerDialog(CATVCapture* capture) { return 0; }
    internal static int ATVCapture_GetNumberOfPhysicalInputs(CATVCapture* capture) { return 0; }
    internal static int ATVCapture_GetCurrentPhysicalInput(CATVCapture* capture) { return -1; }
    internal static void ATVCapture_SetCurrentPhysicalInput(CATVCapture* capture, int index) { }
    internal static void ATVCapture_ShowVFWFormatDialog(CATVCapture* capture) { }
    internal static void ATVCapture_ShowVFWSourceDialog(CATVCapture* capture) { }
    internal static void ATVCapture_ShowVFWDisplayDialog(CATVCapture* capture) { }
    internal static void ATVCapture_ShowVideoCaptureFilterDialog(CATVCapture* capture) { }
    internal static void ATVCapture_ShowVideoCapturePinDialog(CATVCapture* capture) { }
    internal static void ATVCapture_ShowVideoPreviewPinDialog(CATVCapture* capture) { }
    internal static void ATVCapture_ShowVCrossbarDialog(CATVCapture* capture) { }
    internal static void ATVCapture_ShowACrossbarDialog(CATVCapture* capture) { }
    internal static void ATVCapture_ShowTVTunerDialog(CATVCapture* capture) { }
    internal static void ATVCapture_RefreshAudioDeviceList(CAudioDevice* audio) { }
    internal static void ATVCapture_SelectDevice(CAudioDevice* audio, int index) { }
    internal static string[] ATVCapture_GetPinNames(CAudioDevice* audio) { return new string[0]; }
    internal static void ATVCapture_SelectPin(CAudioDevice* audio, int index) { }
    internal static double ATVCapture_GetVolume(CAudioDevice* audio, int pin) { return 0; }
    internal static void ATVCapture_SetVolume(CAudioDevice* audio, int pin, float volume) { }
}
