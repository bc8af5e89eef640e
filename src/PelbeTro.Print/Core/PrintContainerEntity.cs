using System.Collections.Generic;
using PelbeTro.Controls;
using PelbeTro.Design;

namespace PelbeTro.Print.Core
{
    /// <summary>
    /// A panel of a print document element. It keeps the ruler guides set on it, so they come back
    /// when the panel becomes the active container again.
    /// </summary>
    public class PrintContainerEntity : ContainerEntity
    {
        private List<Tick> _horizontalTicks = new List<Tick>();
        private List<Tick> _verticalTicks = new List<Tick>();

        public List<Tick> HorizontalTicks
        {
            get { return _horizontalTicks; }
        }

        public List<Tick> VerticalTicks
        {
            get { return _verticalTicks; }
        }
    }
}
