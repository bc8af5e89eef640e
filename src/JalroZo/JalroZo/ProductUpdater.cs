using System;
using System.IO;
using System.Linq;
using JalroZo.ZaldeRel;

namespace JalroZo
{
    /// <summary>
    /// One update as the update web service describes it. Severity and Type carry the service's numbers,
    /// which UpdateSeverity and UpdateType share.
    /// </summary>
    public class UpdateInfo
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string RemoteFileURL { get; set; }
        public string BannerURL { get; set; }
        public ushort Severity { get; set; }
        public ushort Type { get; set; }

        /// <summary>
        /// Where the update file is downloaded to: its file name in the temporary folder.
        /// </summary>
        public string LocalFilename { get; set; }
    }

    /// <summary>
    /// Asks the update web service (ZaldeRel.ProductUpdateService, at the URL of the settings) for the
    /// updates of a product version. Service failures are thrown to the caller.
    /// </summary>
    public class ProductUpdater
    {
        private readonly ProductUpdateService _service = new ProductUpdateService();

        /// <summary>
        /// Ids of the updates for the product at the given version; the service lists them in one string.
        /// </summary>
        public int[] GetUpdateIds(int productId, Version version)
        {
            string ids = _service.GetUpdateIds(productId, (ushort)version.Major, (ushort)version.Minor, (ushort)version.Build, (ushort)version.Revision);
            if (string.IsNullOrEmpty(ids))
            {
                return new int[0];
            }
            return ids.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
        }

        public UpdateInfo GetUpdateInfo(int updateId)
        {
            string name, description, fileUrl, bannerUrl;
            ushort severity, type;
            _service.GetUpdateInfo(updateId, out name, out description, out fileUrl, out bannerUrl, out severity, out type);

            return new UpdateInfo
            {
                ID = updateId,
                Name = name,
                Description = description,
                RemoteFileURL = fileUrl,
                BannerURL = bannerUrl,
                Severity = severity,
                Type = type,
                LocalFilename = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(fileUrl).LocalPath))
            };
        }
    }
}
