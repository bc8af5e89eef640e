/*
 * Adds the MP4 format to the export module by pairing an Mp4FileRenderer with the MP4 profiles;
 * FormatExportModule does the listing and the encoder setup.
 */
using System.AddIn;
using System.AddIn.Pipeline;
using System.Collections.Generic;

using PelbeTro.Video.Core;
using PelbeTro.Video.Project;

namespace PelbeTro.Video.AddIn.Export.Mp4
{
    [QualificationData("Priority", "400")]
    [QualificationData("AddInFolderName", "AddIn.Export.Mp4")]
    [AddIn("Export.Mp4", Version = "1.0.0.0", Description = "MP4 export module", Publisher = "Northwind Studio")]
    public class Mp4ExportModule : FormatExportModule
    {
        public Mp4ExportModule() : base(new Mp4FileRenderer())
        {
        }

        /// <summary>
        /// The first of these profiles is the one used when nothing is selected in the list.
        /// </summary>
        protected override IEnumerable<EncodingProfileContentObject> Profiles
        {
            get { return Content.AvailableContent.Mp4Profiles; }
        }
    }
}
