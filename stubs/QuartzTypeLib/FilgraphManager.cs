// Replacement (stand-in) for the outside QuartzTypeLib, the interop of the DirectShow filter graph
// manager, which is not served here. It plays nothing: a rendered file has a duration of 0 seconds,
// the position does not move and the volume only keeps its number. Only the members the suite
// calls are here.
namespace QuartzTypeLib
{
    public interface IMediaControl
    {
        void Run();
        void Pause();
        void Stop();
        void RenderFile(string strFilename);
    }

    public interface IMediaPosition
    {
        double Duration { get; }
        double CurrentPosition { get; set; }
    }

    public interface IBasicAudio
    {
        int Volume { get; set; }
        int Balance { get; set; }
    }

    public interface FilgraphManager : IMediaControl, IMediaPosition, IBasicAudio
    {
    }

    /// <summary>
    /// Filter graph that remembers the file it was given and renders it nowhere.
    /// </summary>
    public class FilgraphManagerClass : FilgraphManager
    {
        private string _fileName;

        public void Run()
        {
        }

        public void Pause()
        {
        }

        public void Stop()
        {
            CurrentPosition = 0.0;
        }

        public void RenderFile(string strFilename)
        {
            _fileName = strFilename;
        }

        public double Duration
        {
            get { return 0.0; }
        }

        public double CurrentPosition { get; set; }

        public int Volume { get; set; }

        public int Balance { get; set; }
    }
}
