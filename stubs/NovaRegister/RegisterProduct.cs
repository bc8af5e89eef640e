// Stand-in for the outside NovaRegister component (online product registration through the vendor's
// registration server; not served). There is no server behind it: Register opens nothing, registers
// nothing and answers false, so the product stays unregistered.
using System.Windows;

namespace NovaRegister
{
    public static class RegisterProduct
    {
        /// <summary>
        /// Would register the product at url in a width x height window owned by owner; the stand-in
        /// refuses and returns false.
        /// </summary>
        public static bool Register(string url, int productId, Window owner, int width, int height)
        {
            return false;
        }
    }
}
