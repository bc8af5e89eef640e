/*
 * A string-keyed dictionary of arbitrary objects that adds no members.
 */
using Leadtools;
using Leadtools.Codecs;

namespace PelbeTro.Photos
{
    public class CacheCollection : System.Collections.Generic.Dictionary<string, object>
    {
    }
}
