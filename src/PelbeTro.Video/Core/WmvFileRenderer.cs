namespace PelbeTro.Video.Core
{
    /// <summary>Writes the timeline to a Windows Media file with a WmvEncodingProfile.</summary>
    public class WmvFileRenderer : FileRenderer
    {
        public WmvFileRenderer(VideoTimeline timeline)
            : base(timeline)
        {
            this.OutputExtension = "wmv";
        }

        public WmvFileRenderer()
        {
            this.OutputExtension = "wmv";
        }

        /// <summary>Encodes the timeline to OutputFilePath; 0 on success.</summary>
        protected override unsafe int EncodeFile()
        {
            return ModuleMain.Encode(_timeline.m_pTimeline, OutputFilePath, "wmv");
        }
    }
}
