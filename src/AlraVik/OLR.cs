/*
 * Gives managed code access to the native OLRegistu.dll online-registration API through P/Invoke
 * declarations, the marshaled OLRINFO, OLRSPYINFO and USERINFO structures, and the status, action
 * and flag constants those calls take or return. The key path, parent window handle and product
 * title sit in static fields, so every OLR instance reads and writes the same values.
 * OnLineRegister ties the calls together in a fixed order: it closes any spy for the title, reads
 * parameters and user data into structures, calls OLR_OpenOLR, and then enables or disables spy
 * tracking according to the returned status.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;

namespace AlraVik
{
    public class OLR
    {
        //*****************************************************
        //  OLR: Outil de gestion de l'enregistrement en ligne
        //*****************************************************
        private const Int32 OLR_CANNOT_REGISTERED =-1;
        /// <summary>
        /// Status codes returned by OLR_OpenOLR and matched in OnLineRegister's switch: -1 cannot
        /// register, 0 not registered, 1 already registered, 2 newly registered.
        /// </summary>
        private const Int32 OLR_NOT_REGISTERED = 0;
        private const Int32 OLR_ALREADY_REGISTERED = 1;
        private const Int32 OLR_NEWLY_REGISTERED = 2;

        // Action OLR
        private const Int32 OLR_OPEN_MANUAL = 1;
        /// <summary>
        /// Values for OLR_OpenOLR's dwTypeOLR argument; OnLineRegister passes OLR_OPEN_MANUAL (1)
        /// when bMenu is true and OLR_OPEN_AUTO (2) otherwise.
        /// </summary>
        private const Int32 OLR_OPEN_AUTO = 2;
        private const Int32 OLR_OPEN_SPY = 3;
        private const Int32 OLR_OPEN_INSTALL = 4;
        private const Int32 OLR_OPEN_REPUBLISH = 5;

        // Mode installation
        private const Int32 OLR_INSTALL_MODE_UNKNOWN = 0;
        private const Int32 OLR_INSTALL_MODE_COMPLETE = 1;
        private const Int32 OLR_INSTALL_MODE_UPDATE = 2;
        private const Int32 OLR_INSTALL_MODE_DEMO = 3;
        private const Int32 OLR_INSTALL_MODE_ADD_USER = 4;

        // Mode install new user
        private const Int32 OLR_UPDATE_MODE_NEW_REGISTER = 1;
        private const Int32 OLR_UPDATE_MODE_REGISTER_NOW = 2;

        // Mode de lecture des valeurs OLRINFO et USERINFO
        private const Int32 OLR_INIT_DATA = 1;      // init des donnees
        private const Int32 OLR_REINIT_DATA = 2;    // reinit complete des donnees
        private const Int32 OLR_UPDATE_DATA = 3;    // mise e jour des donnees

        // option configuration connexion internet
        private const Int32 OLR_CONNEXION_CONFIGURED = 1;
        private const Int32 OLR_CONNEXION_ACTIVED = 2;

        // Equivalence option dwFlags pour FRMFirstRoleReg
        private const Int32 OLR_NOFLAG = 0;                   // No flag
        /// <summary>
        /// These are distinct powers of two, so they combine with bitwise OR into OLR_OpenOLR's
        /// dwFlags; for example, OLR_FORCE_REGISTRATION | OLR_FORCE_TEXT_CLOSE gives 3.
        /// </summary>
        private const Int32 OLR_FORCE_REGISTRATION = 1;  // No close, do not register which means lock
        private const Int32 OLR_FORCE_TEXT_CLOSE = 2;    // Close button is replaced by a Force Quit button
        private const Int32 OLR_FORCE_TEXT_DONOTREGISTER = 4; // Force do not register
        private const Int32 OLR_FORCE_TEXT_EXIT = 8;     // Normally give into the dos shell a return to 1, see documentation

        /// <summary>
        /// Every import here uses stdcall and UTF-16 strings. ExactSpelling makes the runtime look
        /// up the export name exactly, with no A/W suffix. SetLastError means
        /// Marshal.GetLastWin32Error reports the native error after a call. A bool return is
        /// marshaled as a 4-byte Win32 BOOL, where nonzero means true.
        /// </summary>
        [DllImport("OLRegistu.dll", EntryPoint = "OLR_InitInfo",
         ExactSpelling = true, CharSet = CharSet.Unicode,
         SetLastError = true,
         CallingConvention = CallingConvention.StdCall)]
        public static extern bool OLR_InitInfo(
                                [param: MarshalAs(UnmanagedType.LPWStr)] string pszRegPath,
                                ref USERINFO pUserInfo,
                                int dwParam);

        /// <summary>
        /// USERINFO holds string fields and is not blittable, so for a ref argument the marshaler
        /// copies it into a 2048-byte native block before the call and copies that block back into
        /// the caller's struct afterwards.
        /// </summary>
        [DllImport("OLRegistu.dll", EntryPoint = "OLR_GetInfo",
        ExactSpelling = true, CharSet = CharSet.Unicode,
        SetLastError = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern bool OLR_GetInfo(
                                [param: MarshalAs(UnmanagedType.LPWStr)] string pszRegPath,
                                ref USERINFO pUserInfo);

        [DllImport("OLRegistu.dll", EntryPoint = "OLR_SetInfo",
        ExactSpelling = true, CharSet = CharSet.Unicode,
        SetLastError = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern bool OLR_SetInfo(
                                [param: MarshalAs(UnmanagedType.LPWStr)] string pszRegPath,
                                ref USERINFO pUserInfo);

        [DllImport("OLRegistu.dll", EntryPoint = "OLR_GetUserInfo",
       ExactSpelling = true, CharSet = CharSet.Unicode,
       SetLastError = true,
       CallingConvention = CallingConvention.StdCall)]
        public static extern bool OLR_GetUserInfo(
                                [param: MarshalAs(UnmanagedType.LPWStr)] string pszRegPath,
                                ref USERINFO pUserInfo);

        [DllImport("OLRegistu.dll", EntryPoint = "OLR_SetUserInfo",
        ExactSpelling = true, CharSet = CharSet.Unicode,
        SetLastError = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern bool OLR_SetUserInfo(
                                [param: MarshalAs(UnmanagedType.LPWStr)] string pszRegPath,
                                ref USERINFO pUserInfo);

        [DllImport("OLRegistu.dll", EntryPoint = "OLR_GetProductInfo",
        ExactSpelling = true, CharSet = CharSet.Unicode,
        SetLastError = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern bool OLR_GetProductInfo(
                                [param: MarshalAs(UnmanagedType.LPWStr)] string pszRegPath,
                                ref USERINFO pUserInfo);

        [DllImport("OLRegistu.dll", EntryPoint = "OLR_SetProductInfo",
        ExactSpelling = true, CharSet = CharSet.Unicode,
        SetLastError = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern bool OLR_SetProductInfo(
                                [param: MarshalAs(UnmanagedType.LPWStr)] string pszRegPath,
                                ref USERINFO pUserInfo);

        [DllImport("OLRegistu.dll", EntryPoint = "OLR_InitParam",
        ExactSpelling = true, CharSet = CharSet.Unicode,
        SetLastError = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern bool OLR_InitParam(
                                [param: MarshalAs(UnmanagedType.LPWStr)] string pszRegPath,
                                ref OLRINFO pOlrInfo,
                                int dwParam);

        /// <summary>
        /// The extra MarshalAs(UnmanagedType.Struct) matches the default for a value type, so the
        /// native side still receives a pointer to a 596-byte OLRINFO.
        /// </summary>
        [DllImport("OLRegistu.dll", EntryPoint = "OLR_GetParam",
        ExactSpelling = true, CharSet = CharSet.Unicode,
        SetLastError = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern bool OLR_GetParam(
                                [param: MarshalAs(UnmanagedType.LPWStr)] string pszRegPath,
                                [param: MarshalAs(UnmanagedType.Struct)] ref OLRINFO pOlrInfo);

        [DllImport("OLRegistu.dll", EntryPoint = "OLR_SetParam",
        ExactSpelling = true, CharSet = CharSet.Unicode,
        SetLastError = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern bool OLR_SetParam(
                                [param: MarshalAs(UnmanagedType.LPWStr)] string pszRegPath,
                                ref OLRINFO pOlrInfo);

        /// <summary>
        /// OnLineRegister passes the entry executable's full path as the first argument, reuses its
        /// oInfo, and acts only on the bool result.
        /// </summary>
        [DllImport("OLRegistu.dll", EntryPoint = "OLR_IsSpy",
        ExactSpelling = true, CharSet = CharSet.Unicode,
        SetLastError = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern bool OLR_IsSpy(
                                [param: MarshalAs(UnmanagedType.LPWStr)] string pszRegPath,
                                ref OLRINFO pOlrInfo);

        /// <summary>
        /// blnEnable travels as a 4-byte BOOL. A null pszAppPath reaches native code as a null
        /// pointer, which OnLineRegister relies on when disabling.
        /// </summary>
        [DllImport("OLRegistu.dll", EntryPoint = "OLR_EnableSpy",
        ExactSpelling = true, CharSet = CharSet.Unicode,
        SetLastError = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern bool OLR_EnableSpy(
                                    [param: MarshalAs(UnmanagedType.LPWStr)] string pszRegPath,
                                    [param: MarshalAs(UnmanagedType.LPWStr)] string pszAppPath,
                                    [param: MarshalAs(UnmanagedType.LPWStr)] string pszProductName,
                                    bool blnEnable);

        [DllImport("OLRegistu.dll", EntryPoint = "OLR_IsRegistered",
        ExactSpelling = true, CharSet = CharSet.Unicode,
        SetLastError = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern bool OLR_IsRegistered(
                               [param: MarshalAs(UnmanagedType.LPWStr)] string pszRegPath);

        [DllImport("OLRegistu.dll", EntryPoint = "OLR_Register",
        ExactSpelling = true, CharSet = CharSet.Unicode,
        SetLastError = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern bool OLR_Register(
                               [param: MarshalAs(UnmanagedType.LPWStr)] string pszRegPath);

        [DllImport("OLRegistu.dll", EntryPoint = "OLR_OpenSpy",
        ExactSpelling = true, CharSet = CharSet.Unicode,
        SetLastError = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern bool OLR_OpenSpy(
                               [param: MarshalAs(UnmanagedType.LPWStr)] string pszRegPath,
                               [param: MarshalAs(UnmanagedType.LPWStr)] string pszPathFolder,
                               [param: MarshalAs(UnmanagedType.LPWStr)] string pszProductName);

        [DllImport("OLRegistu.dll", EntryPoint = "OLR_CloseSpy",
        ExactSpelling = true, CharSet = CharSet.Unicode,
        SetLastError = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern bool OLR_CloseSpy(
                               [param: MarshalAs(UnmanagedType.LPWStr)] string pszProductName);

        [DllImport("OLRegistu.dll", EntryPoint = "OLR_SetDateRetry",
        ExactSpelling = true, CharSet = CharSet.Unicode,
        SetLastError = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern bool OLR_SetDateRetry(
                               [param: MarshalAs(UnmanagedType.LPWStr)] string pszPathReg);

        /// <summary>
        /// Returns an Int32 that is compared against the OLR_* status codes. Both structures go by
        /// reference, so values the native side writes come back into the caller's copies.
        /// hwndParent is IntPtr.Zero unless a handle was supplied.
        /// </summary>
        [DllImport("OLRegistu.dll", EntryPoint = "OLR_OpenOLR",
        ExactSpelling = true, CharSet = CharSet.Unicode,
        SetLastError = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 OLR_OpenOLR(
                                    IntPtr hwndParent,
                                    [param: MarshalAs(UnmanagedType.LPWStr)] string pszPathReg,
                                    [param: MarshalAs(UnmanagedType.Struct)] ref OLRINFO pOlrInfo,
                                    [param: MarshalAs(UnmanagedType.Struct)] ref USERINFO pUserInfo,
                                    Int32 dwTypeOLR,
                                    Int32 dwFlags);

        [DllImport("OLRegistu.dll", EntryPoint = "OLR_IsInternetConfigured",
        ExactSpelling = true, CharSet = CharSet.Unicode,
        SetLastError = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern bool OLR_IsInternetConfigured();

        /// <summary>
        /// byInstallMode is a single byte, so passing one of the Int32 OLR_INSTALL_MODE_* constants
        /// needs an explicit cast, for example (byte)OLR_INSTALL_MODE_UPDATE.
        /// </summary>
        [DllImport("OLRegistu.dll", EntryPoint = "OLR_UpdateModeInstall",
        ExactSpelling = true, CharSet = CharSet.Unicode,
        SetLastError = true,
        CallingConvention = CallingConvention.StdCall)]
        public static extern bool OLR_UpdateModeInstall([param: MarshalAs(UnmanagedType.LPWStr)] string pszRegPath,
                                    byte byInstallMode,
                                    int dwNewRegistration);


        /// <summary>
        /// Each ByValTStr field is an inline buffer of SizeConst UTF-16 chars, giving 4 + 32 + 32 +
        /// 512 + 4×4 = 596 bytes. Field order, types and SizeConst values must match the native
        /// definition, or every later field is read at the wrong offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct OLRINFO
        {
            [MarshalAs(UnmanagedType.I4)]
            public int dwSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szProductVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szURL;
            [MarshalAs(UnmanagedType.I4)]
            public int dwDelay;
            [MarshalAs(UnmanagedType.I4)]
            public int dwBlindRetries;
            [MarshalAs(UnmanagedType.I4)]
            public int blnOLRSpy;
            [MarshalAs(UnmanagedType.I4)]
            public int dwExecCount;
        }

        /// <summary>
        /// UnmanagedType.Bool makes blnShowIcon a 4-byte BOOL, so this is five 4-byte fields, 20
        /// bytes with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct OLRSPYINFO
        {
            [MarshalAs(UnmanagedType.I4)]
            public int dwSize;
            [MarshalAs(UnmanagedType.Bool)]
            public Boolean blnShowIcon;
            [MarshalAs(UnmanagedType.I4)]
            public int dwTimerLaunch;
            [MarshalAs(UnmanagedType.I4)]
            public int dwTimerClose;
            [MarshalAs(UnmanagedType.I4)]
            public int dwTimerLoop;
        }

        /// <summary>
        /// Sixteen 32-char, five 64-char and one 2-char buffers give 834 chars (1668 bytes).
        /// byInstallMode adds one byte, one padding byte aligns szReserve to 2 bytes, and
        /// szReserve's 189 chars bring the total to exactly 2048 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct USERINFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szNom;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPrenom;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szSociete;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szFonction;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szAdresse;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szVille;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szPays;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szEmail;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szTelephone;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szFax;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szCodePostal;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szNumMaster;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szNameSoftware;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szDisplaySoftware;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szVersionSoftware;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szLanguage;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szNumLicense;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szNumberOfPost;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szTypeOfProduct;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szVersionOs;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szRemarque;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
            public string szDisableModem;
            /// <summary>
            /// U1 keeps this to one byte, so szReserve starts after one byte of alignment padding,
            /// at offset 1670.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public byte byInstallMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 189)]
            public string szReserve;
        }

        //****************************************
        //  Methodes en C# d'utilisation d'OLR  ==
        //  Renvoi false en cas d'erreur        ==
        //****************************************

        private static string _szAppTitle = "";

        /// <summary>
        /// These backing fields are static although they are exposed through instance properties.
        /// Constructing another OLR, or setting a property on any instance, changes the values that
        /// every instance uses.
        /// </summary>
        private static string _szKeyName;
        public string szKeyName { get { return _szKeyName; } set { _szKeyName = value; } }

        /// <summary>
        /// Backs the product title that OnLineRegister passes to OLR_CloseSpy; it starts as an
        /// empty string and neither constructor sets it.
        /// </summary>
        public string szTitleProd { get { return _szAppTitle; } set { _szAppTitle = value; } }


        private static IntPtr _hWnd;
        public IntPtr hWnd { get { return _hWnd; } set { _hWnd = value; } }

        /// <summary>
        /// Resets the shared handle to IntPtr.Zero, so OLR_OpenOLR gets no parent window unless
        /// hWnd is set afterwards.
        /// </summary>
        public OLR(string KeyName)
        {
            szKeyName = KeyName;
            _hWnd = IntPtr.Zero;
        }
        /// <summary>
        /// Stores the handle in the shared static field, replacing any handle an earlier instance
        /// set.
        /// </summary>
        public OLR(string KeyName, IntPtr hWnd)
        {
            szKeyName = KeyName;
            _hWnd = hWnd;
        }
        /// <summary>
        /// Returns true unless an exception is thrown, such as DllNotFoundException or
        /// EntryPointNotFoundException when the native library or an export is missing. The bool
        /// results of the native calls are not checked, so true does not mean the user registered.
        /// </summary>
        public bool OnLineRegister(bool bMenu)
        {
            // Both structures start zeroed with null strings. OLR_GetParam and OLR_GetInfo fill
            // them from _szKeyName before OLR_OpenOLR receives them, and a false result from
            // either call is ignored.
            OLRINFO oInfo = new OLRINFO();
            USERINFO oUser = new USERINFO();
            Int32 hRetCode;
            string szFolder;

            try
            {
                // Runs before the reads and OLR_OpenOLR so that any spy for this title is closed
                // first; while szTitleProd is unset, it receives an empty string.
                OLR_CloseSpy(_szAppTitle);
                // init des variables locales
                OLR_GetParam(_szKeyName, ref oInfo);
                OLR_GetInfo(_szKeyName, ref oUser);

                // Ouverture OLR
                hRetCode = OLR.OLR_CANNOT_REGISTERED;
                if (bMenu)
                {
                    hRetCode = OLR_OpenOLR(_hWnd, _szKeyName, ref oInfo, ref oUser, OLR_OPEN_MANUAL, OLR.OLR_NOFLAG);
                }
                else
                {
                    hRetCode = OLR_OpenOLR(_hWnd, _szKeyName, ref oInfo, ref oUser, OLR_OPEN_AUTO, OLR.OLR_NOFLAG);
                }

                // enregistrement nouveau suivi spy
                switch (hRetCode)
                {
                    // Newly registered: tracking is disabled for oUser.szNameSoftware, with a null
                    // application path.
                    case OLR.OLR_NEWLY_REGISTERED:
                        OLR_EnableSpy(_szKeyName, null, oUser.szNameSoftware, false);
                        break;
                    // Not registered: the entry executable's full path is passed to OLR_IsSpy, and
                    // only if that returns true is tracking enabled for that path and
                    // oUser.szNameSoftware.
                    case OLR.OLR_NOT_REGISTERED:
                        // GetEntryAssembly returns null when the process was started from
                        // unmanaged code; the resulting NullReferenceException is caught below,
                        // and the method returns false.
                        szFolder = Assembly.GetEntryAssembly().Location;
                        szFolder = Path.GetFullPath(szFolder);
                        if (OLR_IsSpy(szFolder, ref oInfo))
                        {
                            OLR_EnableSpy(_szKeyName, szFolder, oUser.szNameSoftware, true);
                        }
                        break;
                    // -1 needs no action, and 1 (already registered) or any other unlisted code
                    // has no case, so the spy state is left as it is.
                    case OLR.OLR_CANNOT_REGISTERED: // Impossible de s'enregistrer 
                        break;
                }
            }
            catch (Exception err) { Console.WriteLine(err); return false; }
            return true;
        }
    }
}
