/*
 * Writes fixed marker lines to System.Diagnostics.Trace so that a run's output falls into framed,
 * titled sections.
 */
using System.Diagnostics;

namespace PelbeTro.Utilities.Helpers
{
    /// <summary>
    /// Writes framed lines to the trace output.
    /// </summary>
    public static class TraceHelper
    {
        public static void Separator()
        {
            Trace.WriteLine("**********************************");
        }

        public static void Title(string title)
        {
            // No spaces are added, so a null title gives just "**".
            Trace.WriteLine("*" + title + "*");
        }

        public static void Done()
        {
            Trace.WriteLine("* DONE *");
        }
    }
}
