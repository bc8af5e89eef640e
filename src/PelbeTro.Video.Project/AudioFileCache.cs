/*
 * Caches one audio file, keyed by its path, and copies the file's duration into this item.
 * CreateFromKey first releases any file held from an earlier key. It then opens the new path while
 * holding the same lock that Dispose takes, so the held file is only replaced or released under
 * that lock.
 */
using System;

using PelbeTro.Video.Core;

namespace PelbeTro.Video.Project
{
    public class AudioFileCache : CachedItem, IDisposable
    {
        #region Members
        private object _accessSync = new object();
        private AudioFile _audioFile = null;
        #endregion

        #region Initialization

        public AudioFileCache()
        {
        }

        /// <summary>
        /// The key is the path unchanged, so two spellings of the same file give two different
        /// keys.
        /// </summary>
        public static string KeyFromPath(string path)
        {
            return path;
        }

        public string Path { get; set; }

        #endregion

        #region Properties
        public override double Duration { get; set; }

        public void FillInfo(AudioFile audioFile)
        {
            Duration = audioFile.Duration;
        }
        #endregion

        #region Key handling

        public override string Key
        {
            get { return KeyFromPath(Path); }
        }

        public override bool CreateFromKey(string key)
        {
            // Releases the previous file before opening the new one. If the open fails, Path still
            // holds the new key, _audioFile stays null and Duration keeps its value from any
            // earlier successful open.
            Dispose();

            lock (_accessSync)
            {
                Path = key;
                // The `as` cast also yields null when FromPath returns something other than an
                // AudioFile, and that case is reported as failure too.
                _audioFile = AudioFile.FromPath(Path) as AudioFile;
                if (_audioFile == null)
                {
                    return false;
                }
                else
                {
                    FillInfo(_audioFile);
                }
            }
            return true;
        }

        public override void Dispose()
        {
            lock (_accessSync)
            {
                if (_audioFile != null)
                {
                    _audioFile.Dispose();
                    _audioFile = null;
                }
            }
        }
        #endregion
    }
}
