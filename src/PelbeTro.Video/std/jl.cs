/*
 * Gives the struct jl a swap hook that exchanges two instances in place by passing both pointers
 * to ModuleMain.swap.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;


namespace std
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential)]
    [MiscellaneousBits(64)]
    [DebugInfoInPDB]
    internal struct jl
    {
        [SpecialName]
        public unsafe static void _Swap_adl(jl* left, jl* right)
        {
            ModuleMain.swap(left, right);
        }
    }
}
