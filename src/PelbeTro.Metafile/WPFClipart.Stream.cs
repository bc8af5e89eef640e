using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;

namespace PelbeTro.Metafile {
    public partial class WPFClipart {
        /// <summary>
        /// Builds the viewbox of one metafile. The record-by-record reader that called AddPolygon,
        /// CreatePen and the other members through Current is not part of this code, so the whole
        /// metafile goes through StopAndLoadImage, the reader's own fallback: one bitmap image 1024
        /// high, and the canvas takes the image's size.
        /// </summary>
        public WPFClipart(Stream stream){
            Current=this;
            _stream=stream;
            _objects=new List<object>();
            _canvas=new Canvas();
            _viewBox=new Viewbox();
            _viewBox.Child=_canvas;
            _valid=true;
            StopAndLoadImage();
            SetCanvasSize(_xmax-_xmin, _ymax-_ymin);
        }
    }
}
