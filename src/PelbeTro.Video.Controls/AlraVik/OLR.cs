using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

namespace AlraVik
{
	/// <summary>
	/// brief Structures and class
	/// </summary>
	///
	public class OLR
	{
		#region OLRINFO
		/// <summary>
		/// OLRINFO: Open Line Register structure information
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct OLRINFO
		{

			/// <summary>
			/// Layout must match the native struct field for field. Sequential layout with Unicode
			/// strings means each ByValTStr is SizeConst UTF-16 characters inline: 16 + 16 + 256
			/// characters, plus five 4-byte integers.
			/// </summary>
			[MarshalAs(UnmanagedType.I4)]
			public Int32 dwSize;

			/// <summary>
			/// ByValTStr truncates longer strings to SizeConst - 1 characters plus the terminator,
			/// so at most 15 characters reach the native side here.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
			public string szVersion;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
			public string szProductVersion;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
			public string szURL;

			[MarshalAs(UnmanagedType.I4)]
			public Int32 dwDelay;

			[MarshalAs(UnmanagedType.I4)]
			public Int32 dwBlindRetries;

			/// <summary>
			/// Marshalled as a 4-byte integer, not a bool, to keep the native layout; treat it as 0
			/// or non-zero.
			/// </summary>
			[MarshalAs(UnmanagedType.I4)]
			public Int32 blnOLRSpy;

			[MarshalAs(UnmanagedType.I4)]
			public Int32 dwExecCount;
		}
		#endregion
    
		#region OLRSPYINFO
		// OLRSPYINFO: Open Line Register structure information for spy of the application "lord.exe"
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct OLRSPYINFO
		{

			[MarshalAs(UnmanagedType.I4)]
			public Int32 dwSize;

			/// <summary>
			/// UnmanagedType.Bool is the 4-byte Win32 BOOL, so this field takes 4 bytes, like the
			/// integers around it.
			/// </summary>
			[MarshalAs(UnmanagedType.Bool)]
			public bool blnShowIcon;

			[MarshalAs(UnmanagedType.I4)]
			public Int32 dwTimerLaunch;

			[MarshalAs(UnmanagedType.I4)]
			public Int32 dwTimerClose;

			[MarshalAs(UnmanagedType.I4)]
			public Int32 dwTimerLoop;
		}
		#endregion

		#region USERINFO
		/// <summary>
		/// USERINFO: User information structure
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct USERINFO
		{

			/// <summary>
			/// Every string field has a fixed inline length, and their order defines the native
			/// layout. Reordering fields or changing a SizeConst shifts every later field and
			/// corrupts what the library reads or writes.
			/// </summary>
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

			/// <summary>
			/// Only one character plus the terminator fits here.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
			public string szDisableModem;

			/// <summary>
			/// A single byte follows the strings. Its values line up with the OLR_INSTALL_MODE_*
			/// constants (0 to 4).
			/// </summary>
			[MarshalAs(UnmanagedType.U1)]
			public byte byInstallMode;

			/// <summary>
			/// Sized to fill out the native structure. If fields are added above, shrink this so
			/// the total size stays the same.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 189)]
			public string szReserve;
		}
		#endregion

		#region Constants

		// Returns values OLR_OpenOLR
		private const int OLR_CANNOT_REGISTERED = -1;
		/// <summary>
		/// Return codes of OLR_OpenOLR, matched in the switch in OnLineRegister. Any other value
		/// falls to the default branch.
		/// </summary>
		private const int OLR_NOT_REGISTERED = 0;
		private const int OLR_ALREADY_REGISTERED = 1;
		private const int OLR_NEWLY_REGISTERED = 2;

		// Types of Open Line Register
		private const int OLR_OPEN_MANUAL = 1;		// Manual (launched from a menu)
		private const int OLR_OPEN_AUTO = 2;		// Automatic (with the management options)
		private const int OLR_OPEN_SPY = 3;			// Spy
		private const int OLR_OPEN_INSTALL = 4;     // Installer
		private const int OLR_OPEN_REPUBLISH = 5;	// Republish demo

		// Mode of installation
		private const int OLR_INSTALL_MODE_UNKNOWN = 0;
		private const int OLR_INSTALL_MODE_COMPLETE = 1;
		private const int OLR_INSTALL_MODE_UPDATE = 2;
		private const int OLR_INSTALL_MODE_DEMO	= 3;
		private const int OLR_INSTALL_MODE_ADD_USER = 4;

