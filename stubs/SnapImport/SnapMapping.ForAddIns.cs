// Stand-in for the outside SnapImport wrapper of the native licence library snapu.dll (not served):
// the registration check the export add-in (PelbeTro.Video.AddIn.Export) makes before it offers the codec download. There is
// no licence library behind it: the product always reads as not registered.

namespace SnapImport
{
    public static partial class SnapMapping
    {
        /// <summary>
        /// True when the product is registered (a valid serial is installed); the stand-in always
        /// answers false, so the export keeps to the trial path (activation prompt).
        /// </summary>
        public static bool Check()
        {
            return false;
        }
    }
}
