namespace PelbeTro.Video.Core
{
    /// <summary>Writes the timeline to an AVI file with an AviEncodingProfile.</summary>
    public class AviFileRenderer : FileRenderer
    {
        public AviFileRenderer()
        {
            this.OutputExtension = "avi";
        }

        /// <summary>Encodes the timeline to OutputFilePath; 0 on success.</summary>
        protected override unsafe int EncodeFile()
        {
            return ModuleMain.Encode(_timeline.m_pTimeline, OutputFilePath, "avi");
        }
    }
}
