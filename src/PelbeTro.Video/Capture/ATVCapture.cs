/*
 * Wraps a native TV capture object behind managed properties and methods, each forwarding to a
 * MACapture export with the stored native pointer, and feeds frames into a WPF D3DImage. The
 * native side calls back through two delegates turned into function pointers. A new-frame call
 * queues RefreshImage on the image's dispatcher to mark the whole image dirty. A new-surface call
 * queues ImageSetBackBuffer to point the image at the allocator's back surface. Back-buffer setup
 * runs only once both the allocator pointer and the D3DImage are set, so assigning Direct3DImage
 * and each new-surface callback both attempt it.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using PelbeTro.Video.Core;

namespace PelbeTro.Video.Capture
{
    #region TV

    #region ATVCapture
    public partial class ATVCapture : VideoCapDevice
    {
        #region Common Members 

        /// <summary>
        /// Native capture object passed to every MACapture call in this class; audio calls use its
        /// address plus 184 bytes, and a null pointer stays null instead.
        /// </summary>
        private unsafe MACapture.CATVCapture* m_pCapture;
        private unsafe HWND__* m_hWnd;
        /// <summary>
        /// Allocator queried for back surface 0; while it is null, all back-buffer setup is
        /// skipped.
        /// </summary>
        private unsafe void* m_pAllocator;
        private unsafe IUnknown* m_pSurfaceAllocator;

        private D3DImage _d3dImage;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OnNewFrameDelegate();
        /// <summary>
        /// Kept in a field so the delegate stays reachable as long as this object, because a
        /// function pointer from GetFunctionPointerForDelegate is only valid while its delegate is
        /// alive.
        /// </summary>
        private OnNewFrameDelegate _onNewFrame;
        private IntPtr _ptrOnNewFrame;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OnNewSurfaceDelegate();
        /// <summary>
        /// Held for the same reason as _onNewFrame, so the new-surface function pointer stays
        /// valid.
        /// </summary>
        private OnNewFrameDelegate _onNewSurface;
        private IntPtr _ptrOnNewSurface;

        public unsafe ATVCapture(IntPtr hwnd)
        {
            // Set true only as the try's last step, so any exception before it leaves it false and
            // the finally disposes the partly built object; the exception still reaches the
            // caller.
            bool kill = false;

            try
            {
                m_hWnd = (HWND__*)(void*)hwnd;

                _onNewFrame = OnNewFrame;
                IntPtr ptrOnNewFrame = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(_onNewFrame);
                _ptrOnNewFrame = ptrOnNewFrame;

                // Assign callback for allocator present surface notifications
                _onNewSurface = OnNewSurface;
                IntPtr ptrOnNewSurface = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(_onNewSurface);
                _ptrOnNewSurface = ptrOnNewSurface;

                // Construct collections
                _pins = new ObservableCollection<string>();

                kill = true;
            }
            finally
            {
                if (!kill) Dispose(true);
            }
        }

        protected override unsafe MACapture.CVideoCapDevice* CreateInternalDevice()
        {
            MACapture.CATVCapture* p = Create();
            // Reinterprets the address 104 bytes past Create's pointer as the device view; a null
            // from Create stays null rather than becoming address 104.
            return (p != null) ? (MACapture.CVideoCapDevice*)((byte*)p + 104) : null;
        }

        public unsafe bool AudioCaptureEnabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // The native flag is an int, and any nonzero value reads as true.
                return (MACapture.ATVCapture_GetAudioCaptureEnabled(m_pCapture) != 0) ? true : false;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                int pBool;
                // Encoded as 1 or 0 for the native setter.
                pBool = (value) ? 1 : 0;
                MACapture.ATVCapture_SetAudioCaptureEnabled(m_pCapture, pBool);
            }
        }

        public unsafe bool AudioPreviewEnabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (MACapture.ATVCapture_GetAudioPreviewEnabled(m_pCapture) != 0) ? true : false;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                int pBool;
                pBool = (value) ? 1 : 0;
                MACapture.ATVCapture_SetAudioPreviewEnabled(m_pCapture, pBool);
            }
        }

        public unsafe bool HasVFWFormatDialog
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Only an exact 1 counts as available, so 0 or any other value, such as 2, yields
                // false; every Has...Dialog getter below follows the same rule.
                int pBool = (MACapture.ATVCapture_HasVFWFormatDialog(m_pCapture) == 1) ? 1 : 0;
                return (pBool != 0);
            }
        }

        public unsafe bool HasVFWSourceDialog
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                int pBool = (MACapture.ATVCapture_HasVFWSourceDialog(m_pCapture) == 1) ? 1 : 0;
                return (pBool != 0);
            }
        }

        public unsafe bool HasVFWDisplayDialog
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                int pBool = (MACapture.ATVCapture_HasVFWDisplayDialog(m_pCapture) == 1) ? 1 : 0;
                return (pBool != 0);
            }
        }

        public unsafe bool HasVideoCaptureFilterDialog
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                int pBool = (MACapture.ATVCapture_HasVideoCaptureFilterDialog(m_pCapture) == 1) ? 1 : 0;
                return (pBool != 0);
            }
        }

        public unsafe bool HasVideoCapturePinDialog
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                int pBool = (MACapture.ATVCapture_HasVideoCapturePinDialog(m_pCapture) == 1) ? 1 : 0;
                return (pBool != 0);
            }
        }

        public unsafe bool HasVideoPreviewPinDialog
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                int pBool = (MACapture.ATVCapture_HasVideoPreviewPinDialog(m_pCapture) == 1) ? 1 : 0;
                return (pBool != 0);
            }
        }

        public unsafe bool HasVCrossbarDialog
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                int pBool = (MACapture.ATVCapture_HasVCrossbarDialog(m_pCapture) == 1) ? 1 : 0;
                return (pBool != 0);
            }
        }

        public unsafe bool HasACrossbarDialog
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                int pBool = (MACapture.ATVCapture_HasACrossbarDialog(m_pCapture) == 1) ? 1 : 0;
                return (pBool != 0);
            }
        }

        public unsafe bool HasTVTunerDialog
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                int pBool = (MACapture.ATVCapture_HasTVTunerDialog(m_pCapture) == 1) ? 1 : 0;
                return (pBool != 0);
            }
        }

        public unsafe int NumberOfVideoInputs
        {
            get { return MACapture.ATVCapture_GetNumberOfPhysicalInputs(m_pCapture); }
        }

        public unsafe int VideoInputIndex
        {
            get { return MACapture.ATVCapture_GetCurrentPhysicalInput(m_pCapture); }
            // Passes the index straight through, with no range check here against
            // NumberOfVideoInputs.
            set { MACapture.ATVCapture_SetCurrentPhysicalInput(m_pCapture, value); }
        }

        public unsafe void ShowVFWFormatDialog()
        {
            // Each Show...Dialog method forwards to its native counterpart; the matching
            // Has...Dialog property can be checked first.
            MACapture.ATVCapture_ShowVFWFormatDialog(m_pCapture);
        }

        public unsafe void ShowVFWSourceDialog()
        {
            MACapture.ATVCapture_ShowVFWSourceDialog(m_pCapture);
        }

        public unsafe void ShowVFWDisplayDialog()
        {
            MACapture.ATVCapture_ShowVFWDisplayDialog(m_pCapture);
        }

        public unsafe void ShowVideoCaptureFilterDialog()
        {
            MACapture.ATVCapture_ShowVideoCaptureFilterDialog(m_pCapture);
        }

        public unsafe void ShowVideoCapturePinDialog()
        {
            MACapture.ATVCapture_ShowVideoCapturePinDialog(m_pCapture);
        }

        public unsafe void ShowVideoPreviewPinDialog()
        {
            MACapture.ATVCapture_ShowVideoPreviewPinDialog(m_pCapture);
        }

        public unsafe void ShowVCrossbarDialog()
        {
            MACapture.ATVCapture_ShowVCrossbarDialog(m_pCapture);
        }

        public unsafe void ShowACrossbarDialog()
        {
            MACapture.ATVCapture_ShowACrossbarDialog(m_pCapture);
        }

        public unsafe void ShowTVTunerDialog()
        {
            MACapture.ATVCapture_ShowTVTunerDialog(m_pCapture);
        }

        public D3DImage Direct3DImage
        {
            get { return _d3dImage; }
            set
            {
                // Storing the image and then rerunning back-buffer setup gives an image assigned
                // after the allocator exists its surface at once; assigning null makes that setup
                // return early.
                _d3dImage = value;
                InitializeD3DImageBackBuffer();
            }
        }

        public void OnNewFrame()
        { // Callback from plug-in
            // D3DImage may only be used on its dispatcher's thread, so RefreshImage is queued
            // there and this returns without waiting; frames that arrive while no image is set are
            // dropped.
            if (_d3dImage != null)
                _d3dImage.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SimpleDelegate(RefreshImage));
        }

        public void OnNewSurface()
        {
            // Callback from the plug-in when a new surface is available
            InitializeD3DImageBackBuffer();
        }

        public unsafe void RefreshAudioDeviceList()
        {
            // The audio device is the address 184 bytes past m_pCapture, or null when m_pCapture
            // is null; SelectDevice, SelectPin and Volume build it the same way.
            MACapture.ATVCapture_RefreshAudioDeviceList(m_pCapture != null ? (MACapture.CAudioDevice*)((byte*)m_pCapture + 184) : null);
        }

        private ObservableCollection<string> _pins;
        public ObservableCollection<string> Pins
        {
            get { return _pins; }
        }

        private int _pinIndex;
        private int _deviceIndex;
        public unsafe void SelectDevice(int index)
        {
            // Records the index, selects on the native side, then rebuilds Pins through FillPins
            // so the list matches the chosen device.
            _deviceIndex = index;
            MACapture.ATVCapture_SelectDevice(m_pCapture != null ? (MACapture.CAudioDevice*)((byte*)m_pCapture + 184) : null, index);
            FillPins();
        }

        public unsafe void SelectPin(int index)
        {
            MACapture.ATVCapture_SelectPin(m_pCapture != null ? (MACapture.CAudioDevice*)((byte*)m_pCapture + 184) : null, index);
            // Stored after the native call so Volume targets this pin; before any SelectPin it is
            // 0.
            _pinIndex = index;
        }

        public unsafe double Volume
        {
            get
            {
                return MACapture.ATVCapture_GetVolume(m_pCapture != null ? (MACapture.CAudioDevice*)((byte*)m_pCapture + 184) : null, _pinIndex);
            }
            set
            {
                // Narrowed from double to float for the native call, so 0.1, for example, is sent
                // as the nearest float.
                MACapture.ATVCapture_SetVolume(m_pCapture != null ? (MACapture.CAudioDevice*)((byte*)m_pCapture + 184) : null, _pinIndex, (float)value);
            }
        }

        unsafe protected override MACapture.CGraph* InternalConstructor()
        {
            // Uses Create's pointer at offset 0 as the graph view, unlike CreateInternalDevice,
            // which shifts it by 104 bytes.
            MACapture.CGraph* p = (MACapture.CGraph*)Create();
            return p;
        }

        void CreateAsyncAllocator()
        {
            IAsyncResult res = null;

            SimpleDelegate create = new SimpleDelegate(CreateAllocator);
            // Runs CreateAllocator on another thread through delegate BeginInvoke, then blocks on
            // its wait handle, so this returns only after CreateAllocator has finished.
            res = create.BeginInvoke(null, null);

            res.AsyncWaitHandle.WaitOne();
        }

        void RefreshImage()
        { // Image has been marked dirty, so create a dirty rectangle and invalidate it.
            // D3DImage needs Lock before AddDirtyRect and Unlock afterwards to publish the change;
            // the rectangle covers the whole image, for example 0,0,720,576 on a 720x576 image.
            _d3dImage.Lock();
            Int32Rect dirtyRect = new Int32Rect(0, 0, _d3dImage.PixelWidth, _d3dImage.PixelHeight);
            _d3dImage.AddDirtyRect(dirtyRect);
            _d3dImage.Unlock();
        }


        unsafe void ImageSetBackBuffer()
        {
            if (m_pAllocator == null) return;
            _d3dImage.Lock();
            // Runs on the image's dispatcher: surface 0 of the allocator is wrapped as an IntPtr
            // and bound as an IDirect3DSurface9 back buffer between Lock and Unlock.
            IntPtr IntPtrbackBuffer = new IntPtr(MACapture.GetBackSurface(m_pAllocator, 0));
            _d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtrbackBuffer);
            _d3dImage.Unlock();
        }

        unsafe void InitializeD3DImageBackBuffer()
        {
            // If either is missing this does nothing, and setup is tried again on the next
            // Direct3DImage assignment or new-surface callback.
            if (m_pAllocator == null || _d3dImage == null) return;

            SimpleDelegate run = new SimpleDelegate(ImageSetBackBuffer);
            object[] args = new object[0];
            // Queued asynchronously with an empty argument array because ImageSetBackBuffer takes
            // no parameters.
            _d3dImage.Dispatcher.BeginInvoke(run, args);
        }

        #endregion
    }
    #endregion

    #endregion
}
