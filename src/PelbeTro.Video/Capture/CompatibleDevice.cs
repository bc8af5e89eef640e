/*
 * Owns a 1028-byte unmanaged block from Graph_UnManaged.OperatorNew and reads two null-terminated
 * UTF-16 strings from fixed offsets in it. Dispose frees the block and nulls the pointer, so later
 * property reads throw ObjectDisposedException and repeated Dispose calls do nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace PelbeTro.Video.Capture
{
	public class CompatibleDevice : IDisposable
	{
		internal unsafe MACapture.CompatibleDevice* m_pDevice;

        /// <summary>
        /// Constructor
        /// </summary>
		public unsafe CompatibleDevice()
		{
            MACapture.CompatibleDevice* temporal;
            temporal = (MACapture.CompatibleDevice*)Graph_UnManaged.OperatorNew(1028u);


            // Guardamos el unmanaged-pointer que hace referencia a todo el objeto creado
            m_pDevice = temporal;
		}

		private unsafe void DestructorHelper()
		{
            if (m_pDevice == null)
                return;
            Graph_UnManaged.OperatorDelete((void*)m_pDevice);
            // Clearing the pointer keeps a second call from freeing the block twice.
            m_pDevice = null;
		}

		public unsafe string FriendlyName
		{
			get
			{
				if (m_pDevice == null)
					throw new ObjectDisposedException(GetType().Name);
				// Reads chars from byte offset 4 up to the first null char; the next string begins
				// at 516, so this region spans 512 bytes.
				string str = new string((char*)((byte*)m_pDevice + 4));
				return str;
			}
		}

        public unsafe string Description
        {
            get
            {
                if (m_pDevice == null)
                    throw new ObjectDisposedException(GetType().Name);
                // Offset 516 plus 512 bytes ends exactly at the 1028-byte allocation size.
                string str = new string((char*)((byte*)m_pDevice + 516));
                return str;
            }
        }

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
	}
}
