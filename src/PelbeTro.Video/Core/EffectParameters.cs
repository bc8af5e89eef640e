/*
 * Converts a list of integers to comma-joined text and back, with the invariant culture on both
 * sides so the text round-trips across locales.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PelbeTro.Video.Core
{
    /// <summary>The integer parameters of an effect, saved as one comma-separated string.</summary>
    public class EffectParameters : List<int>
    {
        public string ToXmlString()
        {
            return string.Join(",", this.Select(p => p.ToString(CultureInfo.InvariantCulture)).ToArray());
        }

        public static EffectParameters FromXmlString(string text)
        {
            EffectParameters parameters = new EffectParameters();
            if (!string.IsNullOrEmpty(text))
            {
                // Empty pieces are dropped, so "1,,2" reads as [1, 2]; a non-integer piece makes
                // int.Parse throw.
                foreach (string p in text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    parameters.Add(int.Parse(p.Trim(), CultureInfo.InvariantCulture));
            }
            return parameters;
        }
    }
}
