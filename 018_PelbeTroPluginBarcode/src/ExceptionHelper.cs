using System;

namespace PelbeTro.Plugin.Barcode
{
  public class ExceptionHelper
  {
    public static void Trace(System.Exception ex, bool autoBreak)
    {
      for (System.Exception e = ex; e != null; e = e.InnerException)
      {
        System.Diagnostics.Trace.WriteLine(e.Message);
      }

    }
  }
}
