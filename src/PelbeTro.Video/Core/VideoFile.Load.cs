using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PelbeTro.Video.Core
{
    public unsafe partial class VideoFile
    {
        public VideoFile(string path)
        {
            _path = path;
        }

        /// <summary>Opens the file in the engine and reads its video format.</summary>
        internal override bool Load()
        {
            _videoFile = ModuleMain.OpenVideoFile(_path);
            if (_videoFile == null)
                return false;

            int width, height, bpp;
            float aspectRatio;
            ModuleMain.GetVideoFormat(_videoFile, &width, &height, &bpp, &aspectRatio);
            _width = width;
            _height = height;
            _bpp = bpp;
            _aspectRatio = aspectRatio;
            return true;
        }

        /// <summary>
        /// Decodes the frame at time seconds as a Bgra32 bitmap; false and a null frame when the
        /// engine gives none.
        /// </summary>
        public bool GetFrame(double time, out BitmapSource frame)
        {
            frame = null;
            int width, height;
            byte* pixels = ModuleMain.GetFrame(_videoFile, (long)(time * 10000000.0), &width, &height);
            if (pixels == null)
                return false;

            frame = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, new IntPtr(pixels), width * height * 4, width * 4);
            frame.Freeze();
            Module1.delete(pixels);
            return true;
        }
    }
}
