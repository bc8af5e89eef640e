/*
 * Models a video media file backed by a native CVideoFile object. Duration and audio presence are
 * fetched from the native module on every read, while width, height, bit depth and aspect ratio
 * come from cached fields. A static constructor fills the shared extension list. Disposal frees
 * the native object once and clears the pointer.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;

namespace PelbeTro.Video.Core
{
    public unsafe partial class VideoFile : MediaFile
    {
        #region Prop, Fields etc...

        private static StringCollection FileExt;

        /// <summary>
        /// This instance owns the native object. DisposeInternal frees it and sets the pointer to
        /// null.
        /// </summary>
        private CVideoFile* _videoFile;

        private int _width;
        private int _height;
        private int _bpp;
        private float _aspectRatio;

        public static StringCollection FileExtensions
        {
            get { return VideoFile.FileExt; }
            set { VideoFile.FileExt = value; }
        }

        public override MediaFileType FileType
        {
            get
            {
                return MediaFileType.VideoFile;
            }
        }

        public override double Duration
        {
            get
            {
                double duration;
                // The native value is in 100-nanosecond units and is fetched again on each read;
                // for example, 50,000,000 becomes 5.0 seconds.
                long retVal = ModuleMain.GetMediaDuration(_videoFile);
                duration = (double)retVal / 10000000.0;

                return duration;
            }
        }

        public int VideoWidth
        {
            get
            {
                return _width;
            }
        }

        public int VideoHeight
        {
            get
            {
                return _height;
            }
        }

        public int VideoBitsPerPixel
        {
            get
            {
                return _bpp;
            }
        }

        public float VideoAspectRatio
        {
            get
            {
                return _aspectRatio;
            }
        }

        public bool HasAudio {
            get {
                // Only a native result of exactly 1 counts as having audio. Any other value gives
                // false.
                return ModuleMain.HasAudio(_videoFile) == 1 ? true : false;
            }
        }

        #endregion

        #region Constructor, destructor

        /// <summary>
        /// Runs once, before first use, and adds nineteen extensions without leading dots.
        /// </summary>
        static VideoFile() {
            FileExt = new StringCollection();
            string[] _exts = new string[] {
                "mpeg",
                "mpg",
                "m1v",
                "m2v",
                "avi",
                "wmv",
                "asf",
                "vob",
                "mpe",
                "mp2",

                "mp2v",
                "m2v",
                "m2s",
                "mp4",
                "divx",
                "mov",
                "qt",
                "flv",
                "ts"
            };
            FileExt.AddRange(_exts);
        }

        #endregion

        private void DisposeInternal()
        {
            // The null check, together with clearing the pointer afterwards, makes a repeated
            // dispose leave the native object alone.
            if (_videoFile != null)
            {
                CVideoFile* pFile = _videoFile;
                ModuleMain.DeleteVideoFile(pFile, 1u);
                _videoFile = null;
            }
        }

        /// <summary>
        /// Only the disposing path frees the native object. The base class is disposed either way,
        /// even if freeing throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    DisposeInternal();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
