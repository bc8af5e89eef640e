// Stand-in for the outside AexReader (not served), the reader of the .aex content packs. The packs' data is
// not decoded here (no decoder): a pack that is not there throws as opening it would, and from one that is
// there no thumbnail (null) and no image (false) comes out.
using System.IO;

namespace AexReader
{
    public static class AexProcessor
    {
        public static byte[] ExtractThumbnailData(string aexFile, int index, int size)
        {
            return null;
        }

        public static bool ExtractImage(string aexFile, int index, string targetFile)
        {
            if (!File.Exists(aexFile))
                throw new FileNotFoundException("Content pack not found.", aexFile);
            return false;
        }
    }
}
