// Stand-in for the outside SnapImport wrapper of the native licence library snapu.dll (serial number
// state, install mode and product activation; not served). There is no licence library behind it:
// every product reads as unregistered (no serial, unknown install mode, no key), activation does
// nothing, so the program keeps its trial limits (the sample overlay stays on preview and export).
using System;

namespace SnapImport
{
    /// <summary>
    /// The licence state of the product as the library reports it.
    /// </summary>
    public struct SNInfo
    {
        /// <summary>1 when a valid serial number is installed.</summary>
        public int SNState;

        /// <summary>1 for a complete (registered) installation.</summary>
        public int InstallMode;

        /// <summary>Library error code of the last check, 0 for none.</summary>
        public int SNError;

        /// <summary>The installed serial key, empty when there is none.</summary>
        public string KeyString;
    }

    /// <summary>
    /// The calls of the licence library, for the product named by Guid and KeyName.
    /// </summary>
    public static partial class SnapMapping
    {
        /// <summary>Product GUID the library checks.</summary>
        public static string Guid { get; set; }

        /// <summary>Registry key of the product.</summary>
        public static string KeyName { get; set; }

        /// <summary>Owner window of the library's dialogs.</summary>
        public static IntPtr hWnd { get; set; }

        /// <summary>
        /// Reads the licence state; the stand-in always answers unregistered.
        /// </summary>
        public static SNInfo GetSNI()
        {
            return new SNInfo { SNState = 0, InstallMode = 0, SNError = 0, KeyString = string.Empty };
        }

        /// <summary>
        /// Would activate the registered product online; the stand-in activates nothing.
        /// </summary>
        public static void ActivProd()
        {
        }
    }
}
