namespace PelbeTro.Video.Core
{
    public partial class MpegFileRenderer
    {
        /// <summary>Encodes the timeline to OutputFilePath with the MPEG profile; 0 on success.</summary>
        protected override unsafe int EncodeFile()
        {
            return ModuleMain.Encode(_timeline.m_pTimeline, OutputFilePath, "mpeg");
        }
    }
}
