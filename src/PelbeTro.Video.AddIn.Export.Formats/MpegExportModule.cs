/*
 * Adds the MPEG format to the export module by pairing an MpegFileRenderer with the MPEG profiles;
 * FormatExportModule does the listing and the encoder setup.
 */
using System.AddIn;
using System.AddIn.Pipeline;
using System.Collections.Generic;

using PelbeTro.Video.Core;
using PelbeTro.Video.Project;

namespace PelbeTro.Video.AddIn.Export.Mpeg
{
    /// <summary>
    /// The host reads this priority from the qualification data; the other format modules use 300,
    /// 400, 500, 600 and 700.
    /// </summary>
    [QualificationData("Priority", "200")]
    [QualificationData("AddInFolderName", "AddIn.Export.Mpeg")]
    [AddIn("Export.Mpeg", Version = "1.0.0.0", Description = "MPEG export module", Publisher = "Northwind Studio")]
    public class MpegExportModule : FormatExportModule
    {
        public MpegExportModule() : base(new MpegFileRenderer())
        {
        }

        protected override IEnumerable<EncodingProfileContentObject> Profiles
        {
            get { return Content.AvailableContent.MpegProfiles; }
        }
    }
}
