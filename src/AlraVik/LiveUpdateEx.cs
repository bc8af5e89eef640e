/*
 * Wraps a native update library through P/Invoke and uses it to check for updates, download them,
 * install them and close an owner window. Every method reads the registry key name and window
 * handle from two static fields, so the constructors and properties set state that all instances
 * share. OnLiveUpdateAuto asks the library which task is pending and then either downloads or
 * applies a patch. The manual, install and full-silent paths go straight to downloading or
 * launching. Whenever the launcher starts, WM_CLOSE is posted to the owner window, and OnClose
 * refuses to destroy that window while an update is running.
 */
using System;

using System.Runtime.InteropServices;
using System.Windows.Interop;

using System.Windows;


namespace AlraVik
{
	public class LiveUpdateEx
	{

		/// <summary>
		/// Extended error codes from the library are negative, and the helpers below treat only -1
		/// through -40 as library errors.
		/// </summary>
		private const int ERROR_LU_REGKEY_UNKNOWN		= -8;
		private const int ERROR_LU_DATA_PATH_NOT_FOUND  = -11;
		private const int ERROR_LU_NOT_ADMIN			= -31;
		private const int ERROR_LU_NOT_INSTALLED		= -34;
	
		/// <summary>
		/// Return values of IsLiveUpdateNeeded, which OnLiveUpdateAuto switches on.
		/// </summary>
		private const int LU_TASK_NOTHING				= 0;
		private const int LU_TASK_GET_PATCH				= 1;
		private const int LU_TASK_APPLY_PATCH			= 2;

		/// <summary>
		/// Values for the dwMode argument of LiveUpdate; only the user configuration value is
		/// passed anywhere in this class.
		/// </summary>
		private const int LU_USER_CONFIGURATION			=0;
		private const int LU_FORCE_WIZARD				=2;
		private const int LU_FORCE_WIZARD_BEGIN			=5;
		private const int LU_FORCE_SILENT				=1;
		private const int LU_FORCE_SILENT_WITH_RAS		=3;
		private const int LU_FORCE_FULL_SILENT			=4;
		private const int WM_CLOSE						= 0x0010;

		private const int ERROR_SUCCESS					= 0;


		public const int LU_TYPE_OF_UPDATE_CODE			= 1;
		public const int LU_TYPE_OF_UPDATE_DATA			= 2;
	
		private const int IDOK							= 1;
		private const int LU_MSG_NEW_PATCH_RECEIVED		= 1;

		/// <summary>
		/// Outcome codes expected in wParam of the full-silent finish message, read by
		/// OnLUFullSilentFinish.
		/// </summary>
		public const int MSG_LU_FULLSILENT_NO_INSTALL = 0;
		public const int MSG_LU_FULLSILENT_INSTALL    = 1;

		private const int  ERROR_LU_LAST				= -40;
		private const int  ERROR_LU_BASE				= -1;
		
		/// <summary>
		/// These fields are static, so every instance shares one key and one window handle, and the
		/// latest constructor or setter call decides what all methods use.
		/// </summary>
		private static string _szKeyName;
		private static IntPtr _hWnd;




		public IntPtr hWnd
		{
			set { _hWnd = value; }
			get { return _hWnd; }
		}

		public string szKeyProd
		{
			set { _szKeyName = value; }
			get { return _szKeyName; }
		}
		/////////////////////////////////////////
		//Register Window Messages
		/////////////////////////////////////////
		public static uint wm_LiveUpdateInstall		= RegisterWindowMessage("LiveUpdateInstallMessage");
		/// <summary>
		/// RegisterWindowMessage returns the same number for the same string in every process, so a
		/// window procedure can recognise these messages; the numbers are fixed when the type is
		/// first initialised.
		/// </summary>
		public static uint wm_LUFullSilentFinish	= RegisterWindowMessage("LUFullSilentFinishMessage");
	

		/////////////////////////////////////////
		//Constructors
		/////////////////////////////////////////
		public LiveUpdateEx(string KeyName)
		{
			_szKeyName = KeyName;
			_hWnd = IntPtr.Zero;
		}

