using System;
using System.Diagnostics;

namespace PelbeTro.Video.Utilities
{
    public static class ExceptionUtilities
    {
        /// <summary>
        /// Writes the exception to the trace listeners: type, message and stack trace, then the
        /// same for each inner exception, separated by a dashed line. A null exception writes
        /// nothing.
        /// </summary>
        public static void TraceVerbose(Exception exception)
        {
            Exception ex = exception;
            while (ex != null)
            {
                if (ex != exception)
                    Trace.WriteLine("--------------------------------------------------------------------------");

                Trace.WriteLine(ex.GetType().FullName + " : " + ex.Message);
                if (ex.StackTrace != null)
                    Trace.WriteLine(ex.StackTrace);

                ex = ex.InnerException;
            }
        }
    }
}
