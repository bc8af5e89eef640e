/*
 * Builds a Patch over L, A and B float channels and a byte mask, either from managed arrays it
 * pins itself or from raw pointers. The array constructor pins the buffers and hands their
 * addresses to Set, which forwards them to the base Patch. It then marks the handles for release
 * in Dispose. CreateThreadPatch copies the 9x9 patch values and the line and column tables into a
 * new instance aimed at another thread's buffers, and that instance never frees handles.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;
using PelbeTro.Interop;


namespace PelbeTro.Wrappers
{
	public class ToReplacePatch : Patch
	{
		public ToReplacePatch()
		{
		}

		/// <summary>
		/// Pins the given buffers for the patch's lifetime (Dispose frees the handles) and places
		/// the patch on pixel (pixelPosX, pixelPosY); null sources give a mask-only patch.
		/// </summary>
		public ToReplacePatch(float[] srcL, float[] srcA, float[] srcB, byte[] mask, int pixelWidth, int pixelHeight, int pixelPosX, int pixelPosY)
		{
			m_gchL = GCHandle.Alloc(srcL, GCHandleType.Pinned);
			m_gchA = GCHandle.Alloc(srcA, GCHandleType.Pinned);
			m_gchB = GCHandle.Alloc(srcB, GCHandleType.Pinned);
			m_gchM = GCHandle.Alloc(mask, GCHandleType.Pinned);
			Set(m_gchL.AddrOfPinnedObject(), m_gchA.AddrOfPinnedObject(), m_gchB.AddrOfPinnedObject(), m_gchM.AddrOfPinnedObject(), pixelWidth, pixelHeight, pixelPosX, pixelPosY);
			// This must follow Set, which clears the flag; setting it earlier would leave the
			// pinned handles unfreed.
			m_bAutoFreeHandles = true;
		}

		#region Assemblies
		public unsafe ToReplacePatch CreateThreadPatch(IntPtr threadSrcL, IntPtr threadSrcA, IntPtr threadSrcB, IntPtr threadMask, int threadPictWidth, int threadPictHeight)
		{
			ToReplacePatch threadPatch = new ToReplacePatch();
			// The clone holds no GCHandles of its own; its source pointers belong to the caller.
			threadPatch.m_bAutoFreeHandles = false;
			for (int k = 0; k < 9; k++)
			{
				threadPatch._lines[k] = this._lines[k];
				threadPatch._cols[k] = this._cols[k];
			}
			// 324 bytes holds 81 floats, one 9x9 patch per channel; the values are copied, so the
			// clone does not share patch storage with this instance.
			threadPatch._patchL = (float*)Marshal.AllocHGlobal(324).ToPointer();
			threadPatch._patchA = (float*)Marshal.AllocHGlobal(324).ToPointer();
			threadPatch._patchB = (float*)Marshal.AllocHGlobal(324).ToPointer();
			for (int k = 0; k < 81; k++)
			{
				threadPatch._patchL[k] = this._patchL[k];
				threadPatch._patchA[k] = this._patchA[k];
				threadPatch._patchB[k] = this._patchB[k];
			}
			threadPatch.m_pixWidth = threadPictWidth;
			threadPatch.m_pixHeight = threadPictHeight;
			// Only the source and mask pointers and the picture size are changed for the clone;
			// m_i and m_j are not copied.
			threadPatch._srcL = (float*)threadSrcL.ToPointer();
			threadPatch._srcA = (float*)threadSrcA.ToPointer();
			threadPatch._srcB = (float*)threadSrcB.ToPointer();
			threadPatch.m_pMask = (byte*)threadMask.ToPointer();
			return (threadPatch);
		}
		#endregion
		#region Internal
		protected unsafe void Set(IntPtr srcL, IntPtr srcA, IntPtr srcB, IntPtr mask, int pixelWidth, int pixelHeight, int pixelPosX, int pixelPosY)
		{
			m_bAutoFreeHandles = false;
			this.m_i = pixelPosX;
			this.m_j = pixelPosY;
			this.m_pL = srcL;
			this.m_pA = srcA;
			this.m_pB = srcB;
			this.m_pM = mask;
			byte * ptrMask;
			float * _ptrA;
			float * _ptrL;
			float * _ptrB;
			((Patch)(this)).Set((_ptrL = (float*)((IntPtr)m_pL).ToPointer()), (_ptrA = (float*)((IntPtr)m_pA).ToPointer()), (_ptrB = (float*)((IntPtr)m_pB).ToPointer()), (ptrMask = (byte*)((IntPtr)m_pM).ToPointer()), pixelWidth, pixelHeight, pixelPosX, pixelPosY);
		}
		private void FreeHandles()
		{
			// In the shown code, only the array constructor sets this flag, so patches built from
			// pointers or cloned skip freeing.
			if (m_bAutoFreeHandles)
			{
				m_gchL.Free();
				m_gchA.Free();
				m_gchB.Free();
				m_gchM.Free();
			}
		}
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool _disposing)
		{
			if (_disposing)
			{
				try
				{
					// Handles are freed before base cleanup, and the finally still runs
					// base.Dispose(true) if Free throws; the finalizer path leaves the handles
					// alone.
					FreeHandles();
					return;
				}
				finally
				{
					base.Dispose(true);
				}
			}
			base.Dispose(false);
			return;
		}
		#endregion
		protected bool m_bAutoFreeHandles;
		protected GCHandle m_gchL;
		protected GCHandle m_gchA;
		protected GCHandle m_gchB;
		protected GCHandle m_gchM;
		protected IntPtr m_pL;
		protected IntPtr m_pA;
		protected IntPtr m_pB;
		protected IntPtr m_pM;
		protected int m_i;
		protected int m_j;
	}
}
