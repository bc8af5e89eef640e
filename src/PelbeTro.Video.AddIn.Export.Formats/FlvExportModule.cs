/*
 * Adds the FLV format to the export module by pairing an FlvFileRenderer with the FLV profiles;
 * FormatExportModule does the listing and the encoder setup.
 */
using System.AddIn;
using System.AddIn.Pipeline;
using System.Collections.Generic;

using PelbeTro.Video.Core;
using PelbeTro.Video.Project;

namespace PelbeTro.Video.AddIn.Export.Flv
{
    [QualificationData("Priority", "600")]
    [QualificationData("AddInFolderName", "AddIn.Export.Flv")]
    [AddIn("Export.Flv", Version = "1.0.0.0", Description = "FLV export module", Publisher = "Northwind Studio")]
    public class FlvExportModule : FormatExportModule
    {
        /// <summary>
        /// This one renderer is kept for the module's life; the base Encoder getter sets its
        /// profile on every read.
        /// </summary>
        public FlvExportModule() : base(new FlvFileRenderer())
        {
        }

        protected override IEnumerable<EncodingProfileContentObject> Profiles
        {
            get { return Content.AvailableContent.FlvProfiles; }
        }
    }
}
