/*
 * Models an audio media file. A static constructor fills one shared extension list, and static
 * helpers test a path for a single fixed extension through FileHasExt. An instance only stores its
 * path and reports a duration of zero. Dispose frees nothing of its own before handing on to the
 * base class.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;

namespace PelbeTro.Video.Core
{
    public class AudioFile : MediaFile
    {
        /// <summary>
        /// There is one list for the whole type. Assigning FileExtensions replaces it for every
        /// reader, including with null.
        /// </summary>
        private static StringCollection FileExt;
        #region Prop, Fields etc...

        public static StringCollection FileExtensions
        {
            get { return AudioFile.FileExt; }
            set { AudioFile.FileExt = value; }
        }

        public override MediaFileType FileType
        {
            get
            {
                return MediaFileType.AudioFile;
            }
        }

        /// <summary>
        /// The constructor sets this to 0 and nothing shown changes it, so Duration always reads 0.
        /// </summary>
        private double _duration;

        public override double Duration
        {
            get
            {
                return _duration;
            }
        }
        #endregion

        #region Methods

        public static bool IsCDAFile(string path)
        {
            return FileHasExt(path, "cda");
        }

        public static bool IsWAVFile(string path)
        {
            return FileHasExt(path, "wav");
        }

        public static bool IsMP3File(string path)
        {
            return FileHasExt(path, "mp3");
        }
        #endregion

        #region Constructor, destructor

        /// <summary>
        /// Runs once, before the type is first used, and adds seven extensions without a leading
        /// dot.
        /// </summary>
        static AudioFile() {
            FileExt = new StringCollection();

            string[] _exts = new string[] {
                "wav",
                "mp3",
                "wma",
                "ddm",
                "cda",
                "mpa",
                "mpga"
            };

            FileExt.AddRange(_exts);
        }

        public AudioFile(string path)
        {
            try
            {
                _duration = 0;
                _path = path;
            }
            finally { }
        }
        #endregion

        private void DisposeInternal()
        {}

        /// <summary>
        /// On the disposing path, DisposeInternal runs inside try, so base.Dispose(true) still runs
        /// if it throws.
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