		// Mode of upgrade
		private const int OLR_UPDATE_MODE_NEW_REGISTER = 1;  // new registration
		private const int OLR_UPDATE_MODE_REGISTER_NOW = 2;  // register

		// OLR_InitInfo
		private const int OLR_INIT_DATA			= 1;  
		private const int OLR_REINIT_DATA		= 2; 
		private const int OLR_UPDATE_DATA		= 3;

		// Connexion Internet
		private const int OLR_CONNEXION_CONFIGURED = 1;
		private const int OLR_CONNEXION_ACTIVED = 2;
		
		// Flags
		private const int OLR_NOFLAG = 0;
		/// <summary>
		/// Bit flags meant to be ORed into the dwFlags argument of OLR_OpenOLR; the values are
		/// powers of two so they can combine.
		/// </summary>
		private const int OLR_FORCE_REGISTRATION = 1;  // pre-registrer forcer l'enregistrement
		private const int OLR_FORCE_TEXT_CLOSE = 2;  // texte fermeture ne pas enregistrer change par enregistrer
		private const int OLR_FORCE_TEXT_DONOTREGISTER = 4; // texte a l'ouverture ne pas enregistrer = quitter
		private const int OLR_FORCE_TEXT_EXIT = 8; // texte a l'ouverture ne pas enregistrer = quitter
        
		#endregion

		// Static
		private static string _szKeyName;
		/// <summary>
		/// The key name and window handle are static, so every OLR instance shares them.
		/// Constructing a second instance overwrites the values the first one uses.
		/// </summary>
		private static IntPtr _hWnd;

		#region DLL Import Functions

