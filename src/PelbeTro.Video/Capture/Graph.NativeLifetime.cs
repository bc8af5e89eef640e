using System.Windows;

namespace PelbeTro.Video.Capture
{
    public partial class Graph
    {
        /// <summary>Creates the native graph; a capture device returns its own native object.</summary>
        protected virtual unsafe MACapture.CGraph* InternalConstructor()
        {
            return (MACapture.CGraph*)Graph_UnManaged.OperatorNew(4u);
        }

        private unsafe void DestructorHelper()
        {
            Graph_UnManaged.OperatorDelete(m_pGraph);
            m_pGraph = null;
        }
    }
}
