using System;
using System.IO;

namespace PelbeTro.Video.Core
{
    /// <summary>
    /// A media file on disk. FromPath picks the kind by extension and returns null when the
    /// extension is unknown or the file cannot be opened.
    /// </summary>
    public abstract class MediaFile : IDisposable
    {
        protected string _path;

        /// <summary>Whether the engine opens video files with its own decoder rather than the system's.</summary>
        public static bool IsUsingInternalVideoDecoder { get; set; }

        /// <summary>Whether the engine opens audio files with its own decoder rather than the system's.</summary>
        public static bool IsUsingInternalAudioDecoder { get; set; }

        public string Path
        {
            get { return _path; }
        }

        public abstract MediaFileType FileType { get; }

        /// <summary>Length in seconds.</summary>
        public abstract double Duration { get; }

        public static MediaFile FromPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;

            string ext = System.IO.Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
            MediaFile file = null;
            if (VideoFile.FileExtensions.Contains(ext))
                file = new VideoFile(path);
            else if (AudioFile.FileExtensions.Contains(ext))
                file = new AudioFile(path);
            else if (ImageFile.FileExtensions.Contains(ext))
                file = new ImageFile(path);

            if (file != null && !file.Load())
            {
                file.Dispose();
                file = null;
            }
            return file;
        }

        protected static bool FileHasExt(string path, string ext)
        {
            return string.Equals(System.IO.Path.GetExtension(path).TrimStart('.'), ext, StringComparison.OrdinalIgnoreCase);
        }

        internal virtual bool Load()
        {
            return File.Exists(_path);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
