/*
 * A list of envelopes whose non-generic enumeration is forwarded to the list's generic enumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PelbeTro.Math
{
    public class IEnvelopeCollection : List<IEnvelope>, IEnumerable
    {
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<IEnvelope>)this).GetEnumerator();
        }
    }
}
