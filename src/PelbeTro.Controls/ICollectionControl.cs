using System.Collections;

namespace PelbeTro.Controls
{
    /// <summary>
    /// A control that holds a collection of browser items.
    /// </summary>
    public interface ICollectionControl
    {
        IEnumerable ItemCollection { get; }
    }
}
