namespace PelbeTro.Video.Core
{
    /// <summary>Writes the timeline to a DivX video (AVI file) with a DivxEncodingProfile.</summary>
    public class DivxFileRenderer : FileRenderer
    {
        public DivxFileRenderer()
        {
            this.OutputExtension = "avi";
        }

        /// <summary>Encodes the timeline to OutputFilePath; 0 on success.</summary>
        protected override unsafe int EncodeFile()
        {
            return ModuleMain.Encode(_timeline.m_pTimeline, OutputFilePath, "divx");
        }
    }
}
