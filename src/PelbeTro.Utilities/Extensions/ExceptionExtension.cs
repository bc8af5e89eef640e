/*
 * Turns an exception and its chain of inner exceptions into text, sent to trace output, a string,
 * a message box or a log file. Each method writes the outer exception first, then follows
 * InnerException until it is null, giving message and stack trace for every level.
 * DisplayException reuses FormatException, while TraceException and LogException write lines
 * directly without banners.
 */
using System;
using System.IO;
using System.Windows;
using PelbeTro.Utilities.Helpers;
using Trace = System.Diagnostics.Trace;

namespace PelbeTro.Utilities.Extensions
{
    /// <summary>
    /// Provides tools for <see cref="Exception" />.
    /// </summary>
    public static class ExceptionExtension
    {
        /// <summary>
        /// Trace the exception message.
        /// </summary>
        /// <param name="value1">The value1.</param>
        public static void TraceException(this Exception value1)
        {
            TraceHelper.Separator();
            TraceHelper.Title(" EXCEPTION FOUND ! ");

            var exception = value1;
            Trace.WriteLine(exception.Message);
            Trace.WriteLine(exception.StackTrace);

            // The assignment inside the condition advances one level per pass, so a chain of
            // outer, middle and inner prints three message/trace pairs in that order.
            while ((exception = exception.InnerException) != null)
            {
                Trace.WriteLine(exception.Message);
                Trace.WriteLine(exception.StackTrace);
            }

            exception = null;

            TraceHelper.Separator();
        }

        static public string FormatException(this Exception value1)
        {
            string str = string.Empty;
            var exception = value1;
            str += "**********************************\n";
            str += "*       EXCEPTION FOUND !!       *\n";
            str += "**********************************\n";
            str += exception.Message + "\n";
            str += exception.StackTrace + "\n";

            while ((exception = exception.InnerException) != null)
            {
                // Each inner level is preceded by a separator line, and one more closes the text.
                // An exception with one inner yields banner, outer pair, separator, inner pair,
                // separator.
                str += "**********************************\n";
                str += exception.Message + "\n";
                str += exception.StackTrace + "\n";
            }

            str += "**********************************\n";
            return str;
        }

        static public void DisplayException(this Exception value1)
        {
            string str = FormatException(value1);
            MessageBox.Show(str);
        }

        static public void LogException(this Exception value1, string filepath)
        {
            var exception = value1;
            // A null exception writes nothing and leaves any existing file untouched.
            if (exception != null)
            {
                //Save the file
                using (FileStream fs = new FileStream(filepath, FileMode.Create))
                {
                    // FileMode.Create above replaces an existing file. The writer is flushed
                    // before closing so the full text is on disk before it is read back below.
                    TextWriter tw = new StreamWriter(fs);

                    tw.WriteLine(exception.Message);
                    tw.WriteLine(exception.StackTrace);

                    while ((exception = exception.InnerException) != null)
                    {
                        tw.WriteLine(exception.Message);
                        tw.WriteLine(exception.StackTrace);
                    }

                    tw.Flush();
                    tw.Close();
                }

                //Try to copy the stack trace to the clipboard
                try
                {
                    // The clipboard gets exactly the text just logged. Any failure here is
                    // swallowed, leaving the log file in place.
                    var stackTrace = File.ReadAllText(filepath);
                    Clipboard.SetText(stackTrace);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
