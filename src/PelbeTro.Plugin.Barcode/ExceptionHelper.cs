/*
 * Writes the message of an exception and of each inner exception, outermost first, to trace
 * output.
 */
using System;

namespace PelbeTro.Plugin.Barcode
{
  public static class ExceptionHelper
  {
    public static void Trace(this System.Exception ex, bool autoBreak)
    {
      for (System.Exception e = ex; e != null; e = e.InnerException)
      {
        System.Diagnostics.Trace.WriteLine(e.Message);
      }

    }
  }
}
