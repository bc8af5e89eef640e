using System;
using System.IO;
using System.Text;
using System.Management;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Welridex
{
    public class CSReportError
    {	
		private static string m_strErrorFilePath = "";
		private static bool m_bErrorReportingEnabled = false;
	
		//We setup a guid to default to if the guid was not given
		private static readonly Guid guidNull = new Guid("00000000-0000-0000-0000-000000000000");

	    public struct CPU_INFO
	    {
	    	public uint dwOemId;
	    	public uint dwPageSize;
	    	public IntPtr lpMinimumApplicationAddress;
	    	public IntPtr lpMaximumApplicationAddress;
	    	public UIntPtr dwActiveProcessorMask;
	    	public uint dwNumberOfProcessors;
	    	public uint dwProcessorType;
	    	public uint dwAllocationGranularity;
	    	public ushort dwProcessorLevel;
	    	public ushort dwProcessorRevision;

	    }

        [DllImport("kernel32.dll")]
        public static extern void GetSystemInfo(ref CPU_INFO cpuinfo);


        public static void ReportError()
        {
            
            string strErrorMessage = "None";
            ReportError(guidNull, strErrorMessage);
        }

		public static void ReportError(Guid guidError)
		{
			string strErrorMessage = "None";			
			ReportError(guidError, strErrorMessage);
		}

        public static void ReportError(string strErrorMessage)
		{
            ReportError(guidNull, strErrorMessage);
        }

		/*
			This "ReportError" function is where all the work gets done
			It simply creates a string and writes it to the error file
		*/
		public static void ReportError(Guid guidError, string strErrorMessage)
		{
			// create a string for the error message 
			string strMessage;

			//We first make sure the error message was not blank. 
			// If so, we give it a default value.
			if(strErrorMessage == "")
				strErrorMessage = "None";

			strMessage = strErrorMessage;
			
			//We now create a string for the error guid (if the guid was not given)
			string strGuidMessage;
			if (guidError == guidNull)
				strGuidMessage = "No Guid given";
			else
				strGuidMessage = guidError.ToString();

			//variables to temporarily store the current time in
			DateTime tmCurrentLocalTime;
			string strLogString;

			DateTime tmCurrentUtcTime = System.DateTime.UtcNow;
			tmCurrentLocalTime = tmCurrentUtcTime.ToLocalTime();

            // Built from numeric parts with no zero padding, so 9:05:03 on 3 July 2024 reads
            // "7/3/2024 9:5:3"; fixed-width parsing of this log would need padding added here.
            strLogString =  tmCurrentLocalTime.Date.Month.ToString() + "/" +
				tmCurrentLocalTime.Date.Day.ToString() + "/" + 
				tmCurrentLocalTime.Date.Year.ToString() + 
				" " +
				tmCurrentLocalTime.TimeOfDay.Hours + ":" +
				tmCurrentLocalTime.TimeOfDay.Minutes + ":" +
				tmCurrentLocalTime.TimeOfDay.Seconds + ": " +
				"Error GUID: \"" +
				strGuidMessage +
				"\" Error Message: " +
				strMessage;

			// The entry is formatted before the flag is checked, so a call with reporting off
			// still reads the clock and builds the string but writes nothing.
			if(ErrorReportingIsOn()) 
				WriteStringToErrorFile(strLogString);
			else
				return;
		}

		/*
			This routine checks if error reporting was enabled.
		*/
		private static bool ErrorReportingIsOn()
		{
			return m_bErrorReportingEnabled;
		}

		/*
			This function writes a string passed to it to the error log file
		*/
		private static void WriteStringToErrorFile(string strErrorMessage)
		{
			// Create an instance of FileStream and StreamWriter to write text to a file
			FileStream fsLogFile = null;
			StreamWriter swLogWriter = null;
			
			//Just return if we did not get an error message 
			if(strErrorMessage == "")
			{
				Console.WriteLine("No error message given.");
				return;
			}

			// Append text to the file
			try
			{
				string strFileName = GetErrorFilePath();
				if (strFileName == "")
				{
					Console.WriteLine("Missing error file path");
					return;
				}

				// FileMode.Append creates the file when it is absent and leaves the position at
				// the end, so existing entries are kept.
				fsLogFile = new FileStream(strFileName, FileMode.Append, FileAccess.Write);
				if (fsLogFile == null)
				{
					Console.WriteLine("Error: Unable to create stream.");
					return;
				}

				// Encoding.Unicode writes a byte order mark through a new writer, so each appended
				// entry can carry its own mark in the middle of the file.
				swLogWriter = new StreamWriter(fsLogFile, Encoding.Unicode);
				if (swLogWriter == null)
				{
					Console.WriteLine("Error: Unable to create writer.");
					return;
				}

				//We make sure the stream writer seeks the end of the file to append to it
				swLogWriter.BaseStream.Seek(0, SeekOrigin.End);
			
				//Here we write out the string.
				swLogWriter.WriteLine(strErrorMessage);
			
			}
			catch (Exception eWriteError)
			{
				// Write failures are only echoed to the console; a caller of ReportError never
				// learns that an entry was lost.
				Console.WriteLine("Error writing to error log" + eWriteError.Message);
			}

			// Close the writers and the file
			if(swLogWriter != null)
				swLogWriter.Close();
			if(fsLogFile != null)
				fsLogFile.Close();
			
		}

		/* 
			You must first call InitializeCSReportError function with the file path you want the error 
			information written to and to indicate if you want error reporting on or off.

			You can then call ReportError functions to report the error and the error message.
		*/
		public static void InitializeCSReportError(string strErrorFilePath, bool bErrorReportingEnabled)
		{
			// Until this runs the path is empty and reporting is off, so every ReportError call
			// before it writes nothing.
			m_strErrorFilePath = strErrorFilePath;
			m_bErrorReportingEnabled = bErrorReportingEnabled;
		}

		public static string GetErrorFilePath()
		{
			return m_strErrorFilePath;
		}


		/// <summary>
		/// This routine will write system information to the error log.
		/// </summary>
        public static void ReportSystemInfo( )
	    {
		    FileStream fs = null;
		    StreamWriter sw = null;

			    string strErrorFilePath = GetErrorFilePath();

			    if (strErrorFilePath == null)
			    {
				    Console.WriteLine("Missing error file path");
			    }

			    try
			    {
				    // FileMode.Append keeps the error entries that ReportError logged to the
				    // same file before this call.
				    fs = new FileStream(strErrorFilePath, FileMode.Append, FileAccess.Write);
				    sw = new StreamWriter(fs, Encoding.Unicode);

				    sw.WriteLine("System Information\r\n---------------------\r\n");
				    //
				    // Begin date and time
				    //

				    DateTime tmCurrentLocalTime;
				    DateTime tmCurrentUtcTime = System.DateTime.UtcNow;
				    tmCurrentLocalTime = tmCurrentUtcTime.ToLocalTime();

				    // The same unpadded month/day/year form as the error entries, for example
				    // "Date: 7/3/2024".
				    sw.WriteLine(@"Date: {0}/{1}/{2}", tmCurrentLocalTime.Month, tmCurrentLocalTime.Day, 
					    tmCurrentLocalTime.Year);

				    sw.WriteLine(@"Time: {0}:{1}:{2}", tmCurrentLocalTime.Hour, tmCurrentLocalTime.Minute, 
					    tmCurrentLocalTime.Second);

				    //
				    // Start Getting System Information
				    //

				    // Application Path //
				    string strApplicationPath = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
				    // This is the assembly's short name, not a file path; the full path of the
				    // process is read from MainModule below.
				    sw.WriteLine(@"Application Path: {0}", strApplicationPath);

                    //
                    // File Version //
                    //
                    Process CurrProc = Process.GetCurrentProcess();
                    // Reading MainModule can throw when the process lacks access to its own module
                    // list, which ends the report at this point through the outer catch.
                    String strPath = CurrProc.MainModule.FileName;

                    FileVersionInfo objFileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(strPath);
    				
                    string strFileCompanyName = objFileVersionInfo.CompanyName;
                    string strFileProductName = objFileVersionInfo.ProductName;
                    string strFileVersion = objFileVersionInfo.FileMajorPart + "." + 
                        objFileVersionInfo.FileMinorPart + "." +
                        objFileVersionInfo.FileBuildPart + "." +
                        objFileVersionInfo.FilePrivatePart;
                                        

                    sw.WriteLine(@"Company: {0}", strFileCompanyName);
                    sw.WriteLine(@"Product Name: {0}", strFileProductName);
                    sw.WriteLine(@"File Version: {0}", strFileVersion);

				    // OS version //
				    string strOsVersion = System.Environment.OSVersion.ToString();
				    sw.WriteLine(@"System Version: {0}", strOsVersion);

				    // Language Information //
				    string strUserLanguage = System.Globalization.CultureInfo.CurrentCulture.EnglishName;
				    sw.WriteLine(@"User Default Language/Country: {0}", strUserLanguage);

				    // RegionInfo.CurrentRegion follows the current culture, so this is not read
				    // from a separate system-wide setting.
				    string strSysLanguage = System.Globalization.RegionInfo.CurrentRegion.EnglishName;
				    sw.WriteLine(@"System Default Language/Country: {0}", strSysLanguage);

					//
					// Processors Information
					//

				    string strNumProcessors = System.Environment.ProcessorCount.ToString();
				    sw.WriteLine(@"Number Of Processors: {0}", strNumProcessors);

				    // Architecture //

				    WqlObjectQuery objArchitecture = 
					    new WqlObjectQuery("Select * from Win32_Processor");

				    if (objArchitecture == null)
					    sw.WriteLine(@"Processor Architecture: Can not be determined");
				    else
				    {
					    ManagementObjectSearcher searchArchitecture =
						    new ManagementObjectSearcher(objArchitecture);
					
					    if (searchArchitecture == null)
						    sw.WriteLine(@"Processor Architecture: Can not be determined");
					    else
					    {
						    int intProc = 0;
        								
						    foreach (ManagementObject obj in searchArchitecture.Get())   
						    {
							    // The Architecture codes in the switch are the ones
							    // Win32_Processor reports; 4, 5, 7 and 8 fall to the default text.
							    int intArchitecture = Convert.ToInt32(obj["Architecture"]);
		
							    // intProc counts the processor objects WMI returns, which can be
							    // fewer than ProcessorCount above when one package has several
							    // logical cores.
							    switch (intArchitecture)
							    {
									    case 0:
										    sw.WriteLine(@"Processor {0} Architecture: Intel x86", intProc.ToString());
										    break;

									    case 1:
										    sw.WriteLine(@"Processor {0} Architecture: MIPS", intProc.ToString());
										    break;

									    case 2:
										    sw.WriteLine(@"Processor {0} Architecture: Alpha", intProc.ToString());
										    break;

									    case 3:
										    sw.WriteLine(@"Processor {0} Architecture: PowerPC", intProc.ToString());
										    break;

									    case 6:
										    sw.WriteLine(@"Processor {0} Architecture: Intel Itanium Processor Family (IPF)", intProc.ToString());
										    break;

									    case 9:
										    sw.WriteLine(@"Processor {0} Architecture: x64 (AMD or Intel)", intProc.ToString());
										    break;

									    default:
										    sw.WriteLine(@"Processor {0} Architecture: Non-Intel/Unknown", intProc.ToString());
										    break;
							    }
		
							    // Procerssor Level //
							    if (intArchitecture == 0)
							    {
								    CPU_INFO pCPU_Info = new CPU_INFO();
							
								    // GetSystemInfo describes the whole machine, so each x86
								    // processor in the loop prints the same level.
								    GetSystemInfo(ref pCPU_Info);
							
								    string level = pCPU_Info.dwProcessorLevel.ToString();
							
								    // The level is compared as text, so "15" matches only the
								    // exact decimal string ToString() gives.
								    switch (level)
								    {
									    case "3":
										    sw.WriteLine(@"Processor Level: Intel 386");
										    break;

									    case "4":
										    sw.WriteLine(@"Processor Level: Intel 486");
										    break;

									    case "5":
										    sw.WriteLine(@"Processor Level: Intel Pentium");
										    break;

									    case "6":
										    sw.WriteLine(@"Processor Level: Intel Pentium Pro/Pentium II/Pentium III");
										    break;

									    case "7":
										    sw.WriteLine(@"Processor Level: Intel Intel Itanium");
										    break;

									    case "15":
										    sw.WriteLine(@"Processor Level: Pentium 4 or Itanium 2 (IA-64)");
										    break;

									    default:
										    sw.WriteLine(@"Processor Level: Intel - Unknown");
										    break;
								    }
							    }
							    intProc++;
						    }
					    }
				    } 

				    						
				    //
				    // Memory Information
				    //

				    string strMemInUse = System.Environment.WorkingSet.ToString();
				    // Environment.WorkingSet is this process's working set in bytes, not a
				    // percentage; the label does not match the value.
				    sw.WriteLine(@"Percent of Memory in Use: {0}", strMemInUse);

				    // Get Physical Memory Information
				    int intTotPhysMem = 0;
				    int intAvailPhysMem = 0;
				    int intTotPageFileSize = 0;
				    int intAvailPageFile = 0;
				    int intTotVirtMem = 0;
				    int intAvailVirtMem = 0;

				    WqlObjectQuery objMemBytes;
				    objMemBytes = new WqlObjectQuery("SELECT * FROM Win32_OperatingSystem");

				    ManagementObjectSearcher searcherMemBytes = new ManagementObjectSearcher(objMemBytes);

				    // Win32_OperatingSystem gives one object, so the loop assigns once; the values
				    // are in kilobytes.
				    foreach (ManagementObject obj in searcherMemBytes.Get())
				    {
					    // Convert.ToInt32 throws OverflowException above 2147483647 KB, about 2
					    // TB, which would end the report through the catch.
					    intTotPhysMem = Convert.ToInt32(obj["TotalVisibleMemorySize"]);
					    intAvailPhysMem  = Convert.ToInt32(obj["FreePhysicalMemory"]);
					    intTotPageFileSize = Convert.ToInt32(obj["SizeStoredInPagingFiles"]);
					    intAvailPageFile = Convert.ToInt32(obj["FreeSpaceInPagingFiles"]);
					    intTotVirtMem  = Convert.ToInt32(obj["TotalVirtualMemorySize"]);
					    intAvailVirtMem = Convert.ToInt32(obj["FreeVirtualMemory"]);
				    }

				    int intTotPhysMemMB = 0;

				    // Integer division drops the remainder: 8388607 KB gives 8191 MB, and anything
				    // under 1024 KB stays 0 MB.
				    if (intTotPhysMem >= 1024 )
					    intTotPhysMemMB = intTotPhysMem / 1024;
				
				    sw.WriteLine(@"Physical Memory - Total: {0} mb, {1} kb" , intTotPhysMemMB, intTotPhysMem);

				    int intAvailPhysMemMB = 0;

				    if (intAvailPhysMem >= 1024 )
					    intAvailPhysMemMB = intAvailPhysMem / 1024;

				    sw.WriteLine(@"Physical Memory - Free: {0} mb, {1} kb" , intAvailPhysMemMB, intAvailPhysMem);

				    int intTotPageFileMB = 0;

				    if (intTotPageFileSize >= 1024 )
					    intTotPageFileMB = intTotPageFileSize / 1024;

				    sw.WriteLine(@"Paging File - Total: {0} mb, {1} kb" , intTotPageFileMB, intTotPageFileSize);

				    int intAvailPageFileMB =0;

				    if (intAvailPageFile >= 1024 )
					    intAvailPageFileMB = intAvailPageFile / 1024;

				    sw.WriteLine(@"Paging File - Free: {0} mb, {1} kb" , intAvailPageFileMB, intAvailPageFile);

				    int intTotVirtMemMB = 0;

				    if (intTotVirtMem >= 1024 )
					    intTotVirtMemMB = intTotVirtMem / 1024;

				    sw.WriteLine(@"Virtual Memory - Total: {0} mb, {1} kb" , intTotVirtMemMB, intTotVirtMem);

				    int intAvailVirtMemMB = 0;

				    if (intAvailVirtMem >= 1024 )
					    intAvailVirtMemMB = intAvailVirtMem / 1024;

				    sw.WriteLine(@"Virtual Memory - Free: {0} mb, {1} kb" , intAvailVirtMemMB, intAvailVirtMem);

					//
					// Monitor Information
					//
					string strNumMonitors = System.Windows.Forms.Screen.AllScreens.Length.ToString();
					sw.WriteLine(@"Number of Monitors: {0}", strNumMonitors);

					//
					// Office Suite Version
					//
					string strOfficeVersion = null;
					// A return of 0 means the CurVer key is missing or its suffix could not be
					// read; any other number is the major version.
					int intOfficeVersion = GetOfficeAppVersion("Excel.Application", ref strOfficeVersion);

					if (intOfficeVersion != 0)
						sw.WriteLine(@"Excel Version: {0}", strOfficeVersion);
					else
						sw.WriteLine(@"Excel Version: Not Installed");

                    string strOutlookVersion = null;
                    int intOutlookVersion = GetOfficeAppVersion("Outlook.Application", ref strOutlookVersion);

                    if (intOutlookVersion != 0)
                        sw.WriteLine(@"Outlook Version: {0}", strOutlookVersion);
                    else
                        sw.WriteLine(@"Outlook Version: Not Installed");

					//
					// Aol Version
					//
                    string strAolVersion = null;
					// GetAolVersion never assigns a value other than 0 to its result, so this line
					// always prints "Not Installed" even when a version string was read.
					int intAolVersion = GetAolVersion(ref strAolVersion);

					if (intAolVersion != 0)
						sw.WriteLine(@"Aol Version: {0}", strAolVersion);
					else
						sw.WriteLine(@"Aol Version: Not Installed");

					//
					// Dll Information - making sure we have the right .dlls
					//

					// the comctl32.dll
					string strComCtrlVersion = null;
					bool bRetVal;

					bRetVal = GetDllVersion("comctl32.dll", ref strComCtrlVersion);

					// Both checks are needed: the version can be set while the result is false if
					// the load path throws after the assignment.
					if (bRetVal == true && strComCtrlVersion != null)
						sw.WriteLine(@"comctl32.dll Version: {0}", strComCtrlVersion);
					else
						sw.WriteLine(@"comctl32.dll Version: Unknown/Missing");

					// the xml.dll
					string strXmlCtrlVersion = null;

					bRetVal = GetDllVersion("msxml4.dll", ref strXmlCtrlVersion);

					if (bRetVal == true && strXmlCtrlVersion != null)
						sw.WriteLine(@"msxml4.dll Version: {0}", strXmlCtrlVersion);
					else
						sw.WriteLine(@"msxml4.dll Version: Unknown/Missing");


					sw.WriteLine("System Information\r\n---------------------\r\n");

				}
				catch (Exception eWriteError)
				{
					Console.WriteLine("Error writing to error log" + eWriteError.Message);
				}

				// Close the writers and the file
				if(sw != null)
					sw.Close();
				if(fs != null)
					fs.Close();
        }


		public static int  GetOfficeAppVersion( string strOfficeApp, ref string strOfficeVersion )
		{

			// CurVer's default value names the versioned ProgID, for example
			// "Excel.Application.11", and the text after the last dot is the version.
			string strApp = strOfficeApp + "\\CurVer\\";
			RegistryKey hkRoot = Registry.ClassesRoot;
			RegistryKey hkExcel = hkRoot.OpenSubKey( strApp );

			if(hkExcel == null)
			{
				strOfficeVersion = null;
				return 0;
			}

			string strExeName = null;
			string strVersion = null;
			int loc;
			int intVersion = 0;

			try 
			{ 
				//Get the registry key.
				strExeName = hkExcel.GetValue("").ToString();

				if (strExeName !=null)
				{
					//Find the occurrence of the "." delimiter.
					loc = strExeName.LastIndexOf(".");

					//Increment the location by one since we only want
					//the value after the delimiter. Otherwise you get
					//Excel.11.
					
					loc = loc + 1;
					
					//Get the version number by removing all the characters
					//preceding the delimiter.

					strVersion = strExeName.Remove(0, loc);

				}
			}

			catch
			{
				strVersion = "0";
			}

			//Convert the version number string to its numerical equivalent so
			//we can do a compare;
			intVersion = Convert.ToInt32( strVersion );

			switch(intVersion)
			{
				case 6:
					strOfficeVersion = "Office 95";
					break;

				case 8:
					strOfficeVersion = "Office 97";
					break;

				case 9:
					strOfficeVersion = "Office 2000";
					break;

				case 10:
					strOfficeVersion = "Office 2002";
					break;

				case 11:
					strOfficeVersion = "Office 2003";
					break;

				case 12:
					strOfficeVersion = "Office 2007";
					break;

				default:
					if (intVersion > 12)
						strOfficeVersion = "Greater than Office 2007";
					else
						strOfficeVersion = "Unknown " + strVersion;
					break;
			}
			
			hkExcel.Close();

			return intVersion;

		}


		// This routine is specific to Aol and will take a bit more time...
		public static int GetAolVersion(ref string strAolVersion)
		{		
					
			int intAolVersion = 0;

			RegistryKey hkRoot = Registry.LocalMachine;
			RegistryKey hkAoL = hkRoot.OpenSubKey("SOFTWARE\\America Online\\America Online\\CurrentVersion");

			if (hkAoL == null)
			{
				strAolVersion = null;
				return 0;
				
			}

			try 
			{
				// Get the executable path from the place where the installation
				// folder was saved in the registry.

				string regkeypath = "AppPath";

				// A missing AppPath value concatenates as empty text, giving "\aol.exe" and a load
				// failure caught below.
				string strAolPath = (string)hkAoL.GetValue(regkeypath) + 
					"\\aol.exe";

				System.Reflection.Assembly AoLVersion_dll = null;

				// LoadFrom works only for a managed assembly; a native executable throws
				// BadImageFormatException, which lands in the catch.
				AoLVersion_dll = System.Reflection.Assembly.LoadFrom (strAolPath);

				if(AoLVersion_dll != null)
				{
					strAolVersion = AoLVersion_dll.GetName().Version.ToString();

				}
				else
				{
					intAolVersion = 0;

				}

				if (strAolVersion == null)
				{
					intAolVersion = 0;

				}

			}
			catch
			{
				intAolVersion = 0;

			}

			hkAoL.Close();

			return intAolVersion;
			
		}

		//
		// This function should be able to get versions on dll's
		//
		public static bool GetDllVersion(string strDllName, ref string strDllVersion)
		{
			Process proc = System.Diagnostics.Process.GetCurrentProcess();

			bool bFound = false;

			try 
			{
				// Instead of asserting all the time for special permissions
				// I just use this approach.  I let the current process
				// resposnd if it already has it loaded.  Otherwise, we read it from the system folder.
				foreach( ProcessModule CurrModule in proc.Modules )
				{
					// The module name is compared exactly, case included, so "COMCTL32.DLL" would
					// not match "comctl32.dll".
					if( strDllName == CurrModule.ModuleName )
					{
						// This is the file version string, for example "6.10.19041.1110", the
						// same source the fallback reads.
						strDllVersion = CurrModule.FileVersionInfo.FileVersion.ToString();
						bFound = true;
						break;
					}
				}


				if(!bFound) // Make sure we are not duplicating it again.
				{
					FileVersionInfo pDllVersionInfo = 
						FileVersionInfo.GetVersionInfo(Path.Combine(Environment.SystemDirectory, strDllName));

					strDllVersion = pDllVersionInfo.FileVersion;

					if (strDllVersion != null)
						bFound = true;
				}
	
			}
			catch
			{
				bFound = false;
			}

			// proc cannot be null here because GetCurrentProcess returned it; Close releases the
			// process handle.
			if (proc != null)
			{
				proc.Close();
				proc = null;
			}
					
			return bFound;	
		}
	}

}
