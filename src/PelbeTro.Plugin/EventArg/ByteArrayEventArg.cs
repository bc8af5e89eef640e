/*
 * Event data that wraps a byte array, stored as given and replaceable through Array.
 */
using System;

namespace PelbeTro.Plugin.EventArg
{
    public class ByteArrayEventArg : EventArgs
    {
        public byte[] Array
        {
            get;
            set;
        }

        public ByteArrayEventArg(byte[] array)
        {
            this.Array = array;
        }
    }
}
