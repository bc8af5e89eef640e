/*
 * Adds the DivX format to the export module by pairing a DivxFileRenderer with the DivX profiles;
 * FormatExportModule does the listing and the encoder setup.
 */
using System.AddIn;
using System.AddIn.Pipeline;
using System.Collections.Generic;

using PelbeTro.Video.Core;
using PelbeTro.Video.Project;

namespace PelbeTro.Video.AddIn.Export.Divx
{
    /// <summary>
    /// The host reads this priority from the qualification data; the other format modules use 200,
    /// 300, 400, 600 and 700.
    /// </summary>
    [QualificationData("Priority", "500")]
    [QualificationData("AddInFolderName", "AddIn.Export.Divx")]
    [AddIn("Export.Divx", Version = "1.0.0.0", Description = "DivX export module", Publisher = "Northwind Studio")]
    public class DivxExportModule : FormatExportModule
    {
        public DivxExportModule() : base(new DivxFileRenderer())
        {
        }

        protected override IEnumerable<EncodingProfileContentObject> Profiles
        {
            get { return Content.AvailableContent.DivxProfiles; }
        }
    }
}
