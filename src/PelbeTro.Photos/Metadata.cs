using System;

namespace PelbeTro.Photos
{
    /// <summary>
    /// What the photo's file tells about the shot. A date here wins over the file-system date in
    /// Photo.DateImageTaken; null means the file gave none.
    /// </summary>
    public class Metadata
    {
        public DateTime? DateImageTaken { get; set; }
    }
}
