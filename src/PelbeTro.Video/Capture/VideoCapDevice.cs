/*
 * Abstract base for capture devices that holds a native device pointer obtained from the derived
 * class. Timecode reads, seeks, transport commands, status queries and property dialogs are all
 * forwarded to MACapture exports. The pointer is created once in the constructor through
 * CreateInternalDevice, and every method passes it unchanged, returning the native int result as
 * it comes. Boolean getters turn native results into bool by comparing them with true or with 1.
 */
using System;
using System.Runtime.InteropServices;

namespace PelbeTro.Video.Capture
{
    #region VideoCapDevice
    public abstract class VideoCapDevice : Graph
    {
        #region Common Members

        /// <summary>
        /// Set once by the constructor from CreateInternalDevice; every device call below passes it
        /// unchanged.
        /// </summary>
        unsafe protected MACapture.CVideoCapDevice* m_pDevice;

        /// <summary>
        /// Called from the base constructor, so an override runs before the derived constructor's
        /// body and must not rely on state that body sets.
        /// </summary>
        protected abstract unsafe MACapture.CVideoCapDevice* CreateInternalDevice();

        public unsafe VideoCapDevice()
        {
            // Becomes true only after the device pointer is obtained; if CreateInternalDevice
            // throws, the finally disposes the object and the exception continues to the caller.
            bool kill = false;

            try
            {
                m_pDevice = CreateInternalDevice();
                kill = true;
            }
            finally
            {
                if (!kill) Dispose(true);
            }
        }

        public unsafe void InitDevice(CompatibleDevice device)
        {
            // Dereferences the other device's pointer as an int pointer and passes the first int
            // stored there, not the pointer itself.
            MACapture.VideoCapDevice_InitDevice(m_pDevice, *((int*)(void*)device.m_pDevice));
        }

        //Return True if it has WDM Device
        //Return False if it does not has
        public unsafe bool HasDevice
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool pBool = true;

                // The native result is compared with true, so only a result equal to true gives
                // true; HasTransport, HasCamera and HasTimecode repeat this.
                return (MACapture.VideoCapDevice_HasDevice(m_pDevice) == pBool) ? true : false;
            }
        }

        //Return True if it has VTR
        //Return False if it does not has VTR
        public unsafe bool HasTransport
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool pBool = true;

                return (MACapture.VideoCapDevice_HasTransport(m_pDevice) == pBool) ? true : false;
            }
        }

        //Return True if it has Camera
        //Return False if it does not has Camera
        public unsafe bool HasCamera
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool pBool = true;

                return (MACapture.VideoCapDevice_HasCamera(m_pDevice) == pBool) ? true : false;
            }
        }

        //Return True if it has timecode
        //Return False if it does not has timecode
        public unsafe bool HasTimecode
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool pBool = true;

                return (MACapture.VideoCapDevice_HasTimecode(m_pDevice) == pBool) ? true : false;
            }
        }

        public unsafe int GetTimecode(ref Timecode timecode)
        {
            // Only the Timecode's native pointer is passed, the ref parameter is never reassigned
            // here, and the int result comes back as the native call gave it.
            int i = MACapture.VideoCapDevice_GetTimecode(m_pDevice, timecode.m_pTimeCode);
            return i;
        }

        public unsafe int GetRelativeTimecode(ref Timecode timecode)
        {
            int i = MACapture.VideoCapDevice_GetRelativeTimecode(m_pDevice, timecode.m_pTimeCode);
            return i;
        }

        public unsafe int SeekATN(int iHr, int iMn, int iSc, int iFr, int AvgTimePerFrame)
        {
            // All five values go to the native seek unchanged, with no range checks here.
            int i = MACapture.VideoCapDevice_SeekATN(m_pDevice, iHr, iMn, iSc, iFr, AvgTimePerFrame);
            return i;
        }

        //Return power status of the device
        public unsafe int PowerMode
        {
            get
            {
                int Power = MACapture.VideoCapDevice_GetPowerMode(m_pDevice);
                return Power;
            }
        }

        public unsafe int VtrPlay()
        {
            // Each Vtr command forwards to its native export, keeps no local state and returns its
            // int result unchanged.
            int i = MACapture.VideoCapDevice_VtrPlay(m_pDevice);
            return i;
        }

        public unsafe int VtrPause()
        {
            int i = MACapture.VideoCapDevice_VtrPause(m_pDevice);
            return i;
        }

        public unsafe int VtrStop()
        {
            int i = MACapture.VideoCapDevice_VtrStop(m_pDevice);
            return i;
        }

        public unsafe int VtrRecord()
        {
            int i = MACapture.VideoCapDevice_VtrRecord(m_pDevice);
            return i;
        }

        public unsafe int VtrRewind()
        {
            int i = MACapture.VideoCapDevice_VtrRewind(m_pDevice);
            return i;
        }

        public unsafe int VtrForward()
        {
            int i = MACapture.VideoCapDevice_VtrForward(m_pDevice);
            return i;
        }

        public unsafe int VtrFastRewind()
        {
            int i = MACapture.VideoCapDevice_VtrFastRewind(m_pDevice);
            return i;
        }

        public unsafe int VtrFastForward()
        {
            int i = MACapture.VideoCapDevice_VtrFastForward(m_pDevice);
            return i;
        }

        public unsafe int VtrPlayFastRewind()
        {
            int i = MACapture.VideoCapDevice_VtrPlayFastRewind(m_pDevice);
            return i;
        }

        public unsafe int VtrPlayFastForward()
        {
            int i = MACapture.VideoCapDevice_VtrPlayFastForward(m_pDevice);
            return i;
        }

        //Return True if VTR or camera is under PAL mode
        //Return False otherwise
        public unsafe bool IsPAL
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Only an exact 1 means PAL; any other value, such as 0 or 2, gives false.
                return (MACapture.VideoCapDevice_IsPAL(m_pDevice) == 1) ? true : false;
            }
        }

        /// <summary>
        /// Does nothing in this base class; an override may supply behaviour for the given device
        /// list.
        /// </summary>
        public virtual void FreeDevices(CompatibleDeviceList devices)
        {
        }

        public unsafe void ShowDeviceProperties(IntPtr hOwner)
        {
            // IntPtr.Zero becomes a null HWND__ pointer and any other value is reinterpreted as
            // the owner window; ShowDeviceOutputProperties does the same.
            HWND__* hOwner2 = (hOwner != IntPtr.Zero) ? ((HWND__*)(void*)hOwner) : null;
            MACapture.VideoCapDevice_ShowDeviceProperties(m_pDevice, hOwner2);
        }

        public unsafe void ShowDeviceOutputProperties(IntPtr hOwner)
        {
            HWND__* hOwner2 = (hOwner != IntPtr.Zero) ? ((HWND__*)(void*)hOwner) : null;
            MACapture.VideoCapDevice_ShowDeviceOutputProperties(m_pDevice, hOwner2);
        }

        #endregion
    }
    #endregion
}
