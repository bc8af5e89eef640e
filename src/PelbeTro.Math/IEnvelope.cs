/*
 * Contract for anything evaluated at a time into a list of values.
 */
using System;
using System.Collections.Generic;

namespace PelbeTro.Math
{
    public interface IEnvelope
    {
        List<double> Eval(double time);
    }
}
