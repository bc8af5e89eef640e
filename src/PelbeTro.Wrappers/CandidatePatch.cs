/*
 * Adds to Patch an empty Trace method and a Dispose override that passes its flag to the base;
 * MaskHelper is empty.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;
using PelbeTro.Interop;


namespace PelbeTro.Wrappers
{
	public class CandidatePatch : Patch
	{
		#region Assemblies
		public void Trace()
		{
			return;
		}
		#endregion
		#region Internal
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool _disposing)
		{
			if (_disposing)
			{
				// The finally runs base.Dispose(true) after the return, so base.Dispose(false) is
				// reached only when not disposing.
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
	}
}

internal class MaskHelper
{
	public MaskHelper()
	{
	}
}
