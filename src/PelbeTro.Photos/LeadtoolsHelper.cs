using System;
using System.Windows.Media.Imaging;
using Leadtools;
using Leadtools.Codecs;
using Leadtools.Windows.Media;
using PelbeTro.Utilities.Extensions;

namespace PelbeTro.Photos
{
    /// <summary>
    /// Leadtools steps shared by the save and rotate commands: the format of a file extension, the
    /// comments (metadata) of a file, and saving a bitmap with comments through the codecs.
    /// </summary>
    public static class LeadtoolsHelper
    {
        /// <summary>
        /// Looks the extension ("jpg", ".jpg" or "*.jpg", any case) up in LPhoto.ExtensionsDictionary;
        /// the common formats come first there, so "jpg" gives Jpeg and "tif" gives Tif. The
        /// "jpeg" and "tiff" spellings the file pattern accepts count as "jpg" and "tif". Unknown
        /// when no format has the extension.
        /// </summary>
        public static RasterImageFormat GetFormatFromExtension(string ext)
        {
            string name = (ext ?? "").TrimStart('*', '.').ToLowerInvariant();
            if (name == "jpeg")
                name = "jpg";
            else if (name == "tiff")
                name = "tif";
            foreach (var pair in LPhoto.ExtensionsDictionary)
            {
                if (pair.Key is RasterImageFormat && pair.Value == name)
                    return (RasterImageFormat)pair.Key;
            }
            return RasterImageFormat.Unknown;
        }

        /// <summary>
        /// Reads the comments of the types in LPhoto.MetadataType from the file's first page, in
        /// that order; types the file lacks are left out. A file whose comments cannot be read gives
        /// the ones read before the failure.
        /// </summary>
        public static RasterCollection<RasterCommentMetadata> GetMetadatas(RasterCodecs codecs, string fileName)
        {
            var metadatas = new RasterCollection<RasterCommentMetadata>();
            try
            {
                foreach (RasterCommentMetadataType type in LPhoto.MetadataType)
                {
                    RasterCommentMetadata comment = codecs.ReadComment(fileName, 0, type);
                    if (comment != null)
                        metadatas.Add(comment);
                }
            }
            catch (Exception ex)
            {
                ex.TraceException();
            }
            return metadatas;
        }

        /// <summary>
        /// Puts the comments on the image, so that a save with comments on writes them; null adds
        /// none.
        /// </summary>
        public static void LoadMetadata(RasterImage image, RasterCollection<RasterCommentMetadata> metadatas)
        {
            if (metadatas == null)
                return;
            foreach (RasterCommentMetadata metadata in metadatas)
                image.SetComment(metadata);
        }

        /// <summary>
        /// Saves the bitmap (at its resolution) to path in the format, with the codecs' options
        /// (JPEG quality...). The comments, when there are any, are written too. Returns false when
        /// the save fails.
        /// </summary>
        public static bool Save(this BitmapSource source, string path, RasterCodecs codecs, RasterImageFormat format, RasterCollection<RasterCommentMetadata> metadatas)
        {
            try
            {
                using (RasterImage image = RasterImageMediaConverter.ConvertTo(source, RasterImageMediaConverterToFlags.UseDpi))
                {
                    LoadMetadata(image, metadatas);
                    bool comments = codecs.Options.Save.Comments;
                    codecs.Options.Save.Comments = metadatas != null && metadatas.Count > 0;
                    try
                    {
                        codecs.Save(image, path, format, 0);
                    }
                    finally
                    {
                        codecs.Options.Save.Comments = comments;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                ex.TraceException();
                return false;
            }
        }
    }
}
