namespace PelbeTro.Video.Core
{
    /// <summary>Writes the timeline to a Flash video file with an FlvEncodingProfile.</summary>
    public class FlvFileRenderer : FileRenderer
    {
        public FlvFileRenderer()
        {
            this.OutputExtension = "flv";
        }

        /// <summary>Encodes the timeline to OutputFilePath; 0 on success.</summary>
        protected override unsafe int EncodeFile()
        {
            return ModuleMain.Encode(_timeline.m_pTimeline, OutputFilePath, "flv");
        }
    }
}