		/// <summary>
		/// Initialize the default configuration of the structure USERINFO and load the file .ini
		/// </summary>
		/// <param name="pszRegPath">Path of section in the registry regedit</param>
		/// <param name="pUserInfo">Structure to be initialized</param>
		/// <param name="dwParam">include or not include the data loaded from the file ini</param>
		/// <returns>Returns if success</returns>
		[DllImport("OLRegistu.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
		public static extern bool OLR_InitInfo([MarshalAs(UnmanagedType.LPWStr)]string pszRegPath, ref USERINFO pUserInfo, Int32 dwParam);

		/// <summary>
		/// Retrieves information users from the registry
		/// </summary>
		/// <param name="pszRegPath">Path of section in the registry regedit</param>
		/// <param name="pUserInfo">Structure containing the information of user</param>
		/// <returns>Returns if success</returns>
		[DllImport("OLRegistu.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
		public static extern bool OLR_GetInfo([MarshalAs(UnmanagedType.LPWStr)]string pszRegPath, ref USERINFO pUserInfo);
        
		/// <summary>
		/// Save user information to the registry
		/// </summary>
		/// <param name="pszRegPath">Path of section in the registry regedit</param>
		/// <param name="pUserInfo">Structure containing the information of user</param>
		/// <returns>Returns if success</returns>
		[DllImport("OLRegistu.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
		public static extern bool OLR_SetInfo([MarshalAs(UnmanagedType.LPWStr)]string pszRegPath, ref USERINFO pUserInfo);

		/// <summary>
		/// Retrieves User information from the registry
		/// </summary>
		/// <param name="pszRegPath">Path of section in the registry regedit</param>
		/// <param name="pUserInfo">Structure containing the information of user</param>
		/// <returns>Returns if success</returns>
		[DllImport("OLRegistu.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
		public static extern bool OLR_GetUserInfo([MarshalAs(UnmanagedType.LPWStr)]string pszRegPath, ref USERINFO pUserInfo);

		/// <summary>
		/// Save User information to the registry
		/// </summary>
		/// <param name="pszRegPath">Path of section in the registry regedit</param>
		/// <param name="pUserInfo">Structure containing the information of user</param>
		/// <returns>Returns if success</returns>
		[DllImport("OLRegistu.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
		public static extern bool OLR_SetUserInfo([MarshalAs(UnmanagedType.LPWStr)]string pszRegPath, ref USERINFO pUserInfo);

		/// <summary>
		/// Retrieves information product from the registry
		/// </summary>
		/// <param name="pszRegPath">Path of section in the registry regedit</param>
		/// <param name="pUserInfo">Structure containing the information of product</param>
		/// <returns>Returns if success</returns>
		[DllImport("OLRegistu.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
		public static extern bool OLR_GetProductInfo([MarshalAs(UnmanagedType.LPWStr)]string pszRegPath, ref USERINFO pUserInfo);

		/// <summary>
		/// Save product information to the registry
		/// </summary>
		/// <param name="pszRegPath">Path of section in the registry regedit</param>
		/// <param name="pUserInfo">Structure containing the information of product</param>
		/// <returns>Returns if success</returns>
		[DllImport("OLRegistu.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
		public static extern bool OLR_SetProductInfo([MarshalAs(UnmanagedType.LPWStr)]string pszRegPath, ref USERINFO pUserInfo);

		/// <summary>
		/// Initialize the default configuration of the structure OLRINFO and load the file .ini
		/// </summary>
		/// <param name="pszRegPath">Path of section in the registry regedit</param>
		/// <param name="pOlrInfo">Structure to be initialized</param>
		/// <param name="dwParam">include or not include the data loaded from the file ini</param>
		/// <returns>Returns if success</returns>
		[DllImport("OLRegistu.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
		public static extern bool OLR_InitParam([MarshalAs(UnmanagedType.LPWStr)]string pszRegPath, ref OLRINFO pOlrInfo, Int32 dwParam);
      
		/// <summary>
		/// Retrieves options from the registry
		/// </summary>
		/// <param name="pszRegPath">Path of section in the registry regedit</param>
		/// <param name="pOlrInfo">Structure containing the options</param>
		/// <returns>Returns if success</returns>
		[DllImport("OLRegistu.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
		public static extern bool OLR_GetParam([MarshalAs(UnmanagedType.LPWStr)]string pszRegPath, [MarshalAs(UnmanagedType.Struct)]ref OLRINFO pOlrInfo);

		/// <summary>
		/// Save options to the registry
		/// </summary>
		/// <param name="pszRegPath">Path of section in the registry regedit</param>
		/// <param name="pOlrInfo">Structure containing the options</param>
		/// <returns>Returns if success</returns>
		[DllImport("OLRegistu.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
		public static extern bool OLR_SetParam([MarshalAs(UnmanagedType.LPWStr)]string pszRegPath, ref OLRINFO pOlrInfo);

		/// <summary>
		/// Test if a spying is configured to the registry
		/// </summary>
		/// <param name="pszRegPath">Path of section in the registry regedit</param>
		/// <param name="pOlrInfo">Structure containing the options</param>
		/// <returns>Returns if a spying is configured to the registry</returns>
		[DllImport("OLRegistu.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
		public static extern bool OLR_IsSpy([MarshalAs(UnmanagedType.LPWStr)]string pszRegPath, ref OLRINFO pOlrInfo);

		/// <summary>
		/// Launch or stop the software "lord.exe"
		/// </summary>
		/// <param name="pszRegPath">Path of section in the registry regedit</param>
		/// <param name="pszAppPath">Path of the current application</param>
		/// <param name="pszProductName">Complete name of the product</param>
		/// <param name="blnEnable">Activate or not activate the spying</param>
		/// <returns>Returns if success</returns>
		[DllImport("OLRegistu.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
		public static extern bool OLR_EnableSpy([MarshalAs(UnmanagedType.LPWStr)]string pszRegPath, [MarshalAs(UnmanagedType.LPWStr)]string pszAppPath, 
										[MarshalAs(UnmanagedType.LPWStr)]string pszProductName, bool blnEnable);

		/// <summary>
		/// Calculates if a program is registered in the registry
		/// </summary>
		/// <param name="pszRegPath">Path of section in the registry regedit</param>
		/// <returns>Returns if the registration</returns>
		[DllImport("OLRegistu.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
		public static extern bool OLR_IsRegistered([MarshalAs(UnmanagedType.LPWStr)]string pszRegPath);

		/// <summary>
		/// Launch a registration of the product
		/// </summary>
		/// <param name="pszRegPath">Path of section in the registry regedit</param>
		/// <returns>Returns if success</returns>
		[DllImport("OLRegistu.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
		public static extern bool OLR_Register([MarshalAs(UnmanagedType.LPWStr)]string pszRegPath);

		/// <summary>
		/// Open the spy
		/// </summary>
		/// <param name="pszRegPath">Path of section in the registry regedit</param>
		/// <param name="pszPathFolder">Current path</param>
		/// <param name="pszProductName">Complete name of the product</param>
		/// <returns>Returns if success</returns>
		[DllImport("OLRegistu.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
		public static extern bool OLR_OpenSpy([MarshalAs(UnmanagedType.LPWStr)]string pszRegPath, [MarshalAs(UnmanagedType.LPWStr)]string pszPathFolder,
													[MarshalAs(UnmanagedType.LPWStr)]string pszProductName);

		/// <summary>
		/// Closes the spy
		/// </summary>
		/// <param name="pszProductName">Complete name of the product</param>
		/// <returns>Returns if success</returns>
		[DllImport("OLRegistu.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
		public static extern bool OLR_CloseSpy([MarshalAs(UnmanagedType.LPWStr)]string pszProductName);

		/// <summary>
		/// Initialize the shedule date
		/// </summary>
		/// <param name="pszPathReg">Path of section in the registry regedit</param>
		/// <returns>Returns if success</returns>
		[DllImport("OLRegistu.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
		public static extern bool OLR_SetDateRetry([MarshalAs(UnmanagedType.LPWStr)]string pszPathReg);

		/// <summary>
		/// Open the dialog for the registration
		/// </summary>
		/// <param name="hwndParent">Window handle parent</param>
		/// <param name="pszRegPath">Path of section in the registry regedit</param>
		/// <param name="pOlrInfo">Configuration structure</param>
		/// <param name="pUserInfo">Structure containing the information of user</param>
		/// <param name="dwTypeOLR">Type of registration (OLR_OPEN_MANUAL, OLR_OPEN_AUTO, OLR_OPEN_INSTALL, OLR_OPEN_SPY, OLR_OPEN_REPUBLISH)</param>
		/// <param name="dwFlags">Flags (OLR_NOFLAG, OLR_FORCE_REGISTRATION, OLR_FORCE_TEXT_CLOSE, OLR_FORCE_TEXT_DONOTREGISTER, OLR_FORCE_TEXT_EXIT)</param>

		/// <returns>Returns -1 (error, cannot register), 0 (not registered), 1 (already registered), 2 (new registration)</returns>
		[DllImport("OLRegistu.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
		public static extern Int32 OLR_OpenOLR(IntPtr hwndParent, [MarshalAs(UnmanagedType.LPWStr)]string pszRegPath,
			                             [MarshalAs(UnmanagedType.Struct)]ref OLRINFO pOlrInfo, [MarshalAs(UnmanagedType.Struct)]ref USERINFO pUserInfo, 
										 Int32 dwTypeOLR, Int32 dwFlags);
        
		/// <summary>
		/// Tests if internet is available
		/// </summary>
		/// <returns>Returns if Internet is configured</returns>
		[DllImport("OLRegistu.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
		public static extern bool OLR_IsInternetConfigured();
	
		/// <summary>
		/// Change the update mode if the demo or complete installation
		/// </summary>
		/// <param name="pszRegPath">Path of section in the registry regedit</param>
		/// <param name="byInstallMode">new millage of installation</param>
		/// <param name="dwNewRegistration">Change (1 = new seial, 2 = update + serial)</param>
		/// <returns>Returns if success</returns>
		[DllImport("OLRegistu.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
		public static extern bool OLR_UpdateModeInstall([MarshalAs(UnmanagedType.LPWStr)]string pszRegPath, byte byInstallMode, Int32 dwNewRegistration);

		#endregion

		#region Variables
		
		/// <summary>
		/// Static like the key name, so the title is shared across instances. It stays empty until
		/// set, and OLR_CloseSpy receives that empty title.
		/// </summary>
		private static string _szAppTitle = "";

		/// <summary>
		/// get or set the handle current application
		/// </summary>
		public IntPtr hWnd
		{
			get
			{
				return _hWnd;
			}
			set
			{
				_hWnd = value;
			}
		}
		
		/// <summary>
		/// get or set the registry path of the current application
		/// </summary>
		public string szKeyName
		{
			get
			{
				return _szKeyName;
			}
			set
			{
				_szKeyName = value;
			}
		}
		
		/// <summary>
		/// get or set the title of the application (only to close the spy "lord.exe")
		/// </summary>
		public string szTitleProd
		{
			get
			{
				return _szAppTitle;
			}
			set
			{
				_szAppTitle = value;
			}
		}

		#endregion

		#region Constructors
		/// <summary>
		///	Constructor without defined a window handle
		/// </summary>
		/// <param name="KeyName"> Registry path of section for product </param>
		public OLR(string KeyName)
		{
			szKeyName = KeyName;
			// Zero means the dialog is opened with no parent window.
			_hWnd = IntPtr.Zero;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="KeyName"> Registry path of section for product </param>
		/// <param name="hWnd"> Window handle of product </param>
		public OLR(string KeyName, IntPtr hWnd)
		{
			szKeyName = KeyName;
			// This stores into the same static field that the hWnd property reads, so it affects
			// all instances.
			_hWnd = hWnd;
		}
		#endregion

		#region Functions

		/// <summary>
		/// Launch a registration of the product
		/// </summary>
		/// <param name="bMenu"> About menu => dialog for registration or dialog for register update </param>
		/// <returns>Returns if success</returns> 
		public bool OnLineRegister(bool bMenu)
		{
			// Both structures start zeroed and are filled by OLR_GetParam and OLR_GetInfo. dwSize
			// is never set here, so its value is whatever the native reads leave in it.
			OLRINFO sLocalOlrInfo =  new OLRINFO();
			USERINFO sLocalUserInfo = new USERINFO();
			
			// Only a managed exception makes this return false. The bool results of the native
			// calls are not checked, so a failed read or a -1 from the dialog still returns true.
			try
			{

				// close spy
				OLR_CloseSpy(szTitleProd);

				// get options page
				OLR_GetParam(szKeyName, ref sLocalOlrInfo );

				// get information of user
				OLR_GetInfo(szKeyName, ref sLocalUserInfo);

				// open dialog
				int ret = -1;
				// The dialog is opened as OLR_OPEN_MANUAL when called from the menu and as
				// OLR_OPEN_AUTO otherwise; no flags are passed in either case. Both structures go
				// by ref, so anything the dialog writes into them is visible to the switch below.
				if(bMenu == true)
					ret = OLR_OpenOLR(hWnd, szKeyName, ref sLocalOlrInfo, ref sLocalUserInfo, OLR_OPEN_MANUAL, OLR_NOFLAG);
				else
					ret = OLR_OpenOLR(hWnd, szKeyName, ref sLocalOlrInfo, ref sLocalUserInfo, OLR_OPEN_AUTO, OLR_NOFLAG);

				// registration
				switch(ret)
				{
					// Failure and "already registered" leave the helper closed. Unknown return
					// codes also fall to default and change nothing.
					case(OLR_CANNOT_REGISTERED):
						// Error, Open Line Register can't register
						break;
					case(OLR_ALREADY_REGISTERED):
						// Already registered
						break;
					// After a new registration the reminder helper is switched off. The
					// application path is passed as null because disabling does not need it here.
					case(OLR_NEWLY_REGISTERED):
						// New registration
						OLR_EnableSpy(szKeyName, null, sLocalUserInfo.szNameSoftware, false);
						break;
					// Not registered: the helper is turned on again, because it was closed at the
					// start of this method.
					case(OLR_NOT_REGISTERED):
						// Not registered
						string strPath = Assembly.GetEntryAssembly().Location;
						strPath = Path.GetFullPath(strPath);
						// The spy check is given the entry assembly's full path, not szKeyName,
						// while OLR_EnableSpy still takes szKeyName as its registry section. Only
						// when OLR_IsSpy returns true is the helper started, pointed at this
						// executable and named after szNameSoftware.
						if (OLR_IsSpy(@strPath, ref sLocalOlrInfo ) == true)
							OLR_EnableSpy(szKeyName, strPath, sLocalUserInfo.szNameSoftware, true);
						break;
					default:
						// Error unknow
						break;

				}
			}
			catch(Exception err)
			{
				// The exception is only written to the console; in a Windows Forms application
				// this is usually not visible.
				Console.WriteLine(err);
				return false;
			}

			return true;
		}
		#endregion
	}
}
