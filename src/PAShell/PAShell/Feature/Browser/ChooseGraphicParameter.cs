using System.Collections.Generic;
using System.Threading;
using ESDImageProcessor;
using Telranix.ContentBrowser.Extension.TemplateItems;

namespace PAShell.Feature.Browser
{
    /// <summary>
    /// What the template browser hands its graphic download thread, and what the thread hands back: the
    /// template item and the graphics to download (key and size), the sizes found and the keys not found.
    /// downloadEvent is set by the thread when it has news, pgSetupEvent by the window when the progress bar
    /// has taken it in.
    /// </summary>
    public class ChooseGraphicParameter
    {
        public ManualResetEvent downloadEvent;
        public ManualResetEvent pgSetupEvent;
        public ESDImgProcessor EsdProcessor;
        public bool localTemplate;
        public TemplateImageItem tii;
        public volatile Dictionary<string, int> downloadList;
        public int totalSize;
        public List<string> unfoundList;
        public List<int> sizeList;
    }
}
