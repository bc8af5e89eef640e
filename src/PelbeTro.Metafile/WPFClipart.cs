/*
 * Turns an EMF metafile into WPF content: shapes become children of a Canvas drawn with the
 * currently selected brush and pen, and the Canvas sits in the Viewbox that Convert returns. Pens
 * and brushes live in an index-addressed object table. CreatePen and CreateBrush fill a slot and
 * select it, and SelectObject makes a slot the current fill or stroke. Most instance members do
 * nothing unless _valid is set. StopAndLoadImage and GetThumbnail instead rasterize the whole
 * metafile through GDI+. StopAndLoadImage also replaces the canvas content and sets _stop, after
 * which ContinueProc returns false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using Path = System.Windows.Shapes.Path;
using Pen = System.Windows.Media.Pen;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Point = System.Windows.Point;

// EMF clipart code to render on screen using WPF

namespace PelbeTro.Metafile {
    public partial class WPFClipart {
        public static WPFClipart Current;
        protected Stream _stream;
        protected float _baseWidth, _baseHeight;
        protected float _aspectRatio;
        protected bool _stop, _valid;
        protected Brush _brush;
        protected Pen _stroke;
        protected System.Drawing.Imaging.Metafile pClipart;
        protected List<object> _objects;
        protected Canvas _canvas;
        protected Viewbox _viewBox;
        /// <summary>
        /// Running bounds grown by CalcMinMaxPos; StopAndLoadImage resets them to the bitmap's
        /// extent.
        /// </summary>
        protected double _xmin, _xmax, _ymin, _ymax;

        protected Canvas GetCanvas(){return _canvas;}
        protected Viewbox GetViewBox() { return _viewBox; }

        /// <summary>
        /// Fill comes from the current brush and the outline from the current pen's brush and
        /// thickness, so a pen must be selected first.
        /// </summary>
        public void AddPolygon(PointCollection points){
            Polygon polygon=null;
	        if(!_valid)return;
            polygon=new Polygon();
            polygon.Points=points;
            polygon.Fill=_brush;
            polygon.Stroke=_stroke.Brush;
            polygon.StrokeThickness=_stroke.Thickness;
	        _canvas.Children.Add(polygon);
        }

        /// <summary>
        /// The first point becomes the start point and every later point goes into one
        /// PolyBezierSegment, which WPF reads in threes (control, control, end); e.g. 7 points give
        /// a start plus two cubic curves.
        /// </summary>
        public void AddPolyBezier(PointCollection points){
            Path path=null;
            if(!_valid)return;
	        if(points.Count<2)return;
            path=new Path();
            PathGeometry geom = new PathGeometry();
            PathFigure figure = new PathFigure();
            Point pt0=points[0];
            figure.StartPoint=pt0;
            PolyBezierSegment segment = new PolyBezierSegment();
            PointCollection pts=new PointCollection();
	        for(int I=1; I < points.Count; I++){
                Point pt=points[I];
		        pts.Add(pt);
	        }
            segment.Points=pts;
            figure.Segments.Add(segment);
            geom.Figures.Add(figure);
            path.Data = geom;
            path.Fill=_brush;
            path.Stroke=_stroke.Brush;
            path.StrokeThickness=_stroke.Thickness;
            _canvas.Children.Add(path);
        }

        /// <summary>
        /// A polyline is only stroked, never filled.
        /// </summary>
        public void AddLines(PointCollection points){
            Polyline Line=null;
	        if(!_valid)return;
            Line=new Polyline();
            Line.Points=points;
            Line.Stroke=_stroke.Brush;
            Line.StrokeThickness=_stroke.Thickness;
            _canvas.Children.Add(Line);
        }

        /// <summary>
        /// Types are matched by name, so a SolidColorBrush slot becomes the fill and a Pen slot the
        /// stroke. Padding entries are SolidColorBrush too and select as a transparent fill.
        /// </summary>
        public void SelectObject(int index){
            SolidColorBrush brush = null;
            Pen pen = null;
	        if(!_valid)return;
	        if(index < 0)return;
            if(index >= _objects.Count)return;
            brush=new SolidColorBrush();
            pen=new Pen();
            if(_objects[index].GetType().Name==brush.GetType().Name){
                _brush=(SolidColorBrush)_objects[index];
            }
            if(_objects[index].GetType().Name==pen.GetType().Name){
                _stroke=(Pen)_objects[index];
            }
        }

        public void DeleteObject(int index){}

        public void CreatePen(int index, Color color, uint style, double penWidth){
	        if(!_valid)return;
	        if(index < 0)return;
            while(_objects.Count < index+1)_objects.Add(Brushes.Transparent);
	        _objects[index]=new Pen(new SolidColorBrush(color), penWidth );
            SelectObject(index);
        }

        public void CreateBrush(int index, Color color){
	        if(!_valid)return;
	        if(index < 0)return;
            while(_objects.Count < index+1)_objects.Add(Brushes.Transparent);
	        _objects[index]=new SolidColorBrush(color);
            SelectObject(index);
        }

        /// <summary>
        /// Unlike the shape methods, this adds the bitmap without checking _valid.
        /// </summary>
        public void AddImage(BitmapSource bitmapSource){
            Image image=null;
            image=new Image();
            image.Source=bitmapSource;
	        _canvas.Children.Add(image);
        }

        /// <summary>
        /// Sets the fill directly, bypassing the object table; a later SelectObject can replace it.
        /// </summary>
        public void SetCurrentColor(Brush background){
	        _brush=background;
        }

        /// <summary>
        /// Offsets the canvas through its left and top margin.
        /// </summary>
        public void SetPosition(double x, double y){
	        if(!_valid)return;
            Thickness thick=new Thickness(x, y, 0, 0);
            _canvas.Margin=thick;
        }

        public void SetBackground(Brush background){
	        if(!_valid)return;
            _canvas.Background=background;
        }

        public void SetCanvasSize(double W, double H){
            if(!_valid)return;
            _canvas.Width=W;
            _canvas.Height=H;
            _viewBox.Width=W;
            _viewBox.Height=H;
        }

        public void CalcMinMaxPos(double x, double y){
	        if(!_valid)return;
	        _xmin=Math.Min(_xmin, x);
	        _ymin=Math.Min(_ymin, y);
	        _xmax=Math.Max(_xmax, x);
	        _ymax=Math.Max(_ymax, y);
        }

        public unsafe void GetMin(double* x, double* y){
	        if(!_valid)return;
	        *x=_xmin;
	        *y=_ymin;
        }

        /// <summary>
        /// Returns the inverse of _stop.
        /// </summary>
        public bool ContinueProc(){
	        return _stop?false:true;
        }

        public unsafe void StopAndLoadImage(){
            System.Drawing.Imaging.Metafile metafile = null;
            float w,h;
            float aspectRatioWH;
            unsafe{
                Bitmap bmp=null;
                BitmapSource bitmapSource, clone;
                Graphics g = null;
                clone = null;
                bitmapSource = null;
                
                // Decoding starts at the stream's current position; an image that is not a
                // metafile fails the cast.
                metafile=(System.Drawing.Imaging.Metafile)System.Drawing.Image.FromStream(_stream);
                if(metafile==null)return;
                _stop=true;

                // Both dimensions are clamped to at least 1 before dividing, so a zero height
                // cannot give an infinite ratio; e.g. 2000 by 1000 gives 2.0, and with height 1024
                // the bitmap is 2048 by 1024.
                aspectRatioWH=Math.Max(metafile.PhysicalDimension.Width, 1.0f) / Math.Max(metafile.PhysicalDimension.Height, 1.0f);
                float W=1024.0f;
                w=W*aspectRatioWH;
                h=W;
                // Total byte count of the pixel buffer, width*4*height, e.g. 2048*4*1024 =
                // 8,388,608.
                int stride=GetPixelBufferSize(w, h);
                byte *ptr=(byte*)Marshal.AllocHGlobal(stride).ToPointer();
                IntPtr intPtr=new IntPtr((void*)ptr);
                var scan0=intPtr;
                // The Bitmap wraps the unmanaged buffer with 4 bytes per pixel per row, so the
                // buffer must stay allocated until the pixels are copied out.
                bmp=new Bitmap((int)w, (int)h, (int)w*4, PixelFormat.Format32bppArgb, scan0);
                g=Graphics.FromImage(bmp);
                g.DrawImage(metafile, 0, 0, w, h);

                var rect=Int32Rect.Empty;
                // GetHbitmap copies the pixels into a new GDI bitmap whose handle is released in
                // the finally block even if conversion throws.
                IntPtr hBitmap=bmp.GetHbitmap();
                try{
                    bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, rect, 
                        BitmapSizeOptions.FromEmptyOptions());
                    clone = bitmapSource.Clone();
                }finally{
                    DeleteGdiObject(hBitmap);
                }
                // Any shapes drawn so far are replaced by the single raster image.
                _canvas.Children.Clear();
                AddImage(clone);
                _ymin=0;
                _xmin=0;
                _xmax=w;
                _ymax=h;
                // The buffer is freed only after the GDI copy and WPF conversion are done.
                Marshal.FreeHGlobal(new IntPtr((void *)ptr));
                ptr=null;
            }
        }

        /// <summary>
        /// Computing in double from the floored dimensions rejects overflow, sizes below 1 and NaN
        /// (which fails every comparison) before the int multiplication; e.g. 127.9 by 128 gives
        /// 127*4*128 = 65,024.
        /// </summary>
        private static int GetPixelBufferSize(float w, float h){
            double size=Math.Floor((double)w)*4.0*Math.Floor((double)h);
            if(!(w>=1.0f) || !(h>=1.0f) || !(size<=int.MaxValue))
                throw new ArgumentException("The clipart dimensions are out of range.");
            return (int)w*4*(int)h;
        }

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        private static extern bool DeleteGdiObject(IntPtr hObject);

        /// <summary>
        /// Builds an instance over the stream and returns its Viewbox.
        /// </summary>
        public static Viewbox Convert(Stream stream){
            WPFClipart cls=new WPFClipart(stream);
            return cls.GetViewBox();
        }
        /// <summary>
        /// Follows the same raster path at a fixed height of 128 and touches no instance state. The
        /// physical dimensions are not clamped, so a zero width or height makes GetPixelBufferSize
        /// throw ArgumentException.
        /// </summary>
        public static unsafe BitmapSource GetThumbnail(Stream stream){
            System.Drawing.Imaging.Metafile metafile = null;
            float w,h;
            float aspectRatioWH;
            unsafe{
                Bitmap bmp=null;
                BitmapSource bitmapSource, clone;
                Graphics g = null;
                clone = null;
                bitmapSource = null;
                
                metafile=(System.Drawing.Imaging.Metafile)System.Drawing.Image.FromStream(stream);
                aspectRatioWH=metafile.PhysicalDimension.Width / metafile.PhysicalDimension.Height;
                float W=128.0f;
                w=W*aspectRatioWH;
                h=W;
                byte *ptr=(byte*)Marshal.AllocHGlobal(GetPixelBufferSize(w, h)).ToPointer();
                IntPtr intPtr=new IntPtr((void*)ptr);
                var scan0=intPtr;
                bmp=new Bitmap((int)w, (int)h, (int)w*4, PixelFormat.Format32bppArgb, scan0);
                g=Graphics.FromImage(bmp);
                g.DrawImage(metafile, 0, 0, w, h);
                var rect=Int32Rect.Empty;
                IntPtr hBitmap=bmp.GetHbitmap();
                try{
                    bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, rect, 
                        BitmapSizeOptions.FromEmptyOptions());
                    clone = bitmapSource.Clone();
                }finally{
                    DeleteGdiObject(hBitmap);
                }
                Marshal.FreeHGlobal(new IntPtr((void *)ptr));

                return clone;
            }
        }
    }
}