		public LiveUpdateEx(string KeyName, IntPtr hWnd)
		{
			_szKeyName = KeyName;
			_hWnd = hWnd;
		}


		/////////////////////////////////////////
		//Wrapped Win32 API
		/////////////////////////////////////////
		[DllImport("User32.dll")]
		public static extern bool PostMessage(System.IntPtr hwndOwner, int Msg, IntPtr wParam, IntPtr lParam);
		[DllImport("User32")]
		public static extern bool DestroyWindow(System.IntPtr hwndOwner);


		[DllImport("User32", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern uint RegisterWindowMessage(string lpString);

/// <summary>
/// The extended error comes back through the ref argument, so callers pass a local int that the
/// call may overwrite.
/// </summary>
[DllImport("LiveUpdateClientToolsu.dll", EntryPoint="?IsLiveUpdateNeeded@@YGIPB_WPAKPAUHWND__@@I@Z" , ExactSpelling=true, CharSet=CharSet.Unicode, SetLastError=true, CallingConvention=CallingConvention.StdCall)]
		public static extern int IsLiveUpdateNeeded([MarshalAs(UnmanagedType.LPWStr)]string szRegKey, ref int lpdwExtendedError, System.IntPtr hwndOwner, int uiTypeOfUpdate);



[DllImport("LiveUpdateClientToolsu.dll", EntryPoint="?LiveUpdateErrorMessage@@YGXPAUHWND__@@K@Z" , ExactSpelling=true, CharSet=CharSet.Unicode, SetLastError=true, CallingConvention=CallingConvention.StdCall)]
		public static extern void LiveUpdateErrorMessage(System.IntPtr hwndOwner, int dwExtendedError);




[DllImport("LiveUpdateClientToolsu.dll", EntryPoint="?LiveUpdate@@YGHPB_WPAUHWND__@@PAKKI@Z" , ExactSpelling=true, CharSet=CharSet.Unicode, SetLastError=true, CallingConvention=CallingConvention.StdCall)]
		public static extern bool LiveUpdate([MarshalAs(UnmanagedType.LPWStr)]string szRegKey, IntPtr hwndOwner, ref int lpdwExtendedError, int dwMode, int uiTypeOfUpdate);



[DllImport("LiveUpdateClientToolsu.dll", EntryPoint="?LiveUpdateLauncher@@YGHPB_W@Z" , ExactSpelling=true, CharSet=CharSet.Unicode, SetLastError=true, CallingConvention=CallingConvention.StdCall)]
		public static extern bool LiveUpdateLauncher([MarshalAs(UnmanagedType.LPWStr)]string szRegKey);


		[DllImport("LiveUpdateClientToolsu.dll", EntryPoint="?LiveUpdateMessage@@YGIPB_WPAUHWND__@@II@Z" , ExactSpelling=true, CharSet=CharSet.Unicode, SetLastError=true, CallingConvention=CallingConvention.StdCall)]
		public static extern int LiveUpdateMessage([MarshalAs(UnmanagedType.LPWStr)]string szRegKey, System.IntPtr hwndOwner, uint uiTypeMsg, uint uiTypeOfUpdate);

[DllImport("LiveUpdateClientToolsu.dll", EntryPoint="?IsLiveUpdateInProgress@@YGHPAUHWND__@@@Z" , ExactSpelling=true, CharSet=CharSet.Unicode, SetLastError=true, CallingConvention=CallingConvention.StdCall)]
		public static extern bool IsLiveUpdateInProgress(System.IntPtr hwndOwner);

[DllImport("LiveUpdateClientToolsu.dll", EntryPoint="?LiveUpdateConfiguration@@YGHPB_WPAUHWND__@@PAK@Z" , ExactSpelling=true, CharSet=CharSet.Unicode, SetLastError=true, CallingConvention=CallingConvention.StdCall)]
		public static extern bool LiveUpdateConfiguration([MarshalAs(UnmanagedType.LPWStr)]string szRegKey, System.IntPtr hwndOwner, ref int lpdwExtendError);




		/////////////////////////////////////////
		//OnLiveUpdateAuto
		//Auto Check for server to get updates
		/////////////////////////////////////////
		public void OnLiveUpdateAuto()
		{
          

			try
			{
				// It starts at 0, so the checks below see no error unless the library writes one.
				int lpdwExtendedError = new int();
				// The automatic check only ever asks about code updates (type 1), whereas the
				// manual path takes the type from its caller.
				int iRet = IsLiveUpdateNeeded(_szKeyName, ref lpdwExtendedError, _hWnd, LU_TYPE_OF_UPDATE_CODE);

				switch (iRet)
				{
					case LU_TASK_NOTHING :
                        // A result of nothing to do can still carry a failed check, but only
                        // severe codes are shown: for example -31 is shown and -5 is not.
                        if (IS_SEVERE_ERROR_LIVEUPDATE(lpdwExtendedError))
                        {                            
                            LiveUpdateErrorMessage(_hWnd, lpdwExtendedError);
                        }
						
						break;

					case LU_TASK_GET_PATCH :
						// Downloads the patch in the user's configured mode; true means the
						// launcher can now apply it.
						bool Ret = LiveUpdate(_szKeyName, _hWnd, ref lpdwExtendedError, LU_USER_CONFIGURATION, LU_TYPE_OF_UPDATE_CODE);
						if (Ret)
						{
							if (LiveUpdateLauncher(_szKeyName))
							{
								// PostMessage queues the message, so the window closes only after
								// this handler has returned.
								PostMessage(_hWnd, WM_CLOSE, (IntPtr)0,(IntPtr)0);
							}
						}
						else if( lpdwExtendedError != 0 && IS_SEVERE_ERROR_LIVEUPDATE ( lpdwExtendedError ))
						{
							LiveUpdateErrorMessage(_hWnd, lpdwExtendedError);
						}
						
						break;


					case LU_TASK_APPLY_PATCH :
						// A patch that was already downloaded is offered to the user, and the
						// install starts only if the prompt returns 1, the same value as IDOK.
						if (1 == LiveUpdateMessage(_szKeyName, _hWnd, LU_MSG_NEW_PATCH_RECEIVED, LU_TYPE_OF_UPDATE_CODE))
						{
							if (LiveUpdateLauncher(_szKeyName))
							{
								PostMessage(_hWnd, WM_CLOSE, (IntPtr)0,(IntPtr)0);
							}
						}
						break;
				}
			}
			catch (Exception xcp)
			{
				// Failures of the native calls, such as a missing DLL or entry point, land here
				// and are only logged, and the window stays open.
				Console.WriteLine(xcp);
			}
		}

		/////////////////////////////////////////
		//OnLiveUpdateManual
		//Manually check for updates or
		//updates still available from first check
		//of the day
		/////////////////////////////////////////
		public void OnLiveUpdateManual(int uiTypeofUpdate)
		{
			try
			{
				int lpdwExtendedError		= new int();
				// This follows the same download-and-launch path as the get-patch case of
				// OnLiveUpdateAuto, but with no prior check and with the update type chosen by the
				// caller, for example LU_TYPE_OF_UPDATE_DATA.
				bool Ret					= LiveUpdate(_szKeyName, _hWnd, ref lpdwExtendedError, LU_USER_CONFIGURATION, uiTypeofUpdate);

				if (Ret)
				{
					if (LiveUpdateLauncher(_szKeyName))
					{
						PostMessage(_hWnd, WM_CLOSE, (IntPtr)0,(IntPtr)0);
					}
				}
				else if( lpdwExtendedError != 0 && IS_SEVERE_ERROR_LIVEUPDATE(lpdwExtendedError ))
				{
					LiveUpdateErrorMessage(_hWnd, lpdwExtendedError);
				}
			}
			catch (Exception xcp)
			{
				Console.WriteLine(xcp);
			}
		}
		/////////////////////////////////////////
		//Destroys the window unless an update
		//is in progress
		/////////////////////////////////////////
		public bool OnClose()
		{
			try
			{
				// Returning false leaves the window alive so a running update is not cut off, and
				// it tells the caller the close did not happen.
				if (IsLiveUpdateInProgress(_hWnd))
					return false;
				else
					return DestroyWindow(_hWnd);
			}
			catch (Exception xcp)
			{
				Console.WriteLine(xcp);
				// If the progress check itself throws, the window is destroyed anyway, so an
				// exception from the library cannot keep the app from closing.
				return DestroyWindow(_hWnd);
			}
		}
		/////////////////////////////////////////
		//Called only if there is an update (from auto check)
		//This function is to update, but delay it
		/////////////////////////////////////////
		public bool OnLiveUpdateInstall()
		{
			try
			{
				if (LiveUpdateLauncher(_szKeyName))
				{
					PostMessage(_hWnd, WM_CLOSE, (IntPtr)0,(IntPtr)0);
				}
			}
			catch (Exception xcp)
			{
				Console.WriteLine(xcp);
			}
			// Always returns false, whether or not the launcher started.
			return false;
		}
	
		/////////////////////////////////////////
		//On Full Silent Finish
		/////////////////////////////////////////
		public bool OnLUFullSilentFinish(IntPtr wParam, IntPtr lParam)
		{
			// wParam carries the outcome code: 0 means nothing was installed and 1 means files
			// were updated.
			int MessageID = (int) wParam;
			IntPtr Data = (IntPtr) lParam;



			switch (MessageID)
			{
				case MSG_LU_FULLSILENT_NO_INSTALL: //No Updates
					break;
				case MSG_LU_FULLSILENT_INSTALL:	//Files were updated, restart app
					if (LiveUpdateLauncher(_szKeyName))
					{
						PostMessage(_hWnd, WM_CLOSE, (IntPtr)0,(IntPtr)0);
					}
					break;
				default:
					break;
			}


			return false;
		}


		/////////////////////////////////////////
		//OnLiveUpdateConfiguration
		/////////////////////////////////////////
		public void OnLiveUpdateConfiguration()
		{
			try
			{
				int lpdwExtendedError		= new int();
				// Opens the library's configuration for this key; neither its return value nor the
				// extended error is checked.
				LiveUpdateConfiguration(_szKeyName, _hWnd, ref lpdwExtendedError);
		
			}
			catch (Exception xcp)
			{
				Console.WriteLine(xcp);
			}
		}

		////////////////
		// private functions
		////////////////
		private bool IS_SEVERE_ERROR_LIVEUPDATE (int nError)
		{
			// A code is severe if it is fatal or equals the not-installed code: -8 is severe
			// through the fatal check, -34 through the switch, and -20 is neither.
			bool bRet = IS_FATAL_ERROR_LIVEUPDATE(nError);

			if (!bRet && IS_ERROR_LIVEUPDATE(nError))
			{
				switch (nError)
				{
					case ERROR_LU_NOT_INSTALLED:
                        bRet = true;
						break;
				}
			}
			return bRet;
		}
        private bool IS_FATAL_ERROR_LIVEUPDATE(int nError)
        {
            bool bRet = false;

            // Only codes in the library's range are considered, and the fatal set is not admin
            // (-31), data path not found (-11) and unknown registry key (-8).
            if (IS_ERROR_LIVEUPDATE(nError))
            {
                switch (nError)
                {
                    case ERROR_LU_NOT_ADMIN:
                    case ERROR_LU_DATA_PATH_NOT_FOUND:
                    case ERROR_LU_REGKEY_UNKNOWN:
                        bRet = true;
                        break;
                }
            }
            return bRet;
        }
		private bool IS_ERROR_LIVEUPDATE(int dwError)
		{
			// True for -40 through -1 inclusive, so 0 (success) and any positive value are not
			// library errors.
			return (dwError>= ERROR_LU_LAST && dwError<=ERROR_LU_BASE);
		}
	}
}
