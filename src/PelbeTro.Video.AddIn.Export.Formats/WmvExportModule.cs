/*
 * Registers a WMV export add-in, which passes a WmvFileRenderer to the shared FormatExportModule
 * base and offers the project content's WMV encoding profiles as its choices.
 */
using System.AddIn;
using System.AddIn.Pipeline;
using System.Collections.Generic;

using PelbeTro.Video.Core;
using PelbeTro.Video.Project;

namespace PelbeTro.Video.AddIn.Export.Wmv
{
    [QualificationData("Priority", "100")]
    [QualificationData("AddInFolderName", "AddIn.Export.Wmv")]
    [AddIn("Export.Wmv", Version = "1.0.0.0", Description = "WMV export module", Publisher = "Northwind Studio")]
    public class WmvExportModule : FormatExportModule
    {
        public WmvExportModule() : base(new WmvFileRenderer())
        {
        }

        /// <summary>
        /// The profiles are read from Content.AvailableContent on each get and are not cached here.
        /// </summary>
        protected override IEnumerable<EncodingProfileContentObject> Profiles
        {
            get { return Content.AvailableContent.WmvProfiles; }
        }
    }
}
