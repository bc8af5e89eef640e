using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace PelbeTro.Video.Capture
{
    public partial class Graph : DependencyObject, INotifyPropertyChanged, IDisposable
    {
        #region EVENT
        public delegate void OnNewSampleHandler(IntPtr pData, double time, int cbSize);
        public event OnNewSampleHandler NewSampleArrived;
        #endregion

        #region PUBLICS
        /// <summary>
        /// Callback method for newly arrived video sample
        /// </summary>
        private OnNewSampleDelegate _onNewSample;

        /// <summary>
        /// Unmanaged pointer to the sample callback
        /// </summary>
        private IntPtr _PtrOnNewSample;
        #endregion

        #region PRIVATES
        /// <summary>
        /// Dimensions for video renderer
        /// </summary>
        private int _rendererWidth;
        private int _rendererHeight;

        private unsafe MACapture.CGraph* m_pGraph;
        #endregion

        #region constructor
        /// <summary>
        /// Subscribes OnNewSampleArrived to NewSampleArrived, so every sample is copied into
        /// RendererBitmap unless that handler is removed.
        /// </summary>
        public unsafe Graph()
        {
            m_pGraph = InternalConstructor();
            // -1 never matches a real frame size, which forces bitmap creation on the first
            // sample.
            _rendererWidth = -1;
            _rendererHeight = -1;

            // ASIGNAMOS A LA VARIABLE _onNewSample
            _onNewSample = new OnNewSampleDelegate(OnNewSample);

            // OBTENEMOS EL PUNTERO DEL MANAGED DELEGADO
            IntPtr Ptr = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(_onNewSample);
            // Keeping the delegate in _onNewSample keeps it reachable, and the function pointer
            // stays valid only while the delegate is not collected.
            _PtrOnNewSample = Ptr;

            // agregamos OnNewSampleArrived al evento que recibe los nuevos samples
            NewSampleArrived += OnNewSampleArrived;
        }
        #endregion


        #region BINDING

        /// <summary>
        /// Indica si la camara fue inicializada en modo ViDEOCAPTURE
        /// </summary>
        public unsafe bool IsCapture
        {
            // Marshalled as a one-byte bool.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool resultado;
                // Any nonzero native result counts as true.
                if (Graph_UnManaged.IsVideoCapture(m_pGraph) == 0) resultado = false; else resultado = true;
                return resultado;
            }
        }

        /// <summary>
        /// Indica si la camara fue inicializada en modo PREVIEW/RENDERER
        /// </summary>
        public unsafe bool IsPreview
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool resultado;
                if (Graph_UnManaged.IsPreview(m_pGraph) == 0) resultado = false; else resultado = true;
                return resultado;
            }
        }

        private WriteableBitmap _rendererBitmap;

        public WriteableBitmap RendererBitmap
        {
            set { if(_rendererBitmap != value) _rendererBitmap = value; }
            get { return _rendererBitmap; }
        }

        /// <summary>
        /// Holds the PropertyChanged subscribers. The custom accessors combine into this field,
        /// which InitBitmapRenderer invokes directly.
        /// </summary>
        public PropertyChangedEventHandler _propertyChanged;

        public virtual event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(_propertyChanged, value); }
            remove { _propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(_propertyChanged, value); }
        }



        #endregion
    }
}
