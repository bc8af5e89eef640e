namespace PelbeTro.Video.Core
{
    /// <summary>Writes the timeline to an MP4 file with an Mp4EncodingProfile.</summary>
    public class Mp4FileRenderer : FileRenderer
    {
        public Mp4FileRenderer()
        {
            this.OutputExtension = "mp4";
        }

        /// <summary>Encodes the timeline to OutputFilePath; 0 on success.</summary>
        protected override unsafe int EncodeFile()
        {
            return ModuleMain.Encode(_timeline.m_pTimeline, OutputFilePath, "mp4");
        }
    }
}
