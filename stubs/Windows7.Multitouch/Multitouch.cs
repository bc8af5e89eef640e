// Replacement (stand-in) for the outside Windows 7 Multitouch interop library, which is not served
// here. It reports a machine without a multi-touch digitizer, so callers never hook gestures; the
// gesture handler it can still create raises no events. Only the members the suite calls are here.
using System;
using System.Windows;

namespace Windows7.Multitouch
{
    /// <summary>
    /// What the digitizer of this machine can do. The stand-in has no touch device.
    /// </summary>
    public class DigitizerCapabilities
    {
        public bool IsMultiTouchReady
        {
            get { return false; }
        }
    }

    public static class Handler
    {
        private static readonly DigitizerCapabilities s_capabilities = new DigitizerCapabilities();

        public static DigitizerCapabilities DigitizerCapabilities
        {
            get { return s_capabilities; }
        }
    }

    /// <summary>
    /// Data of one gesture step: the pan distance, the rotation in radians and the zoom factor.
    /// </summary>
    public class GestureEventArgs : EventArgs
    {
        public Size PanTranslation { get; set; }
        public double RotateAngle { get; set; }
        public double ZoomFactor { get; set; }
    }

    /// <summary>
    /// Raises pan, rotate and zoom gestures of a window. Without a touch device nothing raises them.
    /// </summary>
    public class GestureHandler
    {
        public event EventHandler<GestureEventArgs> Pan;
        public event EventHandler<GestureEventArgs> PanBegin;
        public event EventHandler<GestureEventArgs> PanEnd;
        public event EventHandler<GestureEventArgs> Rotate;
        public event EventHandler<GestureEventArgs> RotateBegin;
        public event EventHandler<GestureEventArgs> RotateEnd;
        public event EventHandler<GestureEventArgs> Zoom;
        public event EventHandler<GestureEventArgs> ZoomBegin;
        public event EventHandler<GestureEventArgs> ZoomEnd;
    }
}

namespace Windows7.Multitouch.WPF
{
    public static class Factory
    {
        /// <summary>
        /// Gives a gesture handler for the window; the stand-in's handler never fires.
        /// </summary>
        public static GestureHandler CreateGestureHandler(Window window)
        {
            return new GestureHandler();
        }
    }
}
