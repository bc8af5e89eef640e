/*
 * Adds web video to the export module by pairing a WmvFileRenderer with the web profiles;
 * FormatExportModule does the listing and the encoder setup.
 */
using System.AddIn;
using System.AddIn.Pipeline;
using System.Collections.Generic;

using PelbeTro.Video.Core;
using PelbeTro.Video.Project;

namespace PelbeTro.Video.AddIn.Export.Web
{
    [QualificationData("Priority", "700")]
    [QualificationData("AddInFolderName", "AddIn.Export.Web")]
    [AddIn("Export.Web", Version = "1.0.0.0", Description = "Web video (WMV) export module", Publisher = "Northwind Studio")]
    public class WebExportModule : FormatExportModule
    {
        public WebExportModule() : base(new WmvFileRenderer())
        {
        }

        /// <summary>
        /// When a profile's content is a WmvEncodingProfile, the base Encoder loads it from the
        /// profiles folder before handing it to the renderer.
        /// </summary>
        protected override IEnumerable<EncodingProfileContentObject> Profiles
        {
            get { return Content.AvailableContent.WebProfiles; }
        }
    }
}
