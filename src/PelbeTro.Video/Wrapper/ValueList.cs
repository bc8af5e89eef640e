using System.Collections.ObjectModel;
using System.Xml.Serialization;
using PelbeTro.Video.Core;

namespace PelbeTro.Video.Wrapper
{
    /// <summary>Keyframes of a parameter, in time order, and the freeing of their native copy.</summary>
    public class ValueList
    {
        private readonly ObservableCollection<Value> _values = new ObservableCollection<Value>();

        [XmlElement("Value")]
        public ObservableCollection<Value> Values
        {
            get { return _values; }
        }

        /// <summary>Frees the native value array whose pointer is held at values, and clears the pointer.</summary>
        internal static unsafe void FreeDexterValues(byte* values)
        {
            void** slot = (void**)values;
            Module1.delete(*slot);
            *slot = null;
        }
    }
}
