/*
 * Caches a video file by path, keeping it open and copying its duration, frame size, aspect ratio
 * and audio flag. CreateFromKey releases any open file, then opens the new one under the lock that
 * GetFrame and Dispose also take. GetFrame reads from the open file; when none is held, it opens
 * the path just for that frame and disposes it again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;

using PelbeTro.Video.Core;
using PelbeTro.Video.Utilities;

namespace PelbeTro.Video.Project
{
    public class VideoFileCache : CachedItem
    {
        #region Members
        public const int ThumbnailWidth = 120;
        public const int ThumbnailHeight = 120;
        private PelbeTro.Video.Core.VideoFile _videoFile = null;
        private object _accessSync = new object();
        #endregion

        #region Initialization

        public VideoFileCache()
        {
        }

        public static string KeyFromPath(string path)
        {
            return path;
        }

        #endregion

        #region Properties

        public string Path { get; set; }

        public override double Duration { get; set; }

        public double AspectRatio { get; set; }

        public long VideoWidth { get; set; }

        public long VideoHeight { get; set; }

        public bool HasAudio { get; set; }

        public BitmapSource GetFrame(double time)
        {
            BitmapSource bitmap = null;
            lock (_accessSync)
            {
                // When no file is held, as after Dispose or a failed CreateFromKey, frames are
                // still served by opening the file per call. A path that cannot be opened returns
                // null.
                if (_videoFile == null)
                {
                    VideoFile vf = PelbeTro.Video.Core.VideoFile.FromPath(Path) as PelbeTro.Video.Core.VideoFile;
                    if (vf == null)
                        return null;
                    // The bitmap returned is whatever the out parameter holds after the call.
                    vf.GetFrame(time, out bitmap);
                    vf.Dispose();
                }
                else
                {
                    _videoFile.GetFrame(time, out bitmap);
                }
            }
            return bitmap;
        }

        #endregion

        #region Key handling

        public void FillInfo(VideoFile videoFile)
        {
            Duration = videoFile.Duration;
            VideoWidth = videoFile.VideoWidth;
            VideoHeight = videoFile.VideoHeight;
            AspectRatio = videoFile.VideoAspectRatio;
            HasAudio = videoFile.HasAudio;
        }

        public override string Key
        {
            get { return KeyFromPath(Path); }
        }

        public override bool CreateFromKey(string key)
        {
            // Releases the previous file first. If the open fails, Path holds the new key while
            // the cached info keeps the values from any earlier successful open.
            Dispose();

            lock (_accessSync)
            {
                Path = key;
                _videoFile = PelbeTro.Video.Core.VideoFile.FromPath(Path) as PelbeTro.Video.Core.VideoFile;
                if (_videoFile == null)
                {
                    return false;
                }
                else
                {
                    // The cached info is copied only after a successful open.
                    FillInfo(_videoFile);
                }
            }
            return true;
        }

        public override void Dispose()
        {
            lock (_accessSync)
            {
                // Only the open file is released. Path and the cached info stay, so GetFrame can
                // still open the file temporarily.
                if (_videoFile != null)
                {
                    _videoFile.Dispose();
                    _videoFile = null;
                }
            }
        }
        #endregion
    }
}
