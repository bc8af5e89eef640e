/*
 * Adds the AVI format to the export module by pairing an AviFileRenderer with the AVI profiles;
 * FormatExportModule does the listing and the encoder setup.
 */
using System.AddIn;
using System.AddIn.Pipeline;
using System.Collections.Generic;

using PelbeTro.Video.Core;
using PelbeTro.Video.Project;

namespace PelbeTro.Video.AddIn.Export.Avi
{
    [QualificationData("Priority", "300")]
    [QualificationData("AddInFolderName", "AddIn.Export.Avi")]
    [AddIn("Export.Avi", Version = "1.0.0.0", Description = "AVI export module", Publisher = "Northwind Studio")]
    public class AviExportModule : FormatExportModule
    {
        /// <summary>
        /// This one renderer is kept for the module's life; the base Encoder getter sets its
        /// profile on every read.
        /// </summary>
        public AviExportModule() : base(new AviFileRenderer())
        {
        }

        protected override IEnumerable<EncodingProfileContentObject> Profiles
        {
            get { return Content.AvailableContent.AviProfiles; }
        }
    }
}
