// Stand-in for the outside Shockwave Flash ActiveX control wrapper (AxShockwaveFlashObjects.AxShockwaveFlash).
// It keeps the members the suite sets (Movie, BackgroundColor, size) and paints the background
// colour with the movie's file name; it plays no Flash content.
using System.Drawing;
using System.Windows.Forms;

namespace AxShockwaveFlashObjects
{
    public class AxShockwaveFlash : Control
    {
        private int _backgroundColor;
        private string _movie;

        public AxShockwaveFlash()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }

        /// <summary>
        /// Background colour as 0xRRGGBB.
        /// </summary>
        public int BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                BackColor = Color.FromArgb((value >> 16) & 0xFF, (value >> 8) & 0xFF, value & 0xFF);
                Invalidate();
            }
        }

        /// <summary>
        /// Path or URL of the movie.
        /// </summary>
        public string Movie
        {
            get { return _movie; }
            set
            {
                _movie = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!string.IsNullOrEmpty(_movie))
            {
                TextRenderer.DrawText(e.Graphics, System.IO.Path.GetFileName(_movie), Font, ClientRectangle, ForeColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }
    }
}
