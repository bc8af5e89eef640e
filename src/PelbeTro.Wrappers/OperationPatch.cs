/*
 * Extends Patch with a lookup that scales a cell position into its column and line bit masks and
 * reports whether they share no bits, plus two public position fields.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;
using PelbeTro.Interop;


namespace PelbeTro.Wrappers
{
	public class OperationPatch : Patch
	{
		#region Assemblies
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool IsBlack(int i, int j, double ratioX, double ratioY)
		{
			// Scaled indices are truncated and shifted left by 2 to give int-sized byte offsets;
			// e.g. i=3, ratioX=0.5 gives 1.5, then 1, so _cols[1] is read, and the result is true
			// when the AND is 0.
			return (((byte)(((*(int*)((ulong)(void*)this._cols + (ulong)(ulong)((long)((double)i * ratioX) << 2))) & (*(int*)((ulong)(void*)this._lines + (ulong)(ulong)((long)((double)j * ratioY) << 2)))) == 0? 1: 0))!= 0);
		}
		#endregion
		#region Internal
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool _disposing)
		{
			if (_disposing)
			{
				try
				{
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
		public int m_replacePosI;
		public int m_replacePosJ;
	}
}
