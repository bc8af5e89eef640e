using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
            
namespace PelbeTro.Video.Capture
{
    public partial class Graph : DependencyObject, INotifyPropertyChanged, IDisposable
    {
        #region DLL Import
        /// <summary>
        /// Set a given event window to relay VMR9 Graph Event. 
        /// </summary>
        /// <param name="hwnd">A pointer to the Event handle</param>
        /// <param name="msg">window message for activating OnGraphEvent</param>
        /// <returns>HRESULT value</returns>
        public unsafe int SetEventWindow(System.IntPtr hwnd, int msg)
        {
            // The window handle is reinterpreted as a native window pointer, and the native
            // HRESULT is returned unchanged, so 0 means success.
            int resultado = Graph_UnManaged.SetEventWindow(m_pGraph, (NativeWindowHandle*)hwnd.ToPointer(), msg);
            return resultado;
        }
        public event OnGraphEventHandler OnGraphEvent;
        #endregion

        #region Private Functions
        /// <summary>
        /// Called only on the UI thread, because a WriteableBitmap belongs to the thread that
        /// creates it and is later written through that thread's Dispatcher.
        /// </summary>
        private void InitBitmapRenderer(int Width, int Height)
        {
            // ----------------------------------
            // Obtengo el tipo de Pixel del Bitmap
            // ----------------------------------
            _rendererWidth = Width;
            _rendererHeight = Height;

            PixelFormat pFormat;
            // Bgra32 fixes four bytes per pixel, which the size cap and the stride in WritePixels
            // rely on.
            pFormat = PixelFormats.Bgra32;

            // -------------------------------
            // Genero el BitMap a Redireccionar
            // -------------------------------
            _rendererBitmap = new System.Windows.Media.Imaging.WriteableBitmap(
                Width,
                Height,
                96,
                96,
                pFormat,
                null);

            // Raised after every new bitmap so bindings on RendererBitmap move to the new
            // instance.
            if (_propertyChanged != null) { this._propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("RendererBitmap")); }
        }

        /// <summary>
        /// Devuelve un Nuevo Sample Para dibujar en el Bitmap
        /// </summary>
        /// <param name="pData">Buffer de Datos Del Sample</param>
        /// <param name="cbSize">Tamaño del Buffer Sample</param>
        /// <param name="rtStart">Tiempo Inicio Sample</param>
        /// <param name="rtStop">Tiempo Fin</param>
        private unsafe void OnNewSample(byte* pData, uint cbSize, int Width, int Height, Int64 rtStart, Int64 rtStop)
        {
            // The bitmap is rebuilt whenever the frame size changes. The initial -1 dimensions
            // make the first sample always take this branch.
            if ((_rendererBitmap == null) || (_rendererWidth != Width) || (_rendererHeight != Height))
            {
                // Invoke is synchronous, so the bitmap already matches the frame size when the
                // handler below writes into it.
                if (this.Dispatcher.CheckAccess()) InitBitmapRenderer(Width, Height);	// Execute Directly
                else this.Dispatcher.Invoke(
                            DispatcherPriority.Normal,
                            new InitBitmapRendererDelegate(InitBitmapRenderer),
                            Width, Height);	// Execute throught the Dispatcher
            }


            IntPtr pDataOut = new IntPtr(pData);

            // Copied to a local so an unsubscribe between the check and the call cannot leave it
            // null.
            OnNewSampleHandler handler = this.NewSampleArrived;
            // rtStart is in 100-nanosecond units, so 25,000,000 becomes 2.5 seconds.
            if (handler != null) handler(pDataOut, (double)rtStart / 10000000.0, (int)cbSize);
        }

        /// <summary>
        /// Copiar Datos Desde el Sample al Bitmap
        /// </summary>
        /// <param name="pData"></param>
        /// <param name="cbSize"></param>
        private void WritePixels(IntPtr pData, int cbSize)
        {
            // Any exception from the copy is caught, and that frame is left undrawn.
            try
            {
                // Indicamos a donde se debe escribir en el bit map
                System.Windows.Int32Rect hola = new System.Windows.Int32Rect(0, 0, _rendererBitmap.PixelWidth, _rendererBitmap.PixelHeight);
                        
                int SizeBuffer = cbSize;
                // Caps the copy at the bitmap's size. A 640x480 bitmap takes at most 640*480*4 =
                // 1,228,800 bytes, even when cbSize is larger.
                if(_rendererBitmap.PixelHeight * _rendererBitmap.PixelWidth * 4 < cbSize) SizeBuffer = _rendererBitmap.PixelHeight * _rendererBitmap.PixelWidth * 4;

                // Escribimos los Pixels
                _rendererBitmap.WritePixels(hola, pData, SizeBuffer, (_rendererBitmap.PixelWidth * 4));
            }
            catch (Exception)
            { }
        }

        #endregion

        #region DISPOSE
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool isDisposing)
        {
            if (isDisposing)
            {
                DestructorHelper();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region DELEGATES
        private delegate void InitBitmapRendererDelegate(int Width, int Height);

        public delegate void OnGraphEventHandler(int ev, int param1, int param2);

        /// <summary>
        /// Callback delegate which will receive video samples
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void OnNewSampleDelegate(
            byte* pData, uint cbSize, int Width, int Height, Int64 rtStart, Int64 rtStop);
        /// <summary>
        /// Callback delegate for Write Bitmapsource
        /// </summary>
        private delegate void WritePixelsDelegate(IntPtr pData, int cbSize);

        /// <summary>
        /// May run off the UI thread, so the copy is routed to the Dispatcher that owns the bitmap.
        /// </summary>
        public void OnNewSampleArrived(IntPtr pData, double time, int cbSize)
        {
            try
            {
                if (this.Dispatcher.CheckAccess())
                {
                    WritePixels(pData, cbSize);
                }
                else
                {
                    // The one-second timeout limits how long the sample thread blocks on the UI
                    // thread. Being synchronous, the call finishes reading pData before the sample
                    // callback returns.
                    this.Dispatcher.Invoke(
                        DispatcherPriority.Normal,
                        TimeSpan.FromSeconds(1.0),
                        new WritePixelsDelegate(WritePixels),
                        pData, cbSize);
                }
            }
            catch (ApplicationException)
            { }

            
        }
        #endregion
    }
}
