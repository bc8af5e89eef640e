namespace PelbeTro.Video.Core
{
    public partial class TimelineAnimSource
    {
        /// <summary>How many images the animation file at path shows, at most the five a source block holds.</summary>
        public static int GetMaximumImagesCount(string path)
        {
            return System.Math.Min(ModuleMain.GetAnimationImageCount(path), 5);
        }

        /// <summary>Length in seconds of the animation file at path.</summary>
        public static double GetDuration(string path)
        {
            return ModuleMain.GetAnimationDuration(path) / 10000000.0;
        }
    }
}
